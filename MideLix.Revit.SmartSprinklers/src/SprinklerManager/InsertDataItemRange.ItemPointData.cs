/*
 * Builds the main-pipe segments of one sprinkler range along ItemLine and stores them in the
 * shared ItemPointData list. SetSprinklerPointsOnItemLine walks consecutive range points, sizes
 * each span from sprinkler counts through SprinklerManager.GetDiameter, and may split a span where
 * the diameter grows. GetSprinklerCount and GetAdditionalDataInt supply those counts.
 * ConsolidateItemPointData can then merge collinear spans of equal diameter, and AddItemPointData
 * appends single points while skipping near-duplicates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using static MideLix.Revit.Extentions.Utilities.Utilities;


namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Returns true once the tail toward the end of ItemLine has been handled. Returns false on
        /// a negative diameter, on an exception, when there are no points, or when ItemLine or its
        /// end point is null. Segments added before a failure stay in ItemPointData.
        /// </summary>
        public bool SetSprinklerPointsOnItemLine(PipeType pipeTypeRange, RangeUpdateData rud, Dictionary<int, double> standarRange,
            RuleParameterSet rpsCommon, double diameterP, double minDistance, XYZ startPoint = null, bool projectPoints2ItemLine = true)
        {
            try
            {
                if (ItemPointData == null)
                {
                    ItemPointData = new List<PointData>();
                }

                // Called by reference with 9999 before any diameter lookup, so every GetDiameter
                // call below works with the adjusted table.
                SetLastKey(ref standarRange, 9999);
                if (startPoint == null)
                {
                    // An empty PointsData throws here; the catch turns that into a false result.
                    startPoint = rud.PointsData[0].Point;
                }

                // Each point gets its distance from startPoint, its element count and a calculated
                // count read from AdditionalData (-1 when absent). Points are then ordered by
                // distance, so consecutive entries form spans along the line.
                var pointsToProcess = rud.PointsData.Select(item =>
                    new { item, dist = startPoint.DistanceTo(item.Point) })
                    .Select(b =>
                        new { pointDistance = b, elementCount = b.item.Elements.Count }).Select(b =>
                        new { pointCount = b, elementCountCalculated = GetAdditionalDataInt(b.pointDistance.item.AdditionalData) })
                    .OrderBy(b => b.pointCount.pointDistance.dist)
                    .Select(b =>
                        new { b.pointCount.pointDistance.dist, b.pointCount.elementCount, b.elementCountCalculated, b.pointCount.pointDistance.item })
                    .ToList();

                // Without projection the original point order is kept, but distances are still
                // computed for GetSprinklerCount.
                if (!projectPoints2ItemLine)
                {
                    pointsToProcess = rud.PointsData.Select(item =>
                        new { item, dist = startPoint.DistanceTo(item.Point) })
                        .Select(b =>
                            new { pointDistance = b, elementCount = b.item.Elements.Count }).Select(b =>
                            new { pointCount = b, elementCountCalculated = GetAdditionalDataInt(b.pointDistance.item.AdditionalData) })
                        .Select(b =>
                            new { b.pointCount.pointDistance.dist, b.pointCount.elementCount, b.elementCountCalculated, b.pointCount.pointDistance.item })
                        .ToList();
                }

                int preferredSize = 0;
                double findLastDiameter = 0;
                XYZ point0 = null;
                XYZ point1 = null;
                double diameterUsed = 0;

                double rangeSplitCoefficient = 0;
                bool normalized = true;
                SprinklerManager.GetRangeSplitCoefficient(rpsCommon, ref rangeSplitCoefficient, ref normalized);
                // Splitting is reported to GetDiameter only for a normalized coefficient of at
                // least 0.001.
                bool splitRange = normalized && rangeSplitCoefficient >= 0.001;

                if (pointsToProcess != null && pointsToProcess.Count()>0)
                {
                    bool returnMax = false;
                    if (!CollectionUtils.IsNullOrEmptyIList(ItemSprinklers))
                    {
                        // returnMax is true when no point's calculated count matches the number of
                        // ItemSprinklers. GetSprinklerCount then takes the larger of the
                        // cumulative count and the calculated count.
                        returnMax = !pointsToProcess.Any(x => x.elementCountCalculated == ItemSprinklers.Count);
                    }

                    // One segment per consecutive pair, so n points give n-1 segments. With a
                    // single point the loop is skipped and point1 stays null.
                    for (int i = 0; i < pointsToProcess.Count - 1; i++)
                    {
                        var pointData = pointsToProcess[i];
                        var pointData1 = pointsToProcess[i + 1];

                        XYZ firstPointInRange = pointData.item.Point;
                        XYZ secondPointInRange = pointData1.item.Point;

                        int sprinklerCount = GetSprinklerCount(pointsToProcess, pointData.dist, pointData.elementCountCalculated, returnMax);
                        int sprinklerCount1 = GetSprinklerCount(pointsToProcess, pointData1.dist, pointData1.elementCountCalculated, returnMax);


                        // With this flag both ends use the total count, either
                        // ItemSprinklers.Count or the number of points, and preferredSize restarts
                        // at 0. Every span therefore gets the same diameter.
                        if (AssignSameDiameterForAllRangeSprinklersDependentOnCount)
                        {
                            preferredSize = 0;
                            if (!CollectionUtils.IsNullOrEmptyIList(ItemSprinklers))
                            {
                                sprinklerCount = ItemSprinklers.Count;
                            }
                            else
                            {
                                sprinklerCount = pointsToProcess.Count();
                            }
                            sprinklerCount1 = sprinklerCount;
                        }

                        double diameter = SprinklerManager.GetDiameter(standarRange, ref preferredSize, sprinklerCount, splitRange, diameterP);
                        if (diameter<0)
                        {
                            return false;
                        }

                        // The second lookup works on a copy, so its change to the preferred size
                        // does not carry into the next pair's first lookup.
                        int preferredSize1 = preferredSize;

                        double diameter1 = SprinklerManager.GetDiameter(standarRange, ref preferredSize1, sprinklerCount1, splitRange, diameterP);

                        if (AssignSameDiameterForAllRangeSprinklersDependentOnCount)
                        {
                            preferredSize = 0;
                            if (!CollectionUtils.IsNullOrEmptyIList(ItemSprinklers))
                            {
                                sprinklerCount = ItemSprinklers.Count;
                            }
                            else
                            {
                                sprinklerCount = pointsToProcess.Count();
                            }
                            sprinklerCount1 = sprinklerCount;
                        }

                        point0 = firstPointInRange;
                        point1 = secondPointInRange;

                        // The diameter grows toward the second point. The span is cut so that the
                        // first part keeps the smaller diameter (diameterUsed) and the rest takes
                        // the larger one.
                        if (diameter1 - diameter > 0.0001)
                        {
                            diameterUsed = diameter;
                            diameter = diameter1;

                            if (sprinklerCount > 0)
                            {
                                double splitCoeeficientUsed = rangeSplitCoefficient;
                                // With no usable coefficient on a pipe type that prefers tees, the
                                // larger diameter itself becomes a raw, non-normalized curve
                                // parameter.
                                if (rangeSplitCoefficient <= 0.00001 && pipeTypeRange.GetPreferredJunctionType() == JunctionType.Tee)
                                {
                                    normalized = false;
                                    splitCoeeficientUsed = diameter;
                                }

                                if (splitCoeeficientUsed > 0.0001)
                                {
                                    // The line runs from the second point back to the first. For
                                    // example, a normalized 0.25 on an 8 ft span puts the cut 2 ft
                                    // before secondPointInRange.
                                    point1 = LineUtils.NewLineBound(point1, point0)
                                        .Evaluate(
                                        splitCoeeficientUsed,
                                        normalized);

                                    PointData mainItem =null;
                                    if (projectPoints2ItemLine)
                                    {
                                        mainItem = new PointData(ItemLine.GetPointProjected(point0),
                                                    ItemLine.GetPointProjected(point1), InserPipeType.MainPipe,
                                                    diameterUsed);
                                    }
                                    else
                                    {
                                        mainItem = new PointData(point0,
                                            point1, InserPipeType.MainPipe,
                                                    diameterUsed);
                                    }

                                    ItemPointData.Add(mainItem);
                                    // The remaining part of the span starts at the cut and runs to
                                    // the original second point with the larger diameter.
                                    point0 = point1.CloneXYZ();
                                    point1 = secondPointInRange;
                                    diameterUsed = diameter;
                                }
                                else
                                {
                                    // When there is no positive coefficient, no cut is made and
                                    // the whole span keeps the smaller diameter.
                                    diameter = diameterUsed;
                                }

                            }
                        }

                        PointData item = null;
                        if (projectPoints2ItemLine)
                        {
                            item = new PointData(ItemLine.GetPointProjected(point0), ItemLine.GetPointProjected(point1),
                                InserPipeType.MainPipe, diameter);
                        }
                        else
                        {
                            item = new PointData(point0, point1,
                                InserPipeType.MainPipe, diameter);
                        }

                        ItemPointData.Add(item);
                        // Kept so the tail segment after the last point can reuse the diameter of
                        // the last span.
                        findLastDiameter = diameter;
                    }

                    // For last point we use preferredSize of the last element processed
                    if (ItemLine != null)
                    {
                        XYZ lastPointInCurve = CurveUtils.GetEndPoint(ItemLine, 1);
                        if (lastPointInCurve != null)
                        {
                            XYZ lastPointInCurveProjected = ItemLine.GetPointProjected(lastPointInCurve);

                            // Test if number of sprinklers defines just one range
                            if (pointsToProcess.Count()==1 && point1==null)
                            {
                                var pointParametersIfNumberOfSprinklersIsLessThanTheFirstItemLine = pointsToProcess[0];
                                int sprinklerCount = GetSprinklerCount(pointsToProcess, pointParametersIfNumberOfSprinklersIsLessThanTheFirstItemLine.dist, 
                                    pointParametersIfNumberOfSprinklersIsLessThanTheFirstItemLine.elementCountCalculated);
                                double diameter = SprinklerManager.GetDiameter(standarRange, ref preferredSize, sprinklerCount, splitRange, diameterP);
                                if (diameter<0)
                                {
                                    return false;
                                }
                                point1 = ItemLine.GetPointProjected(CurveUtils.GetEndPoint(ItemLine, 0));
                                findLastDiameter = diameter ;
                            }
                            
                            // The tail from the last point to the line end is added only when it
                            // is longer than minDistance. Shorter gaps are dropped, but the call
                            // still succeeds.
                            if (lastPointInCurve.DistanceTo(point1) > minDistance)
                            {
                                PointData newItem = new PointData(ItemLine.GetPointProjected(point1),
                                    ItemLine.GetPointProjected(lastPointInCurveProjected), InserPipeType.MainPipe,
                                    findLastDiameter);
                                ItemPointData.Add(newItem);

                            }
                            return true;
                        }


                    }
                }

            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Unboxes AdditionalData as an int. A null value, or any object that is not a boxed int,
        /// yields -1, which GetSprinklerCount treats as "no calculated count".
        /// </summary>
        private int GetAdditionalDataInt(object additionalData)
        {
            try
            {
                if (additionalData !=null)
                {
                    return (int)additionalData;
                }

            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Needs a non-empty ItemPointData, because entry 0 is read unconditionally. It assumes
        /// each segment starts where the previous one ends.
        /// </summary>
        public void ConsolidateItemPointData()
        {
            List<PointData> newItemPointData = new List<PointData>();
            XYZ point0 = ItemPointData[0].Point;
            XYZ point1 = ItemPointData[0].Point1;
            for (int i = 0; i < ItemPointData.Count - 1; i++)
            {
                PointData itemPointData = ItemPointData[i];
                PointData itemPointData1 = ItemPointData[i + 1];
                XYZ v1 = itemPointData.Point.GetVector(itemPointData.Point1);
                XYZ v2 = itemPointData1.Point.GetVector(itemPointData1.Point1);

                // A run ends when the diameter differs by more than 0.001 or the direction
                // changes. For A(0→1, d1), B(1→2, d1), C(2→3, d2), the run emits 0→2 with d1 and
                // leaves point0 at 2.
                if (Math.Abs(itemPointData.Diameter - itemPointData1.Diameter) > Constants.ONE_THOUSANDTH || 
                    !v1.IsCollinearVectors(v2, Constants.ONE_THOUSANDTH))
                {
                    PointData newItem = new PointData(point0, point1, itemPointData.PipeType, itemPointData.Diameter);
                    newItemPointData.Add(newItem);
                    point0 = point1;
                }

                // The pending merged segment always extends to the end of the next segment,
                // whether or not a run was just closed.
                point1 = itemPointData1.Point1;
            }

            // Last Item
            PointData itemPointDataAdd_last = ItemPointData.Last();
            // The open run is flushed with the last entry's type and diameter. In the example
            // above this gives 2→3 with d2.
            PointData itemPointDataAdd_last_new = new PointData(point0, point1, itemPointDataAdd_last.PipeType, itemPointDataAdd_last.Diameter);
            newItemPointData.Add(itemPointDataAdd_last_new);
            ItemPointData = newItemPointData;
        }

        /// <summary>
        /// A non-negative calculated count wins unless returnMax is set. Otherwise the element
        /// counts are summed along query until the first entry farther than distance, with a 0.001
        /// tolerance, and the larger of the sum and calculatedCount is returned.
        /// </summary>
        private int GetSprinklerCount(dynamic query, double distance, int calculatedCount, bool returnMax = false)
        {
            if (!returnMax && calculatedCount>=0)
            {
                return calculatedCount;
            }

            int count = 0;
            foreach (var element in query)
            {
                // With query sorted by distance, this stops at the first point beyond the current
                // one. For distances 0, 3, 6 with element counts 2, 1, 2 and distance 3, the sum
                // is 3.
                if (!(element.dist < distance + 0.001))
                {
                    break;
                }

                count += (int)element.elementCount;
            }

            // Continuing the example, a calculatedCount of 4 returns 4, while -1 returns the
            // summed 3.
            if (count<= calculatedCount)
            {
                return calculatedCount;
            }
            return count;
        }

        /// <summary>
        /// Adds a point-only entry unless an existing entry's start Point lies within 0.001 of pp.
        /// Only Point is compared, not Point1.
        /// </summary>
        public void AddItemPointData(XYZ pp, InserPipeType type)
        {
            bool anyC = ItemPointData.Select(item =>
                    new { item, dist = pp.DistanceTo(item.Point) })
                .OrderBy(b => b.dist)
                .Where(b => b.dist < Constants.ONE_THOUSANDTH)
                .Select(b => new { b.dist, b.item }).Count() == 0;

            if (anyC)
            {
                ItemPointData.Add(new PointData(pp, type));
            }
        }

        /// <summary>
        /// Collects the start Point of each entry in ItemPointData in list order. Point1 ends are
        /// not included.
        /// </summary>
        private List<XYZ> GetPointDataPoints(List<PointData> list)
        {
            List<XYZ> newList = new List<XYZ>();

            foreach (var item in ItemPointData)
            {
                newList.Add(item.Point);
            }

            return newList;
        }
    }
}
