// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.HostObject, Wall, Floor, FloorType, Level and Group
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class HostObject : Element
    {
        internal HostObject(Document document) : base(document)
        {
        }
    }

    public class Wall : HostObject
    {
        internal Wall(Document document) : base(document)
        {
        }

        // The box of the location line, its Width across and its Unconnected Height up.
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (!(Location is LocationCurve location))
            {
                return null;
            }

            XYZ a = location.Curve.GetEndPoint(0), b = location.Curve.GetEndPoint(1), d = (b - a).Normalize();
            double half = (LookupParameter("Width")?.AsDouble() ?? 0) / 2;
            return BoundingBoxXYZ.Around(new[] { a, b + XYZ.BasisZ * (LookupParameter("Unconnected Height")?.AsDouble() ?? 0) },
                new XYZ(Math.Abs(d.Y) * half, Math.Abs(d.X) * half, 0));
        }
    }

    public class Floor : HostObject
    {
        internal Floor(Document document) : base(document)
        {
        }

        internal List<XYZ> Boundary { get; } = new List<XYZ>();

        // A floor of the type on the level, outlined by the profile's first loop; its top at the level plus its height offset (0).
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            document.CheckModifiable();
            if (!(document.GetElement(levelId) is Level) || !(document.GetElement(floorTypeId) is FloorType) || profile.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The level, the floor type or the profile is not valid.");
            }

            Floor floor = document.AddElement(new Floor(document) { TypeId = floorTypeId, LevelId = levelId });
            floor.Boundary.AddRange(profile[0].Select(c => c.GetEndPoint(0)));
            ModelFile.NewParameter(floor, "Height Offset From Level", StorageType.Double, 0.0, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, SpecTypeId.Length, false);
            return floor;
        }

        // The box of the boundary at its top (the level plus the Height Offset From Level) and its Thickness below.
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            XYZ top = XYZ.BasisZ * (LookupParameter("Height Offset From Level")?.AsDouble() ?? 0);
            List<XYZ> points = Boundary.Select(p => p + top).ToList();
            points.Add(points[0] - XYZ.BasisZ * (LookupParameter("Thickness")?.AsDouble() ?? 0));
            return BoundingBoxXYZ.Around(points, XYZ.Zero);
        }

        public static ElementId GetDefaultFloorType(Document document, bool isFoundation) =>
            document.Elements.OfType<FloorType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
    }

    public class FloorType : ElementType
    {
        internal FloorType(Document document) : base(document)
        {
        }
    }

    public class Level : Element
    {
        internal Level(Document document, double elevation) : base(document)
        {
            Elevation = elevation;
        }

        public double Elevation { get; set; }
    }

    public class Group : Element
    {
        internal Group(Document document) : base(document)
        {
        }
    }
}
