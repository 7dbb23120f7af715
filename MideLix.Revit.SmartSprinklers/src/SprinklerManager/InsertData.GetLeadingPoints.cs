/*
 * Finds runs of evenly spaced sprinkler points along the pipe line for one sprinkler direction,
 * grouped by spatial element. It gathers qualifying ranges from Items and sorts them by distance
 * from the start of _line. It takes the most common spacing between neighbours and walks along
 * _vectorPipeLine from the nearest point while each step lands on an existing point. The first
 * point plus each landed step become LeadingPointData tagged with the element id.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MideLix.Geometry;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        /// <summary>
        /// Returns one entry per point in each element's leading run, or null if any exception is
        /// thrown.
        /// </summary>
        internal List<LeadingPointData>? GetLeadingPoints(SprinklerDirectionEnum sd)
        {
            try
            {
                var resultList = new List<LeadingPointData>();
                // Distances measured from this endpoint fix the order of points, so index 0 of
                // each group is the one nearest the line start.
                var pStart = CurveUtils.GetEndPoint(_line, 0);
               
                // Keeps only ranges whose parent direction matches sd and which hold at least two
                // sprinklers. The distance is rounded to five places as a decimal so that points
                // at practically equal distances sort consistently.
                var pointsList = Items.SelectMany(item1 => item1.ItemsRanges, (item1, range) => new { item1, range }).Select(b => new
                {
                    b,
                    itemPoint = b.range.ItemParent.ItemPoint,
                }).Select(
                    b => new
                    {
                        b,
                        dist = Convert.ToDecimal(Math.Round(pStart.DistanceTo(b.itemPoint), 5)),
                    }).Select(b => new
                    {
                        b,
                        sprinklerDirection = b.b.b.range.ItemParent.SprinklerDirection
                    }).Select(b => new
                    {
                        b,
                        contoureVector = b.b.b.b.range.RangeVector
                    })
                    .Select(b => new
                    {
                        b,
                        count = b.b.b.b.b.range.ItemSprinklers.Count
                    }).OrderBy(b => b.b.b.b.dist)
                    .Where(b => (b.b.b.sprinklerDirection == sd) && b.count >= 2)
                    .Select(
                        b => new
                        {
                            dist = b.b.b.b.dist,
                            spatialElementId = b.b.b.b.b.b.range.SpatialElementId,
                            sprinklerDirection = b.b.b.sprinklerDirection,
                            itemPoint = b.b.b.b.b.itemPoint,
                            range = b.b.b.b.b.b.range,
                            contoureVector = b.b.contoureVector,
                            count = b.count
                        }).ToList();


                // Distinct keeps the order of first appearance, so elements are processed from the
                // one whose nearest point is closest to pStart.
                foreach (var uid in pointsList.Select(item => item.spatialElementId).Distinct())
                {
                    var pl = pointsList.Where(item => item.spatialElementId == uid).ToList();
                    List<XYZ>? firstPointList = null;
                    // A lone point has no spacing to test, so it is returned as its own leading
                    // point.
                    if (pl.Count == 1)
                    {
                        resultList.Add(new LeadingPointData() { Point = pl[0].itemPoint, UID = uid });
                        continue;
                    }
                    else if (pl.Count < 2) return null;
                    // Spacings are taken between neighbours in distance order, and rounded to
                    // decimals so that equal spacings group exactly.
                    List<DistanceData> distList = new List<DistanceData>();
                    if (pl.Count == 2)
                    {
                        var p1 = pl[0];
                        var p2 = pl[1];

                        var dd = new DistanceData(Convert.ToDecimal(Math.Round(p1.itemPoint.DistanceTo(p2.itemPoint),
                            5)), p1.range, p2.range);
                        distList.Add(dd);
                    }
                    else
                    {
                        for (int i = 0; i < pl.Count - 1; i++)
                        {
                            var p1 = pl[i];
                            var p2 = pl[i + 1];

                            var dd = new DistanceData(Convert.ToDecimal(Math.Round(p1.itemPoint.DistanceTo(p2.itemPoint),
                                5)), p1.range, p2.range);
                            distList.Add(dd);
                        }
                    }

                    // Picks the spacing that occurs most often, ignoring gaps of 0.01 or less. On
                    // a tie, the spacing seen first wins, because GroupBy keeps first-seen order
                    // and OrderByDescending is stable. Example: spacings 3, 3, 3, 6 give 3.
                    var dist = Convert.ToDouble(distList
                        .GroupBy(item => item.Distance)
                        .Select(g => new { g, count = g.Count() })
                        .Where(b => b.g.Key > 0.01M)
                        .Select(b => new { b.count, b.g.Key, b.g })
                        .OrderByDescending(b => b.count)
                        .FirstOrDefault()?.Key ?? 0M);
                    // With no usable spacing, the element contributes nothing to the result.
                    if (dist == 0) continue;

                    // The first candidate is one spacing away from the nearest point, along the
                    // pipe direction scaled by dist.
                    var p0 = pl[0].itemPoint + _vectorPipeLine * dist;
                    while (true)
                    {
                        // A step counts as a hit if any point of the group lies within 0.001 of
                        // it. The walk stops at the first miss, so later points after a gap are
                        // dropped. Example with a unit vector: points at 0, 3, 6, 9, 15 and
                        // spacing 3 give hits at 3, 6, 9, then a miss at 12.
                        var pnt = pl.Select(item => new { item, dist = p0.DistanceTo(item.itemPoint) })
                            .Where(item => item.dist < 0.001).Select(item => item.item).ToList();
                        if (pnt.Count <= 0) break;

                        if (firstPointList == null)
                        {
                            firstPointList = new List<XYZ>();
                            firstPointList.Add(pl[0].itemPoint);
                        }

                        // The computed step position is stored, not the matched item point.
                        firstPointList.Add(p0);

                        p0 = p0 + _vectorPipeLine * dist;
                    }
                    // If even the first step missed, the element adds no points.
                    if (firstPointList != null)
                    {
                        foreach (var p in firstPointList)
                        {
                            resultList.Add(new LeadingPointData() { Point = p, UID = uid });
                        }
                    }
                    
                   
                }

                return resultList;
            }
            catch (Exception)
            {
            }

            // Reached only after a swallowed exception, so callers cannot tell a failure from a
            // null result for other reasons.
            return null;
        }
        
       
    }
}
