// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Plane, SketchPlane and ModelCurve (a model line on a sketch plane)
using System;

namespace Autodesk.Revit.DB
{
    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        public XYZ Normal { get; }

        public XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
    }

    public class SketchPlane : Element
    {
        private readonly Plane _plane;

        private SketchPlane(Document document, Plane plane) : base(document)
        {
            _plane = plane;
        }

        public Plane GetPlane() => _plane;

        public static SketchPlane Create(Document document, Plane plane)
        {
            document.CheckModifiable();
            return document.AddElement(new SketchPlane(document, plane));
        }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document)
        {
            Plane plane = sketchPlane.GetPlane();
            if (Math.Abs((curve.GetEndPoint(0) - plane.Origin).DotProduct(plane.Normal)) > 1e-9 || Math.Abs((curve.GetEndPoint(1) - plane.Origin).DotProduct(plane.Normal)) > 1e-9)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Curve must be in the plane.");
            }

            SketchPlane = sketchPlane;
            Location = new LocationCurve(curve);
        }

        public SketchPlane SketchPlane { get; }

        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
    }
}
