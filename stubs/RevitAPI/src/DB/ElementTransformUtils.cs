// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.ElementTransformUtils; a moved wall takes the space boundaries on it along
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        // A copy of the pipe moved by the translation, unconnected, with the pipe's size, system, level and shared parameter values.
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            var pipe = document.GetElement(elementId) as Plumbing.Pipe ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in copies pipes.");
            Curve line = ((LocationCurve)pipe.Location).Curve.CreateTransformed(Transform.CreateTranslation(translation));
            return new List<ElementId> { pipe.NewLike(line.GetEndPoint(0), line.GetEndPoint(1)).Id };
        }

        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            document.CheckModifiable();
            Element element = document.GetElement(elementId) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            Location old = element.Location;
            element.Location = old is LocationCurve curve ? new LocationCurve(curve.Curve.CreateTransformed(Transform.CreateTranslation(translation)))
                : old is LocationPoint point ? new LocationPoint(point.Point + translation, point.Rotation)
                : throw new Autodesk.Revit.Exceptions.ArgumentException("The element cannot be moved.");
            document.RecordChange(() => element.Location = old);
            ConnectorManager connectors = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel?.ConnectorManager;
            foreach (Connector connector in connectors?.Connectors.Cast<Connector>() ?? Enumerable.Empty<Connector>())
            {
                Transform frame = connector.CoordinateSystem;
                connector.Origin = frame.Origin + translation;
                document.RecordChange(() => connector.CoordinateSystem = frame);
            }

            if (element is Wall && old is LocationCurve wall)
            {
                MoveSpaceBoundaries(document, wall.Curve, translation);
            }
        }

        // The corners of boundary edges on the wall's line move across it with the wall; the spaces' areas change.
        private static void MoveSpaceBoundaries(Document document, Curve wall, XYZ translation)
        {
            XYZ start = wall.GetEndPoint(0);
            XYZ along = (wall.GetEndPoint(1) - start).Normalize();
            XYZ across = new XYZ(-along.Y, along.X, 0);
            XYZ shift = across * translation.DotProduct(across);
            bool OnWall(XYZ p) => Math.Abs((p - start).DotProduct(across)) < 1e-6;
            foreach (SpatialElement space in document.Elements.OfType<SpatialElement>().ToList())
            {
                List<XYZ> corners = space.Boundary;
                int n = corners.Count;
                List<int> moved = Enumerable.Range(0, n).Where(i => OnWall(corners[i]) && (OnWall(corners[(i + 1) % n]) || OnWall(corners[(i + n - 1) % n]))).ToList();
                if (moved.Count == 0 || shift.IsZeroLength())
                {
                    continue;
                }

                List<XYZ> before = corners.ToList();
                Parameter area = space.get_Parameter(BuiltInParameter.ROOM_AREA);
                moved.ForEach(i => corners[i] += shift);
                area?.Initialize(space.Area);
                document.RecordChange(() =>
                {
                    corners.Clear();
                    corners.AddRange(before);
                    area?.Initialize(space.Area);
                });
                document.ChangedParameters.Add(new KeyValuePair<ElementId, ElementId>(space.Id, new ElementId(BuiltInParameter.ROOM_AREA)));
            }
        }
    }
}
