using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.ElementUtils;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class ViewUtils
    {
        // Selects the elements in their document's view.
        public static void ShowAndSelectElements(List<Element> elements)
        {
            // An empty list changes nothing. The first element's document is used for all of them.
            if (elements.Count > 0)
            {
                new UIDocument(elements[0].Document).Selection.SetElementIds(elements.Select(e => e.Id).ToList());
            }
        }

        public static void ShowAndSelectElements(Document document, XYZ point)
        {
            // Selects what the point-containing collector returns in this document.
            SelectionUtils.SelectElements(new UIDocument(document), document.GetFilteredElementCollectorByPointContains(point).ToElements(), true);
        }
    }
}
