/*
 * Groups each line item's sprinklers into ranges by their direction from the item point, then
 * refines those ranges. CorrectData builds the ranges from Items, _vectorPipeLine and _docH. It
 * then shifts each range's projected sprinkler points along the pipe direction so that the
 * farthest one lines up with its own location. CorrectLinesData must run after CorrectData,
 * because it reads each range's horizontal line and range vector. When every range's connectors
 * agree and a main-line direction exists, it attaches nearby opposite-facing ranges as sub-items
 * of ranges whose connectors follow that direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MideLix.ElementExtentions;
using MideLix.Geometry;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager;

public partial class InsertData
{
    public void CorrectData()
    {
        foreach(var itemLine in Items)
        {
            // Angles are measured from the pipe vector around the Z axis and rounded to five
            // places, so sprinklers in almost the same direction collapse to one key. Each
            // distinct key becomes one range.
            var res1 = itemLine.ItemsSprinklers.Select(
                    itmSprinkler => new {
                        itmSprinkler,
                        vector = (itmSprinkler.PointProjected - itemLine.ItemPoint).Normalize()
                    })
                .Select(b => new {
                        b, 
                        angle = Math.Round(_vectorPipeLine.AngleOnPlaneTo(b.vector, XYZ.BasisZ), 5),
                })
                .OrderBy(b => b.angle)
                .Select(b => b.angle)
                .Distinct();
            
            // The double keys are converted to decimal here and back to double in the filter
            // below.
            foreach (decimal angle in res1)
            {
                // Matching uses the unrounded angle with a 0.001 tolerance, so a sprinkler whose
                // raw angle is 1.2345649 still joins the key 1.23456. Sorting by distance to
                // LocationPoint puts the farthest sprinkler first.
                var res2 = itemLine.ItemsSprinklers.Select(
                        itmSprinkler => new {
                            itmSprinkler,
                            vector = (itmSprinkler.PointProjected - itemLine.ItemPoint).Normalize()
                        })
                    .Select(b => new {
                            b, 
                            angle = _vectorPipeLine.AngleOnPlaneTo(b.vector, XYZ.BasisZ),
                        })
                    .Select(b => new {
                            b, 
                            dist = itemLine.ItemPoint.DistanceTo(b.b.itmSprinkler.LocationPoint)
                        })
                    .OrderByDescending(b => b.dist)
                    .Where(b => Math.Abs((double) angle - b.b.angle) < 0.001)
                    .Select(b => new {
                            angle = b.b.angle,
                            vector = b.b.b.vector,
                            dist = b.dist,
                            itmSprinkler = b.b.b.itmSprinkler,
                        })
                    .ToList();
                var itemHorValue = new List<InsertDataItemSprinkler>();
                foreach (var i in res2)
                    itemHorValue.Add(i.itmSprinkler);
                // The farthest sprinkler defines the range. If no sprinkler matched, no range is
                // created.
                var itm4 = res2.FirstOrDefault();
                if (itm4 != null)
                {
                    var rangeNew = itemLine.AddRange();
                    rangeNew.DocH = _docH;
                    // RangeVector points from the farthest projected sprinkler back toward the
                    // item point, which is the opposite of the grouping vector.
                    rangeNew.RangeVector = (itemLine.ItemPoint - itm4.itmSprinkler.PointProjected).Normalize();
                    rangeNew.ItemSprinklers = itemHorValue;
                    rangeNew.ItemParent = itemLine;
                    
                    // The line runs from the farthest sprinkler's location to the item point.
                    // CorrectLinesData later uses its midpoint and direction.
                    var rangeLineTmp = LineUtils.NewLineBound(itm4.itmSprinkler.LocationPoint, rangeNew.ItemParent.ItemPoint);
                    rangeNew.ItemSprinklersHorizontalLine = CurveUtils.GetHorizontalLineZ0(rangeLineTmp) as Line;
                    
                }
            }
        }
        
        // Shifting starts only after the ranges of every line exist.
        foreach(var itemLine in Items)
            foreach(var itemRange in itemLine.ItemsRanges)
                ProceedSprinklers(itemRange.ItemParent.ItemPoint, itemRange.ItemSprinklers);
    }

    /// <summary>
    /// Only the sprinkler farthest from ItemPoint decides the shift. The same offset is then
    /// applied to every sprinkler in the list, which keeps their spacing.
    /// </summary>
    private void ProceedSprinklers(XYZ ItemPoint, List<InsertDataItemSprinkler> itemsSprinklers)
    {
        var res3 = itemsSprinklers
            .Select(itemSprinkler => new {
                itemSprinkler,
                dist = ItemPoint.DistanceTo(itemSprinkler.PointProjected)
            })
            .OrderByDescending(b => b.dist)
            .Select(b => new {
                dist = b.dist, 
                itemSprinkler = b.itemSprinkler,
            });
        
        var itmBase = res3.FirstOrDefault();
        if (itmBase != null)
        {
            // Check whether ItemPoint is shifted

            var vectorSprinklerToZ =
                LineUtils.NewLineUnbound(itmBase.itemSprinkler.LocationPoint, XYZ.BasisZ);
            // Projecting the projected point onto the vertical through the real location measures
            // how far it sits off that sprinkler's own axis. A gap under 0.001 means there is
            // nothing to correct.
            var ptProjOnLineZ = ProjectionUtils.GetPointProjected(vectorSprinklerToZ,
                itmBase.itemSprinkler.PointProjected);
            if (ptProjOnLineZ != null && ptProjOnLineZ.DistanceTo(itmBase.itemSprinkler.PointProjected) > 0.001)
            {
                // Both points are projected onto a line along the pipe direction, so only the
                // along-pipe part of the offset is kept; pt1 is the projected point itself. For
                // example, an offset of (0.3, 0.4) with the pipe along X gives dist 0.3 along X.
                var lineSpr = LineUtils.NewLineUnbound(itmBase.itemSprinkler.PointProjected, _vectorPipeLine);
                var pt1 = ProjectionUtils.GetPointProjected(lineSpr, itmBase.itemSprinkler.PointProjected);
                var pt2 = ProjectionUtils.GetPointProjected(lineSpr, ptProjOnLineZ);
                var dist = pt1.DistanceTo(pt2);
                var vector = (pt2 - pt1).Normalize();
                ItemPoint = ItemPoint + vector * dist;
                // Each sprinkler's PointProjected moves by the same along-pipe offset.
                foreach (var itemSplr in res3)
                    itemSplr.itemSprinkler.PointProjected = itemSplr.itemSprinkler.PointProjected + vector * dist;
            }
        }
    }

    /// <summary>
    /// Returns true only when, within each range, every connector of every sprinkler has the same Z
    /// axis within 0.001 radians. The reference direction resets for each range, so different
    /// ranges may face differently. Empty Items yields true, and any exception yields false.
    /// </summary>
    private bool CheckSprinklersDirections()
    {
        try
        {
            foreach (var itemsRanges in Items)
            {
                foreach (var itemRange in itemsRanges.ItemsRanges)
                {
                    XYZ dirTmp = null;
                    foreach (var itmSprinkler in itemRange.ItemSprinklers)
                    {
                        foreach (Connector itmConn in itmSprinkler.Sprinkler.MEPModel.ConnectorManager.Connectors)
                        {
                            if (dirTmp == null)
                                dirTmp = itmConn.CoordinateSystem.BasisZ;
                            else if (dirTmp.AngleTo(itmConn.CoordinateSystem.BasisZ) > 0.001)
                                return false;
                        }
                    }
                }
            }
            return true;
        }
        catch (Exception e)
        {

        }

        return false;
    }

    public void CorrectLinesData()
    {
        // A single range with mixed connector directions stops the whole correction.
        if (!CheckSprinklersDirections())
            return;
        
        // Without a main-line direction, nothing is changed.
        var vectorTmp = GlobalConstantsSS.GetMainLineSprinklerDirectionVector();
        if (vectorTmp == null)
            return;
        
        var p0 = CurveUtils.GetEndPoint(_line, 0);
        

        // Flattens every range of every line, ordered by the distance from its horizontal line's
        // midpoint to the start of _line. Each entry keeps that line's direction from end 1 to end
        // 0.
        var res5 = Items.SelectMany(itm => itm.ItemsRanges,
                (itemLine, itemRange) => new {
                    itemLine = itemLine,
                    itemRange = itemRange,
                })
            .Select(b => new {
                b,
                itm1 = b.itemRange.ItemSprinklersHorizontalLine,
            })
            .Select(b => new {
                b, 
                dist = 0.5 * (b.itm1.GetEndPoint(0) + b.itm1.GetEndPoint(1)).DistanceTo(p0)
            }).OrderBy(b => b.dist)
            .Select(b => new {
                dist = b.dist,
                vector = (b.b.itm1.GetEndPoint(0) - b.b.itm1.GetEndPoint(1)).Normalize(),
                item = b.b.b.itemRange
            })
            .ToList();

        var resNotCorrectItems = new List<InsertDataItemRange>();
        foreach (var res5Item in res5)
        {
            var isSomeAngleNotEqualMainLine = false;
            // Only the first sprinkler's connectors are checked. A range is collected when none of
            // them deviates more than 0.001 radians from the main-line direction, which includes a
            // sprinkler with no connectors. A range with no sprinklers is never collected.
            var itmSpr = res5Item.item.ItemSprinklers.FirstOrDefault();
            if (itmSpr != null)
            {
                foreach (Connector itmConn in itmSpr.Sprinkler.MEPModel.ConnectorManager.Connectors)
                {
                    if (vectorTmp.AngleTo(itmConn.CoordinateSystem.BasisZ) > 0.001)
                    {
                        isSomeAngleNotEqualMainLine = true;
                        break;
                    }
                }
                
                if (!isSomeAngleNotEqualMainLine)
                    resNotCorrectItems.Add(res5Item.item);
            }
        }
        
        foreach (var resNotCorrectItem in resNotCorrectItems)
        {
            var itmMidNotCorrect = resNotCorrectItem
                .ItemSprinklersHorizontalLine
                .GetMiddlePointOfCurve();

            // Candidates are other ranges whose midpoints lie within MaxPedantUpright plus 0.001
            // and whose line direction is opposite to this range's RangeVector, with a dot product
            // of -1 within 0.001.
            var res6 = res5
                .Select(itm => new {
                    itemChild = itm, 
                    dist = itmMidNotCorrect.DistanceTo(itm.item.ItemSprinklersHorizontalLine.GetMiddlePointOfCurve())
                })
                .Where(b => b.itemChild.item != resNotCorrectItem && b.dist < GlobalConstantsSS.MaxPedantUpright + 0.001)
                .Where(b => Math.Abs(-1 - b.itemChild.vector.Normalize().DotProduct(resNotCorrectItem.RangeVector.Normalize())) < 0.001);
            // The same range can be added as a sub-item of several collected ranges.
            foreach (var res6Item in res6)
            {
                resNotCorrectItem.AddSubItem(res6Item.itemChild.item);
            }
        }
    }
}
