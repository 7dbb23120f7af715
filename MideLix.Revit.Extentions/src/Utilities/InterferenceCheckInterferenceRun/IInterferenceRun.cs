using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun
{
    /// <summary>
    /// Decides whether other counts as an interference for element. checkedElements is the whole
    /// set being checked.
    /// </summary>
    public interface IInterferenceRun
    {
        bool IsInterference(Element element, Element other, List<Element> checkedElements);
    }
}
