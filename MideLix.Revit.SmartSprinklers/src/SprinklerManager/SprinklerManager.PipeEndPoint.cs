/*
 * Locates an end connector position on a pipe relative to a point the user picked, for the
 * SprinklerManager partial class. GetEndPoint and CorrectPickedPoint1 both project the picked
 * point onto the pipe's location curve. They then pick a connector by comparing the directions
 * from that projection to each connector origin, and return it through the ref endPoint. On any
 * exception, both methods null pickedPoint and endPoint, so callers must check both.
 * GetPickedPointData prompts the user to select a pipe through _docH and fills the ref pipe and
 * canceled flag.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;


namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
	public partial class SprinklerManager: IMulticonfigurationController
{
    /// <summary>
    /// Leaves endPoint unchanged when neither filter yields exactly one connector, so the caller's
    /// initial value shows that no end was found.
    /// </summary>
    private void GetEndPoint(ref XYZ pickedPoint, Pipe p, ref XYZ endPoint)
    {
        try
        {
            Curve c = LocationUtils.GetLocationCurveCurve(p);
            XYZ projpoint = ProjectionUtils.GetPointProjected(c, pickedPoint);
            var connList = ConnectorUtils.GetConnectors(p);
            Connector connector = ConnectorUtils.GetConnectorNearest(p, projpoint);

            // openVect points from the projected point toward the nearest connector and is the
            // reference direction for both filters below.
            XYZ openVect = VectorUtils.GetVector(projpoint, connector.Origin);
            var endsOpened = connList.Select(item => new { item, origin = ConnectorUtils.GetConnectorOrigin(item) })
                .Select(b => new { b, dist = projpoint.DistanceTo(b.origin) }).
                Select(b => new { b, vector = VectorUtils.GetVector(projpoint, b.b.origin)})
                .Select(b => new { b, angle = openVect.AngleTo(b.vector)}).
                Where(b => System.Math.Abs(Math.PI - b.angle) < 0.1).
                OrderBy(b => b.b.b.dist).
                Select(b => new{angle = b.angle, or = b.b.b.b.origin, vector = b.b.vector, dist = b.b.b.dist, item = b.b.b.b.item}).ToList();

            if(endsOpened.Count() == 1)
            {
                endPoint = endsOpened.First().or;
            }
            else
            {
                // Fallback keeps connectors on the same side as the nearest one (angle below 0.1
                // rad).
                endsOpened = connList.Select(item => new { item, origin = ConnectorUtils.GetConnectorOrigin(item) })
                .Select(b => new { b, dist = projpoint.DistanceTo(b.origin) }).
                Select(b => new { b, vector = VectorUtils.GetVector(projpoint, b.b.origin) })
                .Select(b => new { b, angle = openVect.AngleTo(b.vector) }).
                Where(b => b.angle < 0.1).
                OrderBy(b => b.b.b.dist).
                Select(b => new { angle = b.angle, or = b.b.b.b.origin, vector = b.b.vector, dist = b.b.b.dist, item = b.b.b.b.item }).ToList();
                if (endsOpened.Count() == 1)
                {
                    var conns = ConnectorUtils.GetConnectedConnector(endsOpened[0].item, typeof(PipingSystem));

                    // The same-side connector is used only when its connected-connector list is
                    // non-null and empty, meaning nothing is attached to it.
                    if ( conns != null && conns.Count == 0)
                    {
                        endPoint = endsOpened[0].item.Origin;
                    }
                }
            }
        }
        catch (Exception)
        {
            pickedPoint = null;
            endPoint = null;
        }
    }


    /// <summary>
    /// Runs only for pipes with more than two connectors; otherwise endPoint is left unchanged, and
    /// pickedPoint is only changed by the exception path.
    /// </summary>
    private void CorrectPickedPoint1(ref XYZ pickedPoint, Pipe p, ref XYZ endPoint)
    {
        try
        {
            Curve c = LocationUtils.GetLocationCurveCurve(p);
            // lcVector runs from curve end 0 to end 1; each connector is classed by its angle to
            // this axis.
            XYZ lcVector = VectorUtils.GetVector(CurveUtils.GetEndPoint(c,0), CurveUtils.GetEndPoint(c, 1));
            XYZ projpoint = ProjectionUtils.GetPointProjected(c, pickedPoint);

            var connList = ConnectorUtils.GetConnectors(p);
            if(connList.Count > 2)
            {
                var res1 = connList.Select(item => new { item, origin = ConnectorUtils.GetConnectorOrigin(item) })
                .Select(b => new { b, dist = projpoint.DistanceTo(b.origin) })
                .Select(b => new { b, vect = VectorUtils.GetVector(projpoint, b.b.origin)})
                .Select(b => new { b, angle = System.Math.Round(lcVector.AngleTo(b.vect),5) })
                .Select(b => new { dist = b.b.b.dist, angle = b.angle, vect = b.b.vect, origin = b.b.b.b.origin, item = b.b.b.b.item})
                .OrderBy(item => item.dist).ToList().GroupBy(item => item.angle);

                // OrderBy is stable, so among groups with equal counts the one whose nearest
                // member comes first wins.
                var res2 = res1.Select(g => new { g = g, count = g.Count() }).
                    OrderBy(b => b.count).
                    Select(b => new { key = b.g.Key, g = b.g, count = b.count });

                // With two connectors toward end 1 and one toward end 0, the lone connector's
                // group has count 1 and its origin becomes endPoint.
                endPoint = res2.First().g.First().origin;
            }
        }
        catch (Exception)
        {
            pickedPoint = null;
            endPoint = null;
        }
    }

    private XYZ GetPickedPoint(Element element)
    {

        return null;


    }

    private XYZ GetPickedPointData(ref Pipe p, ref bool canceled, ref XYZ emptyConnectionPoint)
    {
        try
        {

            RangePipeFilter filterRange = new RangePipeFilter(
            [
                BuiltInCategory.OST_PipeCurves
            ], false);

            // A null reference is treated as a cancellation regardless of what the prompt set in
            // canceled.
            Reference r = SelectionUtils.PromptUserToSelectInModelReference(
                _docH.UiApp, ObjectType.Element,
                filterRange, TranslationUtilities.GetMessageText("messageSelectPipeDuct"), ref canceled);

            if (r == null)
            {
                canceled = true;
                return null;
            }

            Element el = CollectorUtils.GetElement(_docH.Doc, r);

            // p is assigned before any checks, so the caller receives the selected pipe even when
            // null is returned.
            p = el as Pipe;

            if (p == null)
            {
                return null;
            }

            if(!IsRangePipe(p)) { return null; }

            // Only straight pipes proceed; other curve types return null.
            Line l = LocationUtils.GetLocationCurveCurve(p) as Line;

            if (l == null)
            {
                return null;
            }
            var projPoint = ProjectionUtils.GetPointProjected(l, r.GlobalPoint);

            if (projPoint == null)
            {
                return null;
            }
            var cons = ConnectorUtils.GetConnectors(p);
        }
        catch (Exception e)
        {
        }

        return null;
    }

}
}
