using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun
{
    // The elements of the checked system do not interfere with each other.
    public class SprinklerSystemInterferenceRun : IInterferenceRun
    {
        public bool IsInterference(Element element, Element other, List<Element> checkedElements)
        {
            // An other that is in the checked set never counts. With an empty set, every other
            // passes.
            return checkedElements.All(e => e.Id != other.Id);
        }
    }
}
