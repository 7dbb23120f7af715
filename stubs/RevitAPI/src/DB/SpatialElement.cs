// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.SpatialElement, the base of rooms and spaces
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SpatialElement : Element
    {
        internal SpatialElement(Document document) : base(document)
        {
        }

        public Level Level => Document.GetElement(LevelId) as Level;

        public string Number { get; set; } = string.Empty;

        public double Area => Math.Abs(Enumerable.Range(0, Boundary.Count).Sum(i =>
            Boundary[i].X * Boundary[(i + 1) % Boundary.Count].Y - Boundary[(i + 1) % Boundary.Count].X * Boundary[i].Y)) / 2;

        // The boundary polygon (corners at the level's elevation) and the height, as the model file gives them.
        internal List<XYZ> Boundary { get; } = new List<XYZ>();

        internal double Height { get; set; }

        // The point lies over the boundary polygon, between the level and the height above it.
        internal bool Contains(XYZ point)
        {
            double bottom = Level?.Elevation ?? 0;
            bool inside = false;
            for (int i = 0, j = Boundary.Count - 1; i < Boundary.Count; j = i++)
            {
                XYZ a = Boundary[i], b = Boundary[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside && point.Z >= bottom - 1e-9 && point.Z <= bottom + Height + 1e-9;
        }

        // One loop of lines between the corners; none for a space without boundary.
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            var loop = Boundary.Select((p, i) => new BoundarySegment(Line.CreateBound(p, Boundary[(i + 1) % Boundary.Count]))).ToList<BoundarySegment>();
            return loop.Count == 0 ? new List<IList<BoundarySegment>>() : new List<IList<BoundarySegment>> { loop };
        }
    }

    public class SpatialElementBoundaryOptions
    {
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;

        internal BoundarySegment(Curve curve)
        {
            _curve = curve;
        }

        public Curve GetCurve() => _curve;
    }
}
