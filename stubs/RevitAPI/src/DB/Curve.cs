// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Curve, the base of lines
using System;

namespace Autodesk.Revit.DB
{
    public abstract class Curve : GeometryObject
    {
        internal Curve()
        {
        }

        public abstract bool IsBound { get; }

        public abstract double Length { get; }

        public abstract XYZ GetEndPoint(int index);

        public abstract double GetEndParameter(int index);

        public abstract XYZ Evaluate(double parameter, bool normalized);

        public abstract IntersectionResult Project(XYZ point);

        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray);

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public abstract Curve Clone();

        public abstract Curve CreateTransformed(Transform transform);

        public abstract void MakeBound(double startParameter, double endParameter);

        public abstract void MakeUnbound();

        public double Distance(XYZ point) => Project(point).Distance;

        // Points along the curve, its ends included; a line's are its two ends.
        public virtual System.Collections.Generic.IList<XYZ> Tessellate() => new[] { GetEndPoint(0), GetEndPoint(1) };
    }
}
