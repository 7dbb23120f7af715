using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.Revit.Extentions.UI
{
    public static class VisualElement
    {
        public static void SetNewBoundingBoxToActiveView(Document document, ElementId elementId, int scale)
        {
            BoundingBoxXYZ box = document.GetElement(elementId).get_BoundingBox(null);
            XYZ centre = (box.Min + box.Max) / 2;
            // The box is scaled about its centre, so scale 2 turns a box from 0 to 10 into -5 to
            // 15. First throws if no open view shows the active view.
            new UIDocument(document).GetOpenUIViews().First(view => view.ViewId == document.ActiveView.Id).ZoomAndCenterRectangle(centre + (box.Min - centre) * scale, centre + (box.Max - centre) * scale);
        }
    }
}
