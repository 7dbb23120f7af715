using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.Revit.UnitUtilities;

namespace MideLix.MepUtils
{
    public static class MepCurveUtils
    {
        public static JunctionType GetPreferredJunctionType(this MEPCurveType mepCurveType)
        {
            return mepCurveType.RoutingPreferenceManager.PreferredJunctionType;
        }

        // The family of the group's first rule, or null when the group has none.
        public static Element GetRoutingPreferenceRuleGroupTypeElement(Document document, RoutingPreferenceManager routingPreferenceManager, RoutingPreferenceRuleGroupType groupType)
        {
            return routingPreferenceManager.GetNumberOfRules(groupType) == 0 ? null
                : document.GetElement(routingPreferenceManager.GetRule(groupType, 0).MEPPartId);
        }

        public static DataTable GetMepSizesData(PipeType pipeType)
        {
            // The sizes of the pipe type's segment: Name is the nominal diameter as shown, Value the same in internal units.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Value", typeof(string));
            Segment segment = GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, pipeType.RoutingPreferenceManager, RoutingPreferenceRuleGroupType.Segments) as Segment;
            // With no segment rule, or a first rule that isn't a segment, the table is empty. Only
            // sizes used in size lists are listed.
            foreach (MEPSize size in segment?.GetSizes().Where(item => item.UsedInSizeLists) ?? Enumerable.Empty<MEPSize>())
            {
                // "R" with the invariant culture writes a value that parses back to the same
                // double in any culture.
                dataTable.Rows.Add(size.NominalDiameter.ConvertLengthFromApiToVisibleStringValue(pipeType.Document, true), size.NominalDiameter.ToString("R", CultureInfo.InvariantCulture));
            }

            return dataTable;
        }

        /// <summary>
        /// Lets the user pick a pipe; endConnector becomes its connector nearest the picked point.
        /// Cancelling returns null and leaves endConnector as it was.
        /// </summary>
        public static Pipe GetPipe(Document document, ref Connector endConnector)
        {
            try
            {
                Reference reference = new UIDocument(document).Selection.PickObject(ObjectType.Element,
                    new ElementUtils.SelectionFilter.ElementCategoryFilter(new[] { BuiltInCategory.OST_PipeCurves }), Localization.GetString("messageSelectPipe"));
                Pipe pipe = document.GetElement(reference) as Pipe;
                endConnector = pipe?.GetConnectorNearest(reference.GlobalPoint);
                return pipe;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the overload below, this one takes the level and system type before the points.
        /// </summary>
        public static Pipe NewPipe(PipeType pipeType, ElementId levelId, ElementId systemTypeId, XYZ point1, XYZ point2, double diameter)
        {
            Pipe pipe = NewPipe(pipeType, point1, point2, levelId, systemTypeId);
            pipe.SetDiameter(diameter);
            return pipe;
        }

        public static Pipe NewPipe(PipeType pipeType, XYZ point1, XYZ point2, ElementId levelId, ElementId systemTypeId)
        {
            return Pipe.Create(pipeType.Document, systemTypeId, pipeType.Id, levelId, point1, point2);
        }

        public static Pipe CreatePlaceHolder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ point1, XYZ point2)
        {
            return Pipe.CreatePlaceholder(document, systemTypeId, pipeTypeId, levelId, point1, point2);
        }

        // A placeholder of the template pipe's system, type and size.
        public static Pipe CreatePlaceHolder(Document document, Pipe templatePipe, ElementId levelId, XYZ point1, XYZ point2)
        {
            Pipe pipe = CreatePlaceHolder(document, templatePipe.GetSystemTypeId(), templatePipe.GetTypeId(), levelId, point1, point2);
            pipe.SetDiameter(templatePipe.GetDiameter());
            return pipe;
        }

        /// <summary>
        /// The placeholder goes on the template pipe's level.
        /// </summary>
        public static Pipe CreatePlaceHolder(this Pipe templatePipe, XYZ point1, XYZ point2)
        {
            return CreatePlaceHolder(templatePipe.Document, templatePipe, templatePipe.GetLevel().Id, point1, point2);
        }

        public static double GetDiameter(this Pipe pipe)
        {
            return pipe.Diameter;
        }

        public static void SetDiameter(this Pipe pipe, double diameter)
        {
            pipe.Diameter = diameter;
        }

        public static void ConnectPipePlaceholdersAtTee(Pipe pipe1, Pipe pipe2, Pipe pipe3)
        {
            Connector[] ends = CommonEnds(pipe1, pipe2, pipe3);
            PlumbingUtils.ConnectPipePlaceholdersAtTee(pipe1.Document, ends[0], ends[1], ends[2]);
        }

        public static void ConnectPipePlaceholdersAtCross(Pipe pipe1, Pipe pipe2, Pipe pipe3, Pipe pipe4)
        {
            Connector[] ends = CommonEnds(pipe1, pipe2, pipe3, pipe4);
            PlumbingUtils.ConnectPipePlaceholdersAtCross(pipe1.Document, ends[0], ends[1], ends[2], ends[3]);
        }

        // Joins the pipe to the instance where their connectors meet.
        public static void ConnectPipe(this Pipe pipe, FamilyInstance familyInstance)
        {
            // Every pipe connector is paired with every instance connector. The closest pair is
            // joined only if it is under 0.001 feet (about 0.3 mm) apart.
            var pair = pipe.GetConnectors().SelectMany(p => familyInstance.GetConnectors(), (p, f) => new { p, f })
                .OrderBy(b => b.p.Origin.DistanceTo(b.f.Origin)).FirstOrDefault();
            // pair is null when either element has no connectors.
            if (pair != null && pair.p.Origin.DistanceTo(pair.f.Origin) < 0.001)
            {
                ConnectorUtils.ConnectTo(pair.p, pair.f);
            }
        }

        // A pipe that ends at the sprinkler's connector is joined to it, through a transition when their sizes differ.
        public static void ConnectPipeWithTransition(this Pipe pipe, FamilyInstance familyInstance, bool regenerate)
        {
            Connector sprinkler = familyInstance.GetConnectorSingle();
            Connector end = sprinkler == null ? null : ConnectorUtils.GetConnectorsAtPoint(pipe, sprinkler.Origin).FirstOrDefault(c => !c.IsConnected);
            // Nothing is done when there is no sprinkler connector, no free pipe end at its
            // origin, or the sprinkler is already connected.
            if (end == null || sprinkler.IsConnected)
            {
                return;
            }

            // Radii within 1e-6 count as equal.
            if (Math.Abs(end.Radius - sprinkler.Radius) > 1e-6)
            {
                FittingUtils.NewTransitionFitting(pipe.Document, end, sprinkler);
            }
            else
            {
                end.ConnectTo(sprinkler);
            }

            // Callers joining many pipes can pass false and regenerate once at the end.
            if (regenerate)
            {
                pipe.Document.Regenerate();
            }
        }

        // The pipe keeps its part up to the point; a new pipe of its kind takes the rest and what was joined there.
        // At one of its own ends the pipe stays whole.
        public static void SplitPipe(Pipe pipe, XYZ point)
        {
            Curve curve = pipe.GetLocationCurveCurve();
            XYZ end = curve.GetEndPoint(1);
            // A point within 0.001 feet of either end leaves the pipe unsplit.
            if (point.DistanceTo(curve.GetEndPoint(0)) < 0.001 || point.DistanceTo(end) < 0.001)
            {
                return;
            }

            // Connector 1 is taken as the end at end point 1. Its links are recorded and dropped
            // before the curve changes, because that connector moves to the split point.
            Connector oldEnd = pipe.ConnectorManager.Lookup(1);
            var joined = oldEnd.AllRefs.Cast<Connector>().ToList();
            joined.ForEach(oldEnd.DisconnectFrom);
            Pipe rest = NewPipe(pipe.PipeType, pipe.GetLevel().Id, pipe.GetSystemTypeId(), point, end, pipe.GetDiameter());
            pipe.GetLocationCurve().Curve = Line.CreateBound(curve.GetEndPoint(0), point);
            // The new pipe runs from the point to the old end, so its connector 1 sits where the
            // dropped links were.
            joined.ForEach(rest.ConnectorManager.Lookup(1).ConnectTo);
        }

        public static void StrechPipe(this Pipe pipe, XYZ point)
        {
            Curve curve = pipe.GetLocationCurveCurve();
            // The end nearer the point moves; at equal distance end 1 moves.
            pipe.StrechPipe(point.DistanceTo(curve.GetEndPoint(0)) < point.DistanceTo(curve.GetEndPoint(1)) ? curve.GetEndPoint(0) : curve.GetEndPoint(1), point);
        }

        // Moves the pipe's end at pointFrom to pointTo.
        public static void StrechPipe(this Pipe pipe, XYZ pointFrom, XYZ pointTo)
        {
            Curve curve = pipe.GetLocationCurveCurve();
            // Take a pipe from (0,0,0) to (10,0,0) with pointFrom (9,0,0) and pointTo (12,0,0).
            // End 1 moves, giving (0,0,0) to (12,0,0). At equal distance end 1 moves.
            bool first = pointFrom.DistanceTo(curve.GetEndPoint(0)) < pointFrom.DistanceTo(curve.GetEndPoint(1));
            pipe.GetLocationCurve().Curve = first ? Line.CreateBound(pointTo, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), pointTo);
        }

        private static Connector[] CommonEnds(params Pipe[] pipes)
        {
            // The shared point is the first connector origin of the first pipe at which every
            // other pipe has a connector. First throws when there is none.
            XYZ point = pipes[0].GetConnectors().Select(c => c.Origin)
                .First(p => pipes.Skip(1).All(o => ConnectorUtils.GetConnectorsAtPoint(o, p).Count > 0));
            // Each pipe gives its first connector at that point, in the order the pipes were
            // passed.
            return pipes.Select(p => ConnectorUtils.GetConnectorsAtPoint(p, point).First()).ToArray();
        }
    }
}
