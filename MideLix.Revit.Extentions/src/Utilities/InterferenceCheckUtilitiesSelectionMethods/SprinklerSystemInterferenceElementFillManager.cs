using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.MepUtils;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    // The elements to check are those of the selected sprinklers' systems (a tap point along a pipe holds none).
    public class SprinklerSystemInterferenceElementFillManager : IElementFillManager
    {
        public List<Element> FillElements(UIApplication uiApp, List<Element> selectedElements)
        {
            List<SystemTreeElement> systemElements = new List<SystemTreeElement>();
            // Every connector starts its own walk, so elements reached from several sprinklers are
            // collected more than once.
            foreach (Connector connector in selectedElements.SelectMany(e => e.GetConnectors()))
            {
                new SystemManager(uiApp).BuildLineTree(connector).CollectElements(ref systemElements, item => item.Element != null);
            }

            // Keeps the first element for each id, because overlapping walks return the same
            // elements repeatedly.
            return systemElements.Select(s => s.Element).GroupBy(e => e.Id).Select(g => g.First()).ToList();
        }
    }
}
