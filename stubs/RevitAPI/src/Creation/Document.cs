// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.Creation.Document, the factory for elements of a document
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        internal Document(Autodesk.Revit.DB.Document document)
        {
            Owner = document;
        }

        internal Autodesk.Revit.DB.Document Owner { get; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            NewFamilyInstance(location, symbol, XYZ.BasisX, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            FamilyInstance instance = NewFamilyInstance(location, symbol, XYZ.BasisX, null, structuralType);
            instance.LevelId = level?.Id ?? ElementId.InvalidElementId;
            return instance;
        }

        // The reference direction gives the instance's hand orientation, turned about the vertical.
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host,
            StructuralType structuralType)
        {
            Owner.CheckModifiable();
            if (symbol == null || !symbol.IsActive)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            }

            var instance = Owner.AddElement(new FamilyInstance(Owner, symbol));
            XYZ hand = referenceDirection.Normalize();
            instance.HandOrientation = hand;
            instance.FacingOrientation = Math.Abs(hand.Z) > 0.999 ? XYZ.BasisY : XYZ.BasisZ.CrossProduct(hand).Normalize();
            instance.Location = new LocationPoint(location, Math.Atan2(hand.Y, hand.X));
            instance.Host = host;
            instance.LevelId = host?.LevelId ?? ElementId.InvalidElementId;
            ModelFile.InitMepModel(instance);
            ModelFile.PlaceTemplateConnectors(instance);
            return instance;
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            Owner.CheckModifiable();
            return Owner.AddElement(new ModelCurve(Owner, geometryCurve, sketchPlane));
        }

        // connector1 and connector2 are the run, connector3 the branch (as Revit asks).
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, connector1, connector2);

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            NewFitting(RoutingPreferenceRuleGroupType.Junctions, PartType.Tee, connector1, connector2, connector3);

        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting(RoutingPreferenceRuleGroupType.Crosses, PartType.Cross, connector1, connector2, connector3, connector4);

        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Transitions, PartType.Transition, connector1, connector2);

        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Unions, PartType.Union, connector1, connector2);

        // A tap on the curve where the connector's end meets it: one connector to the branch, one to a new connector of the curve.
        public FamilyInstance NewTakeoffFitting(Connector connector, MEPCurve curve)
        {
            Line line = (curve?.Location as LocationCurve)?.Curve as Line;
            if (line == null || line.Distance(connector.Origin) > 0.01)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The connector is not on the curve.");
            }

            XYZ point = line.Project(connector.Origin).XYZPoint;
            if (curve is Pipe trunk && (Owner.GetElement(curve.GetTypeId()) as MEPCurveType)?.RoutingPreferenceManager.PreferredJunctionType == JunctionType.Tee)
            {
                // A trunk whose type prefers tees is broken there and the branch joins it with a tee.
                Connector end = trunk.ConnectorManager.Lookup(1);
                List<Connector> joined = end.AllRefs.Cast<Connector>().ToList();
                joined.ForEach(end.DisconnectFrom);
                Pipe rest = trunk.NewLike(point, line.GetEndPoint(1));
                ((LocationCurve)trunk.Location).Curve = Line.CreateBound(line.GetEndPoint(0), point);
                joined.ForEach(rest.ConnectorManager.Lookup(1).ConnectTo);
                return NewTeeFitting(end, rest.ConnectorManager.Lookup(0), connector);
            }

            Connector onCurve = curve.ConnectorManager.AddConnector(ModelFile.Frame(point, connector.CoordinateSystem.BasisZ, null), connector.Radius);
            Owner.RecordChange(() => curve.ConnectorManager.RemoveConnector(onCurve));
            return NewFitting(RoutingPreferenceRuleGroupType.Junctions, PartType.SpudPerpendicular, curve, connector, onCurve);
        }

        private FamilyInstance NewFitting(RoutingPreferenceRuleGroupType group, PartType partType, params Connector[] connectors) =>
            NewFitting(group, partType, connectors.Select(c => c.Owner).OfType<MEPCurve>().FirstOrDefault(), connectors);

        // The first rule of the group whose part has the part type and whose size range holds the connectors' size;
        // the fitting sits where the connectors meet, with one connector facing each and connected to it.
        private FamilyInstance NewFitting(RoutingPreferenceRuleGroupType group, PartType partType, MEPCurve curve, params Connector[] connectors)
        {
            Owner.CheckModifiable();
            if (connectors.Any(c => c == null) || curve == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The fitting needs the connectors of a curve.");
            }

            double size = connectors.Max(c => c.Diameter);
            RoutingPreferenceManager manager = (Owner.GetElement(curve.GetTypeId()) as MEPCurveType)?.RoutingPreferenceManager;
            FamilySymbol symbol = Enumerable.Range(0, manager?.GetNumberOfRules(group) ?? 0).Select(i => manager.GetRule(group, i))
                .Where(r => r.NumberOfCriteria == 0 || r.GetCriterion(0) is not PrimarySizeCriterion c || (size >= c.MinimumSize - 1e-9 && size <= c.MaximumSize + 1e-9))
                .Select(r => Owner.GetElement(r.MEPPartId) as FamilySymbol)
                .FirstOrDefault(s => s != null && (PartType)(s.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? 0) == partType);
            if (symbol == null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The pipe type has no " + group + " rule for a " + partType + " fitting.");
            }

            var fitting = Owner.AddElement(new FamilyInstance(Owner, symbol));
            fitting.Location = new LocationPoint(connectors[0].Origin, 0);
            fitting.LevelId = curve.LevelId;
            fitting.MEPModel = new MechanicalFitting(fitting, partType);
            foreach (Connector connector in connectors)
            {
                Transform frame = connector.CoordinateSystem;
                var facing = ModelFile.Frame(frame.Origin, -frame.BasisZ, frame.BasisX);
                fitting.MEPModel.ConnectorManager.AddConnector(facing, connector.Radius).ConnectTo(connector);
            }

            return fitting;
        }
    }
}
