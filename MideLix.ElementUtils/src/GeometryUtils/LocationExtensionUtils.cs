using Autodesk.Revit.DB;

namespace MideLix.ElementUtils.GeometryUtils
{
    public static class LocationExtensionUtils
    {
        public static Element CopyElementOfLocationLine(this Element element, XYZ point1, XYZ point2)
        {
            Element copy = element.CopyElement(point1 - ((LocationCurve)element.Location).Curve.GetEndPoint(0));
            copy.ChangeLocationLine(point1, point2);
            return copy;
        }

        public static void ChangeLocationLine(this Element element, XYZ point1, XYZ point2)
        {
            ((LocationCurve)element.Location).Curve = Line.CreateBound(point1, point2);
        }
    }
}
