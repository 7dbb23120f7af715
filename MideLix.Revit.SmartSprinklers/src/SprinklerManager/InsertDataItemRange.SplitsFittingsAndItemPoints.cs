/*
 * Edits one range of a sprinkler layout in the open Revit document by removing pipe fittings,
 * splitting or trimming pipes, and recording points along the range line. Most pipe edits are
 * followed by regeneration so that later geometry and connector queries see the new state.
 * Check4P0 finds the nearest fitting between two points and hands it to DeleteFitting, which
 * removes only fittings whose two or three connectors each lead to a pipe, then stretches those
 * pipes to the fitting's centre. SetSprinklerPointsOnItemLine projects the range's own and
 * sub-range sprinklers onto ItemLine, snaps child sprinklers to nearby stored points, and marks
 * diameter-change points between consecutive stored points.
 */
using Ac;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;
using MideLix.Survey;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Moves p0 back to the nearest pipe fitting found in the box spanned by p1 and p0, then
        /// deletes that fitting. It returns false only if something throws. It acts only when the
        /// box holds two or more fittings.
        /// </summary>
        bool Check4P0(ref XYZ p0, ref XYZ p1, double minDistance)
        {
            try
            {
                XYZ point1 = p1;
                var v = VectorUtils.GetVector(point1, p0);
                var elements = DocH.Doc.GetFilteredElementCollectorByBoundingBoxXYZ(p1, p0).OfClass(typeof(FamilyInstance))
                    .OfCategory(BuiltInCategory.OST_PipeFitting)
                    .WhereElementIsNotElementType().ToList();
                if (elements.Count > 1)
                {
                    // Candidates are ranked by GetDistanceByVector from p1 along the p1→p0 vector.
                    // Any fitting at 0.001 or less, such as one sitting on p1 itself, is skipped.
                    var foundElement = elements.Select(item => new { item, lp = item.GetLocationPointPoint() })
                        .Select(b => new { ql = b, dist = VectorUtils.GetDistanceByVector(point1, b.lp, v,-100) })
                        .OrderBy(b => b.dist)
                        .Where(b => b.dist > 0.001)
                        .Select(b => new { b.dist, b.ql.item, b.ql.lp }).FirstOrDefault();

                    if (foundElement != null)
                    {
                        // p0 is updated before the deletion so that the caller still gets the
                        // fitting's former centre after the element is gone.
                        p0 = foundElement.lp;
                        var el = foundElement.item;
                        DeleteFitting(el);
                    }
                }
                return true;

            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Regenerates first so that connector data reflects earlier edits. A fitting with any
        /// other connector count is left alone. Deletion goes ahead only when QualifyElement puts
        /// every connector's partner into the pipe list.
        /// </summary>
        private void DeleteFitting(Element el)
        {
            DocH.Doc.RegenerateWithRefreshActiveView();

            var foundElement = el;
            var connectors = foundElement.GetConnectors();
            var conCount = connectors.Count;
            if (conCount == 2 || conCount == 3)
            {
                var insertHolders = new List<FamilyInstance>();
                var pipes = new List<Pipe>();

                foreach (var connector in connectors)
                {
                    var ownerElements = connector.GetConnectedElements();
                    // A connector with no partner or with several partners adds nothing, so
                    // pipes.Count falls short of conCount and the fitting is kept.
                    if (ownerElements != null && ownerElements.Count == 1)
                    {
                        SprinklerManager.QualifyElement(ownerElements[0], ref insertHolders, ref pipes);
                    }
                }

                if (pipes.Count == conCount)
                    DeleteFitting(foundElement, pipes);
            }

            DocH.Doc.RegenerateWithRefreshActiveView();
        }

        /// <summary>
        /// Replaces the pipe with two new pipes that meet at the projection of point, copying its
        /// diameter, pipe type and range flag. Example: a pipe from (0,0,0) to (10,0,0) and point
        /// (4,0,0) give one pipe from (4,0,0) to (0,0,0) and one from (4,0,0) to (10,0,0). Nothing
        /// happens if point lies 0.001 or more off the pipe or on either end.
        /// </summary>
        public void SplitPipe(Pipe pipe, XYZ point)
        {
            var curve = pipe.GetLocationCurveCurve();
            var ep1 = curve.GetEndPoint(0);
            var ep2 = curve.GetEndPoint(1);

            var newpoint = ProjectionUtils.GetPointProjected(curve, point);
            if (newpoint.DistanceTo(point) < 0.001 && newpoint.DistanceTo(ep1) > 0.001 && newpoint.DistanceTo(ep2) > 0.001)
            {
                var diameter = SprinklerManager.GetDiameter(pipe);

                AddPipe(newpoint, ep1, diameter, pipe.PipeType, StorageClasses.InserPipeType.MainPipe, isRangePipe: SprinklerManager.IsRangePipe(pipe));
                AddPipe(newpoint, ep2, diameter, pipe.PipeType, StorageClasses.InserPipeType.MainPipe, isRangePipe: SprinklerManager.IsRangePipe(pipe));

                AddItemPointData(newpoint, StorageClasses.InserPipeType.ChildPipe);

                // The pipe is dropped from the parent's holder list before it is deleted, so the
                // parent no longer refers to a removed element.
                if (ItemParent != null)
                    ItemParent.RemoveInsertPipeHolder(pipe);

                pipe.DeleteElement();
                DocH.Doc.RegenerateDocument();
                // Runs after regeneration so that whatever sat at the old ends can be joined to
                // the new pipes.
                ConnectorUtils.ConnectIfNotConnected(DocH.Doc, ep1);
                ConnectorUtils.ConnectIfNotConnected(DocH.Doc, ep2);
            }
        }


        /// <summary>
        /// Splits without deleting anything: the original pipe is trimmed to ep1–newpoint, and a
        /// copy is reshaped to newpoint–ep2. It uses the same on-pipe test as SplitPipe and acts
        /// only on straight (Line) pipes. Both newpoint and ep2 are recorded as ChildPipe points.
        /// </summary>
        public void SplitPipe1(Pipe pipe, XYZ point)
        {

            DocH.Doc.RegenerateWithRefreshActiveView();
            var curve = pipe.GetLocationCurveCurve();
            var ep1 = curve.GetEndPoint(0);
            var ep2 = curve.GetEndPoint(1);

            var newpoint = ProjectionUtils.GetPointProjected(curve, point);
            if (newpoint.DistanceTo(point) < 0.001 && newpoint.DistanceTo(ep1) > 0.001 && newpoint.DistanceTo(ep2) > 0.001)
            {
                var lineOld = pipe.GetLocationCurveCurve() as Line;
                var location = pipe.GetLocationCurve();

                if (lineOld != null)
                {
                    var line1 = ep1.NewLineBound(newpoint);
                    location.Curve = line1;
                    DocH.Doc.RegenerateWithRefreshActiveView();


                    var v00 = line1.GetEndPoint(1) - line1.GetEndPoint(0);
                    // The copy is offset by the ep1→newpoint vector, so it lies beyond the trimmed
                    // pipe before its curve is replaced with newpoint–ep2.
                    var newPipe = pipe.CopyElement(v00) as Pipe;
                    if (newPipe != null)
                    {
                        var locNew = newPipe.GetLocationCurve();
                        var line2 = newpoint.NewLineBound(ep2);
                        locNew.Curve = line2;
                    }

                    AddItemPointData(newpoint, StorageClasses.InserPipeType.ChildPipe);
                    AddItemPointData(ep2, StorageClasses.InserPipeType.ChildPipe);
                    DocH.Doc.RegenerateWithRefreshActiveView();
                }
            }

            DocH.Doc.RegenerateWithRefreshActiveView();


        }

        /// <summary>
        /// First disconnects each pipe and queues one of its disconnected points for reconnection.
        /// It then deletes the fitting and redraws each straight pipe from its far end to the
        /// fitting centre, so the pipes meet at p00, which is recorded as a ChildPipe point. Any
        /// exception is swallowed, and edits already made stay in place.
        /// </summary>
        void DeleteFitting(Element foundElement, List<Pipe> pipes)
        {
            try
            {
                var p0 = foundElement.GetLocationPointPoint();
                // A separate copy of the centre is kept so that it stays usable after the fitting
                // is deleted.
                var p00 = new XYZ(p0.X, p0.Y, p0.Z);

                foreach (var pipe in pipes)
                {
                    var disconnectedPoints = new List<XYZ>();
                    ConnectorUtils.DisconnectElement(pipe, ref disconnectedPoints);
                    XYZ p2C = null;
                    // When a pipe yields other than two disconnected points, null is queued for
                    // that pipe.
                    if (disconnectedPoints.Count == 2)
                    {
                        var dist1 = p00.DistanceTo(disconnectedPoints[0]);
                        var dist2 = p00.DistanceTo(disconnectedPoints[1]);
                        p2C = disconnectedPoints[0];
                        // Keeps the point farther from the centre. Example: dist1 = 0.2 and dist2
                        // = 3.0 select disconnectedPoints[1].
                        if (dist2 > dist1)
                            p2C = disconnectedPoints[1];
                    }
                    AddItemPoint2Connect(p2C);
                }

                DocH.Doc.RegenerateWithRefreshActiveView();

                foundElement.DeleteElement();
                DocH.Doc.RegenerateWithRefreshActiveView();

                foreach (var pipe in pipes)
                {
                    // Taking the end farthest from the centre makes the new line span the whole
                    // pipe up to the fitting's former centre.
                    var p2 = pipe.GetLocationCurveCurve().GetMostDistantPoint(p00);

                    var lineOld = pipe.GetLocationCurveCurve() as Line;
                    var location = pipe.GetLocationCurve();

                    if (lineOld != null)
                    {
                        var line1 = p2.NewLineBound(p00);
                        location.Curve = line1;
                        DocH.Doc.RegenerateWithRefreshActiveView();

                    }

                }

                AddItemPointData(p00, StorageClasses.InserPipeType.ChildPipe);



            }
            catch (Exception) { }
        }

        /// <summary>
        /// The list is created on first use, so callers never have to initialise ItemPoint2Connect.
        /// </summary>
        private void AddItemPoint2Connect(XYZ point)
        {
            if (ItemPoint2Connect == null)
                ItemPoint2Connect = new List<XYZ>();

            ItemPoint2Connect.Add(point);
        }

        /// <summary>
        /// Returns the stored point lying within 0.001 of point only when exactly one such point
        /// exists. No match, several matches or an exception gives null.
        /// </summary>
        XYZ GetPointDataPoint(XYZ point)
        {
            try
            {
                var result = ItemPointData.Select(item => new { item, dist = point.DistanceTo(item.Point) })
                    .Where(b => b.dist < 0.001)
                    .OrderBy(b => b.dist)
                    .Select(b => new { b.dist, b.item }).ToList();

                if (result.Count == 1)
                {
                    return result.FirstOrDefault()!.item.Point;
                }

            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Moves the sprinkler so that pointCheck lands on the single item-line point closer than
        /// minDistance, then returns true. Example: with pointCheck (10,0,0), one point at
        /// (10.2,0,0) and minDistance 0.5, the sprinkler moves by (0.2,0,0). Zero or several close
        /// points leave it in place and return false.
        /// </summary>
        bool CorrectChildSprinkler(FamilyInstance sprinkler, List<XYZ> itemLinePoints, XYZ pointCheck, double minDistance)
        {
            try
            {
                var nearPoints = itemLinePoints
                    .Select(point => new { point, dist = pointCheck.DistanceTo(point) })
                    .OrderBy(b => b.dist)
                    .Where(b => b.dist < minDistance)
                    .Select(b => b.point);

                if (nearPoints.Count() == 1)
                {
                    sprinkler.MoveElement(nearPoints.FirstOrDefault() - pointCheck);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        public void SetSprinklerPointsOnItemLine(double minDistance, List<InsertDataItemPipeData> pipePoints)
        {
            if (ItemPointData == null)
                ItemPointData = new List<PointData>();

            // The range's own sprinklers are projected onto ItemLine and added directly as
            // MainPipe points, without the snapping used for child sprinklers.
            foreach (var point in ItemSprinklers.Select(item => new { item, p = ProjectionUtils.GetPointProjected(ItemLine, item.LocationPoint) }).Select(b => b.p).ToList())
            {
                ItemPointData.Add(new PointData(point, StorageClasses.InserPipeType.MainPipe));
            }

            if (SubItems != null)
                foreach (var itemRange in SubItems)
                {
                    foreach (var itemSprinkler in itemRange.ItemSprinklers)
                    {
                        // firstTry records that a snap has already happened. The loop runs at most
                        // twice: after a move, the sprinkler is projected again from its new
                        // position and the loop exits.
                        bool firstTry = false;
                        XYZ point;
                        while (true)
                        {
                            // The connector origin is preferred when the sprinkler has one, and
                            // the location point is the fallback.
                            var origin = itemSprinkler.Sprinkler.GetConnectorOrigin();
                            var p = itemSprinkler.LocationPoint;
                            if (origin != null)
                                p = origin;
                            point = ProjectionUtils.GetPointProjected(ItemLine, p);
                            if (firstTry || !CorrectChildSprinkler(itemSprinkler.Sprinkler, GetPointDataPoints(ItemPointData), point, minDistance))
                                break;
                            firstTry = true;

                        }
                        AddItemPointData(point, StorageClasses.InserPipeType.MainPipe);
                    }
                }

            // With fewer than two pipe segments, no diameter-change points are added.
            if (pipePoints.Count > 1)
            {
                XYZ startPoint = ProjectionUtils.GetPointProjected(ItemLine, pipePoints[0].Point1);

                // Check if we need to split the main pipe any more

                for (int d = 0; d < pipePoints.Count; d++)
                {
                    // Stored points closer to startPoint than this threshold are ignored. As a
                    // result, result[0] and result[1] are the first two stored points at or past
                    // roughly the d-th segment's end.
                    var minDist = pipePoints[0].Point1.DistanceTo(pipePoints[d].Point2) - 0.01;

                    var result = ItemPointData.Select(item => new { item, dist = startPoint.DistanceTo(item.Point) })
                        .OrderBy(b => b.dist)
                        .Where(b => b.dist >= minDist)
                        .Select(b => new { b.dist, b.item }).ToList();

                    if (result.Count <= 1) break;

                    XYZ newPoint = null;
                    // A new point is placed at this fraction of the way from result[0] to
                    // result[1], using a normalized parameter. Example: with a coefficient of 0.25
                    // and the points 8 and 12 along the line, the new point lands at 9. Any
                    // coefficient outside the two handled ranges ends the loop.
                    if (GlobalConstantsSS.RangePipeSplitCoefficient > 0.01 && GlobalConstantsSS.RangePipeSplitCoefficient < 0.99)
                    {
                        newPoint = result[0].item.Point.NewLineBound(result[1].item.Point)
                            .Evaluate(GlobalConstantsSS.RangePipeSplitCoefficient, true);
                        var pointData = new PointData()
                        { DiameterChange = true, PipeType = StorageClasses.InserPipeType.MainPipe, Point = newPoint };
                        ItemPointData.Add(pointData);
                    }
                    else if (GlobalConstantsSS.RangePipeSplitCoefficient >= 0 && GlobalConstantsSS.RangePipeSplitCoefficient < 0.01)
                    {
                        // A near-zero coefficient flags the existing next point as the diameter
                        // change instead of adding a new point.
                        result[1].item.DiameterChange = true;
                    }
                    else
                        break;
                }
            }
        }



    }

}
