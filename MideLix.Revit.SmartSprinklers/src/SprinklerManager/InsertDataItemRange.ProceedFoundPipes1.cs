/*
 * Joins pipes found around point1: one vertical pipe is extended to point1 at the largest
 * diameter, and when exactly two non-vertical pipes remain, both are extended to point1 and
 * connected. If those two differ in diameter and the rule set gives a positive split coefficient,
 * the smaller pipe's run is split at point2. A copy at the largest diameter then spans point1 to
 * point2, and a transition fitting joins it to the shortened pipe. Regeneration follows each group
 * of edits.
 */
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager;

public partial class InsertDataItemRange
{
    /// <summary>
    /// pipes must not be empty, since the largest diameter is read from index 0 of the diameter
    /// ranking.
    /// </summary>
    private void ProceedFoundPipes1(RuleParameterSet rpsCommon, XYZ point1, List<Pipe> pipes)
    {
        // Flattens every connector of every pipe into one list ordered by distance from point1,
        // nearest first, each entry keeping its pipe and unique id.
        var q1 = pipes.Select(pipe => new
            {
                pipe,
                uid = pipe.UniqueId
            })
            .Select(b => new
            {
                b,
                connectors = ConnectorUtils.GetConnectors(b.pipe)
            })
            .SelectMany(b => b.connectors, (b, conn) => new
            {
                b,
                conn
            })
            .Select(b => new
            {
                b,
                origin = ConnectorUtils.GetConnectorOrigin(b.conn)
            })
            .Select(b => new
            {
                b,
                dist = point1.DistanceTo(b.origin)
            })
            .OrderBy(b => b.dist)
            .Select(b => new
            {
                dist = b.dist,
                origin = b.b.origin,
                conn = b.b.b.conn,
                uid = b.b.b.b.b.uid,
                pipe = b.b.b.b.b.pipe
            })
            .ToList();

        // Ranks pipes largest diameter first; distPoint is the curve point farthest from point1,
        // and vector runs from point1 toward it.
        var q2 = (from pipe in pipes
                let uid = pipe.UniqueId
                let jt = MepCurveUtils.GetPreferredJunctionType(pipe.PipeType)
                let connectors = ConnectorUtils.GetConnectors(pipe)
                let lc = LocationUtils.GetLocationCurveCurve(pipe)
                let distPoint = PointUtils.GetMostDistantPoint(lc, point1)
                let line2distPoint = LineUtils.NewLineBound(point1, distPoint)
                let vector = VectorUtils.GetVector(point1, distPoint)
                let isVerticat = VectorUtils.IsVertical(vector)
                let diameter1 = SprinklerManager.GetDiameter(pipe)
                orderby diameter1 descending
                select new
                {
                    diameter1,
                    jt,
                    line2distPoint,
                    distPoint,
                    isVerticat,
                    connectors,
                    vector,
                    uid,
                    pipe
                })
            .ToList();

        var maxDiameter = q2[0].diameter1;

        var qVertic = (from item in q2 where item.isVerticat select item).ToList();
        // A vertical pipe is changed only when it is the sole vertical one.
        if (qVertic.Count == 1)
        {
            var pipe = qVertic[0].pipe;
            SprinklerManager.SetDiameter(pipe, maxDiameter);
            MepCurveUtils.StrechPipe(pipe, point1);
            DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
        }

        var qNotVert = (from item in q2 where !item.isVerticat select item).ToList();
        // Because of the ranking, qNotVert[0] is the larger or equal pipe and qNotVert[1] the
        // smaller.
        if (qNotVert.Count != 2) return;
        XYZ point2 = null;
        // Diameters within 0.001 count as equal, so no split is made.
        if ((qNotVert[0].diameter1 - qNotVert[1].diameter1) > 0.001)
        {
            var coeffSplit = 0d;
            var normalized = true;
            SprinklerManager.GetRangeSplitCoefficient(rpsCommon, ref coeffSplit, ref normalized);
            if (coeffSplit > 0.000001)
            {
                // The smaller pipe's connectors come nearest first, so index 1 is its far
                // connector; with coefficient 0.5 and normalized true, point2 is the midpoint
                // between point1 and that connector.
                var q3 = (from item in q1 where item.uid == qNotVert[1].uid select item).ToList();
                point2 = LineUtils.NewLineBound(point1, q3[1].origin).Evaluate(coeffSplit, normalized);
            }
        }

        if (point2 is not null)
        {
            SprinklerManager.SetDiameter(ElementUtils.GeometryUtils.LocationExtensionUtils.CopyElementOfLocationLine(qNotVert[1].pipe, point1, point2), maxDiameter);
            // The original smaller pipe is cut back to run from its far point to point2.
            MepCurveUtils.StrechPipe(qNotVert[1].pipe, qNotVert[1].distPoint, point2);
            DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
            // Regeneration lets the lookup see the copy and the shortened pipe meeting at point2;
            // the 0.1 radian angle test decides which connector is passed first.
            var connectors = ConnectorUtils.GetConnectorsAtPoint(DocH.Doc, point2);
            if (connectors.Count == 2)
            {
                if (qNotVert[1].vector.AngleTo(connectors[0].CoordinateSystem.BasisZ) < 0.1)
                    FittingUtils.NewTransitionFitting(DocH.Doc, connectors[1], connectors[0]);
                else
                    FittingUtils.NewTransitionFitting(DocH.Doc, connectors[0], connectors[1]);
            }
        }
        else
        {
            MepCurveUtils.StrechPipe(qNotVert[1].pipe, point1);
        }

        MepCurveUtils.StrechPipe(qNotVert[0].pipe, point1);
        DocumentRefreshUtils.RegenerateDocument(DocH.Doc);

        ConnectorUtils.ConnectIfNotConnected(qNotVert[0].pipe);
        ConnectorUtils.ConnectIfNotConnected(qNotVert[1].pipe);
        DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
    }
}
