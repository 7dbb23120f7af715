using System;
using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class FilteredElementCollectorUtils
    {
        // The elements whose boxes meet the element's box.
        public static FilteredElementCollector GetFilteredElementCollectorByBoundingBoxXYZ(this Element element, bool inverted = false)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return box == null ? null : element.Document.GetFilteredElementCollectorByBoundingBoxXYZ(box.Min, box.Max, inverted);
        }

        public static FilteredElementCollector GetFilteredElementCollectorByBoundingBoxXYZ(this Document document, XYZ point1, XYZ point2, bool inverted = false)
        {
            var min = new XYZ(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Min(point1.Z, point2.Z));
            var max = new XYZ(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y), Math.Max(point1.Z, point2.Z));
            return new FilteredElementCollector(document).WherePasses(new BoundingBoxIntersectsFilter(new Outline(min, max), inverted));
        }

        public static FilteredElementCollector GetFilteredElementCollectorByPointContains(this Document document, XYZ point, double tolerance = 0.0)
        {
            XYZ delta = new XYZ(1, 1, 1) * (tolerance + 0.001);
            return document.GetFilteredElementCollectorByBoundingBoxXYZ(point - delta, point + delta);
        }

        public static FilteredElementCollector GetFilteredElementCollectorByPointCubic(this Document document, XYZ point, double halfSize)
        {
            XYZ delta = new XYZ(1, 1, 1) * halfSize;
            return document.GetFilteredElementCollectorByBoundingBoxXYZ(point - delta, point + delta);
        }

        // The elements in the vertical box between the two points.
        public static FilteredElementCollector GetFilteredElementCollectorByOutlinePointsVertical(this Document document, XYZ point1, XYZ point2)
        {
            return document.GetFilteredElementCollectorByBoundingBoxXYZ(point1, point2);
        }
    }
}
