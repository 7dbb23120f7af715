/*
 * Attaches sprinkler ranges that run against the main-line sprinkler direction as sub-items of
 * ranges on the same item that run along it. Ranges are split by the angle of their RangeVector to
 * that direction. Pairs are matched by item point and a near-zero angle between line vectors. A
 * pair is kept when an offset end point lies close to the forward range's horizontal line, and
 * CorrectLinesData11 then runs on the updated data.
 */
using System;
using System.Linq;
using MideLix.Geometry;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{

    public partial class InsertData
    {
        public void CorrectLinesData1()
        {

            var sd = GlobalConstantsSS.GetMainLineSprinklerDirectionVector();
            // Distances are measured from the start point (index 0) of _line.
            var pStart = CurveUtils.GetEndPoint(_line, 0);


            // Forward ranges have a RangeVector within MaxPedantUpright of sd and are sorted by
            // start-point distance to pStart.
            var forward = (from item in Items
                from conture in item.ItemsRanges
                let itemPoint = item.ItemPoint
                let dist = conture.GetStartPoint().DistanceTo(pStart)
                let direction = conture.SprinklerDirection
                let contoureVector = conture.GetVectorLine()
                orderby dist ascending
                where conture.RangeVector.AngleTo(sd) < GlobalConstantsSS.MaxPedantUpright
                select new { dist, direction, contoureVector, conture, itemPoint }).ToList();

            // Backward ranges have an angle to sd above π minus the same limit and are sorted by
            // end-point distance.
            var backward = (from item in Items
                from conture in item.ItemsRanges
                let itemPoint = item.ItemPoint
                let dist = conture.GetEndPoint().DistanceTo(pStart)
                let direction = conture.SprinklerDirection
                let contoureVector = conture.GetVectorLine()
                orderby dist ascending
                where conture.RangeVector.AngleTo(sd) > Math.PI - GlobalConstantsSS.MaxPedantUpright
                select new { dist, direction, contoureVector, conture, itemPoint }).ToList();

            foreach (var lpO in forward)
            {
                var contoureVector = lpO.contoureVector;
                var pitm = lpO.itemPoint;
                foreach (var opposite in from item in backward
                         where item.itemPoint.IsAlmostEqualTo(pitm)
                         select new { item })
                {
                    if (opposite.item.contoureVector.AngleTo(contoureVector) < 0.001)
                    {
                        var range = opposite.item.conture;
                        var back = (range.RangeVector * -1).Normalize();
                        // The point is the end (index 1) of the backward horizontal line, stepped
                        // MaxPedantUpright against its RangeVector.
                        var point = CurveUtils.GetEndPoint(range.ItemSprinklersHorizontalLine, 1) +
                                    back * GlobalConstantsSS.MaxPedantUpright;
                        var projected = ProjectionUtils.GetPointProjected(lpO.conture.ItemSprinklersHorizontalLine, point);
                        // The extra 0.001 admits a point lying exactly at the limit distance.
                        if (point.DistanceTo(projected) < GlobalConstantsSS.MaxPedantUpright + 0.001)
                        {
                            lpO.conture.AddSubItem(range);
                        }
                    }
                }
            }

            CorrectLinesData11();
        }
    }
}
