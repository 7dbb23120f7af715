// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.UI.UIView, an open view window of a document
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIView
    {
        internal UIView(ElementId viewId)
        {
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        // There is no view window to zoom here.
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
        {
        }
    }
}
