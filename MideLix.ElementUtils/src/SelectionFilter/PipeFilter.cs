using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace MideLix.ElementUtils.SelectionFilter
{
    public class PipeFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return element is Pipe;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
