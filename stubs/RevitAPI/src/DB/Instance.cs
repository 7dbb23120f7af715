// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Instance and FamilyInstance
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Instance : Element
    {
        internal Instance(Document document) : base(document)
        {
        }
    }

    public class FamilyInstance : Instance
    {
        private FamilySymbol _symbol;

        internal FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            _symbol = symbol;
            TypeId = symbol?.Id ?? ElementId.InvalidElementId;
            Category = symbol?.Category;
        }

        public FamilySymbol Symbol
        {
            get => _symbol;
            set
            {
                ChangeTypeId(value.Id);
            }
        }

        // An instance is named by its type.
        public override string Name => Symbol.Name;

        public Element Host { get; internal set; }

        public MEPModel MEPModel { get; internal set; }

        // The space and the room that hold the instance's location point.
        public Autodesk.Revit.DB.Mechanical.Space Space => SpatialAt<Autodesk.Revit.DB.Mechanical.Space>();

        public Autodesk.Revit.DB.Architecture.Room Room => SpatialAt<Autodesk.Revit.DB.Architecture.Room>();

        public XYZ FacingOrientation { get; internal set; } = XYZ.BasisY;

        public XYZ HandOrientation { get; internal set; } = XYZ.BasisX;

        // The box of the symbol's Width (along the hand), Depth (along the facing) and Height at the location, and the connectors.
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (!(Location is LocationPoint location))
            {
                return null;
            }

            double Half(string name) => (Symbol?.LookupParameter(name)?.AsDouble() ?? 0) / 2;
            var points = new List<XYZ> { location.Point };
            points.AddRange(MEPModel?.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.Origin) ?? new XYZ[0]);
            return BoundingBoxXYZ.Around(points, new XYZ(Math.Abs(HandOrientation.X) * Half("Width") + Math.Abs(FacingOrientation.X) * Half("Depth"),
                Math.Abs(HandOrientation.Y) * Half("Width") + Math.Abs(FacingOrientation.Y) * Half("Depth"), Half("Height")));
        }

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            FamilySymbol symbol = Document.GetElement(typeId) as FamilySymbol;
            if (symbol == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type id is not a family symbol of this document.");
            }

            Document.CheckModifiable();
            FamilySymbol old = _symbol;
            Document.RecordChange(() => _symbol = old);
            _symbol = symbol;
            return base.ChangeTypeId(typeId);
        }

        private T SpatialAt<T>() where T : SpatialElement =>
            Location is LocationPoint point ? Document.Elements.OfType<T>().FirstOrDefault(s => s.Contains(point.Point)) : null;
    }
}
