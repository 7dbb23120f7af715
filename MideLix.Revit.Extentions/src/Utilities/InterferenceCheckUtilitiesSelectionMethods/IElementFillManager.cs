using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods
{
    /// <summary>
    /// Expands the picked elements into the set to check. An empty result stops the check.
    /// </summary>
    public interface IElementFillManager
    {
        List<Element> FillElements(UIApplication uiApp, List<Element> selectedElements);
    }
}
