// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.SpatialElement, the base of rooms and spaces
namespace Autodesk.Revit.DB
{
    public class SpatialElement : Element
    {
        internal SpatialElement(Document document) : base(document)
        {
        }

        public Level Level => Document.GetElement(LevelId) as Level;

        public string Number { get; set; } = string.Empty;

        public double Area { get; internal set; }

        // The boundary polygon (corners at the level's elevation) and the height, as the model file gives them.
        internal System.Collections.Generic.List<XYZ> Boundary { get; } = new System.Collections.Generic.List<XYZ>();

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
    }
}
