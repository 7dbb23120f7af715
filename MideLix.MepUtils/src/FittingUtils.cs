using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using MideLix.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.MepUtils.StorageClasses;

namespace MideLix.MepUtils
{
    public static class FittingUtils
    {
        // The fitting for the free ends that meet at the point: an elbow or a transition for two, a tee for three, a cross for four.
        public static void AddFittings(Document document, XYZ point, ref FamilyInstance fitting, XYZ vector = null)
        {
            // Only free connectors at the point count; ones already connected there are left out.
            List<Connector> ends = document.GetConnectorsAtPoint(point).Where(c => !c.IsConnected).ToList();
            if (vector != null)
            {
                // Connectors along the vector, pointing either way, move to the front. OrderBy is
                // stable, so the others keep their order.
                ends = ends.OrderBy(c => Math.Abs(c.CoordinateSystem.BasisZ.DotProduct(vector)) > 0.999 ? 0 : 1).ToList();
            }

            // Any other count (none, one, five or more) does nothing and leaves fitting as it was.
            switch (ends.Count)
            {
                // The bend test comes first, so two ends at an angle get an elbow even when their
                // radii differ.
                case 2 when !ends[0].CoordinateSystem.BasisZ.IsCollinearVectors(ends[1].CoordinateSystem.BasisZ):
                    fitting = NewElbowFitting(document, ends[0], ends[1]);
                    break;
                // Collinear ends whose radii differ by more than 1e-6 get a transition.
                case 2 when Math.Abs(ends[0].Radius - ends[1].Radius) > 1e-6:
                    fitting = NewTransitionFitting(document, ends[0], ends[1]);
                    break;
                // Collinear ends of the same size are joined directly; no fitting is made and
                // fitting keeps its value.
                case 2:
                    ends[0].ConnectTo(ends[1]);
                    break;
                case 3:
                    fitting = NewTeeFitting(document, ends[0], ends[1], ends[2]);
                    break;
                case 4:
                    fitting = NewCrossFitting(document, ends[0], ends[1], ends[2], ends[3]);
                    break;
            }
        }

        public static FamilyInstance NewElbowFitting(Document document, Connector connector1, Connector connector2)
        {
            return document.Create.NewElbowFitting(connector1, connector2);
        }

        // Revit wants the straight run first: the two connectors that face each other lead.
        public static FamilyInstance NewTeeFitting(Document document, Connector connector1, Connector connector2, Connector connector3)
        {
            List<Connector> c = RunFirst(connector1, connector2, connector3);
            return document.Create.NewTeeFitting(c[0], c[1], c[2]);
        }

        public static FamilyInstance NewCrossFitting(Document document, Connector connector1, Connector connector2, Connector connector3, Connector connector4, JunctionType? junctionType = null)
        {
            List<Connector> c = RunFirst(connector1, connector2, connector3, connector4);
            c = c.Take(2).Concat(RunFirst(c[2], c[3])).ToList();
            return document.Create.NewCrossFitting(c[0], c[1], c[2], c[3]);
        }

        public static FamilyInstance NewTransitionFitting(Document document, Connector connector1, Connector connector2)
        {
            return document.Create.NewTransitionFitting(connector1, connector2);
        }

        public static FamilyInstance NewTakeoffFitting(Connector connector, MEPCurve mepCurve)
        {
            return mepCurve.Document.Create.NewTakeoffFitting(connector, mepCurve);
        }

        // At each joined connector of the fitting: the curve, or the family instance there (a cap, a union) with the curve behind it.
        public static List<ConnectedMepCurveOrCap> GetConnectedMepCurvesOrCap(FamilyInstance fitting)
        {
            var result = new List<ConnectedMepCurveOrCap>();
            foreach (Connector joined in fitting.GetConnectors().SelectMany(c => c.GetConnectedConnector()))
            {
                // For a cap or union the curve is sought through the owner's other connectors; end
                // is null when none leads to a curve.
                Connector end = joined.Owner is MEPCurve ? joined : joined.Owner.GetConnectors().Where(c => c.Id != joined.Id)
                    .SelectMany(c => c.GetConnectedConnector()).FirstOrDefault(c => c.Owner is MEPCurve);
                result.Add(new ConnectedMepCurveOrCap(joined.Owner, end));
            }

            return result;
        }

        public static bool IsElbow(this FamilyInstance familyInstance)
        {
            // False for any MEPModel that isn't a mechanical fitting, and when there is no
            // MEPModel.
            return (familyInstance.MEPModel as MechanicalFitting)?.PartType == PartType.Elbow;
        }

        // The transition of the pipe type's rules; isDifferent tells that a rule names no transition family.
        public static FamilySymbol GetTransition4RoundPipe(this Pipe pipe, ref bool isDifferent)
        {
            FamilySymbol symbol = MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipe.Document, pipe.PipeType.RoutingPreferenceManager,
                RoutingPreferenceRuleGroupType.Transitions) as FamilySymbol;
            // Only the first rule is read. With no rules at all, the symbol is null and the flag
            // is false.
            isDifferent = symbol == null && pipe.PipeType.RoutingPreferenceManager.GetNumberOfRules(RoutingPreferenceRuleGroupType.Transitions) > 0;
            return symbol;
        }

        private static List<Connector> RunFirst(params Connector[] connectors)
        {
            // The first pair facing opposite ways (dot below -0.999) leads, and the rest follow in
            // their given order. With connectors at 90°, 0° and 180°, the result is 0°, 180°, 90°.
            // With no such pair the order is unchanged.
            var run = connectors.SelectMany(a => connectors.Where(b => a.CoordinateSystem.BasisZ.DotProduct(b.CoordinateSystem.BasisZ) < -0.999),
                (a, b) => new[] { a, b }).FirstOrDefault() ?? new Connector[0];
            return run.Concat(connectors.Except(run)).ToList();
        }
    }
}
