using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MideLix.ElementUtils.SelectionFilter
{
    public class LogicalOrSelectionFilter : ISelectionFilter
    {
        private readonly List<ISelectionFilter> _filters;

        public LogicalOrSelectionFilter(List<ISelectionFilter> filters)
        {
            _filters = filters ?? new List<ISelectionFilter>();
        }

        public bool AllowElement(Element element)
        {
            return _filters.Any(filter => filter != null && filter.AllowElement(element));
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return _filters.Any(filter => filter != null && filter.AllowReference(reference, position));
        }
    }
}
