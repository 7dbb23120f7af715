using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MideLix.ElementUtils.SelectionFilter
{
    public class SelectionFilterWithNeededCategories : ISelectionFilter
    {
        public List<long> NeededCatIds { get; set; }

        public bool AllowElement(Element element)
        {
            return element?.Category != null && NeededCatIds != null && NeededCatIds.Contains(element.Category.Id.IntOrLong());
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
