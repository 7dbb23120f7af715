/*
 * Merges sprinkler ranges at leading points. Ranges whose parent item lies beyond the separation
 * tolerance from the line's start are collected and sorted by that distance, then grouped by
 * spatial element. Within each element, wherever a leading point coincides with a range's item
 * point, the element's ranges with fewer than eight sprinklers are passed to the fullest one.
 */
using MideLix.Geometry;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        //Setting Leading Point
        internal void SetLeadingPoints(List<LeadingPointData> lps,
            SprinklerDirectionEnum sd)
        {
            var pStart = CurveUtils.GetEndPoint(_line, 0);
            // The added 0.001 widens the cutoff, so with a tolerance of 1.0 an item at 1.0005 from
            // the start is still dropped.
            var mainSst = GetSeparateSprinklersTolerance(sd) + 0.001;

            // There is one entry per range, ordered by ascending distance from pStart; the
            // per-element lists below keep this order.
            var levels = Items
                .SelectMany(item1 => item1.ItemsRanges,
                    (item1, range) => new { item1, range })
                .Select(b => new { b, itemPoint = b.range.ItemParent.ItemPoint, })
                .Select(b => new { b, dist = b.itemPoint.DistanceTreatingZAs(pStart) })
                .Select(b => new { b, sprinklerDirection = b.b.b.range.ItemParent.SprinklerDirection })
                .Select(b => new { b, contoureVector = b.b.b.b.range.RangeVector })
                .OrderBy(b => b.b.b.dist)
                .Where(b => b.b.b.dist > mainSst)
                .Select(b => new
                {
                    b.b.b.dist,
                    b.b.b.b.b.range.SpatialElementId,
                    b.b.sprinklerDirection,
                    itemPoint = b.b.b.b.itemPoint,
                    range = b.b.b.b.b.range,
                    b.contoureVector,
                }

                ).ToList();

            foreach (var uid in levels.Select(item => item.SpatialElementId).Distinct())
            {
                var availableInsertSpots = levels
                            .Where(item => item.SpatialElementId == uid)
                            .ToList();

                foreach (var p in lps)
                {
                    // A spot matches a leading point only when their points are under 0.001 apart;
                    // several ranges of one item can match at once.
                    var availableLP = availableInsertSpots
                        .Select(item => new { item, dist = item.itemPoint.DistanceTo(p.Point) })
                        .Where(item => item.dist < 0.001)
                        .Select(item => item.item)
                        .ToList();

                    // The candidate list is rebuilt for each match, so it reflects sprinkler
                    // counts after any earlier inserts.
                    foreach (var itm in availableLP)
                    {
                        //Сортуємо по надобності
                        var lpSorted = availableInsertSpots
                           .Select(itemMain => new { itemMain, dist = itemMain.itemPoint.DistanceTo(itm.itemPoint) })
                           .Select(vp => new { vp, count = vp.itemMain.range.ItemSprinklers.Count })
                           .Select(b => new { b, super = b.vp.itemMain.range.SuperItem })
                           .Where(b => b.b.count < 8)
                           .OrderByDescending(b => b.b.count)
                           .Select(b => new { count = b.b.count, super = b.super, itemMain = b.b.vp.itemMain })
                           .ToList();

                        // At least two candidates are needed; OrderByDescending is stable, so
                        // equal counts stay nearest-first.
                        if (lpSorted.Count > 1)
                        {
                            var first = lpSorted[0];
                            for (int i = 1; i < lpSorted.Count; i++)
                            {
                                var item = lpSorted[i];
                                // For example, counts 5, 3, 9 and 3 leave 5, 3 and 3, and the
                                // range with 5 receives both ranges with 3, in list order.
                                first.itemMain.range.InsertSubItemAt0(item.itemMain.range);
                            }
                        }
                    }
                }
            }
        }
    }
}
