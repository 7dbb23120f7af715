/*
 * Extends the partial InsertData class with the steps that link sprinkler ranges to one another
 * and then build pipe geometry for them in the Revit document. CorrectLinesData2 pairs parallel
 * ranges of the main-line sprinkler direction and registers one range as a sub-item of another
 * when the first range's end, stepped back, lies near the other range's horizontal line.
 * InsertPipes then works in one transaction: for each range without a SuperItem it creates
 * main-line placeholders, sprinkler branch placeholders, an optional vertical drop and the
 * connections to its sub-items. It commits, calls ConvertPlaceholders2Pipes, and then in a second
 * transaction connects sprinklers and optionally adds caps. An exception rolls back whichever
 * transaction is open, and the method returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using Ac.Mui;
using MideLix.Revit.Extentions.Utilities;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        // Установка доп. трубок, доходящих до следующих ярусов
        public void CorrectLinesData2()
        {
            // Only ranges whose parent has this main-line direction take part, and pStart is the
            // origin used to order them by distance.
            var sd = GlobalConstantsSS.GetMainLineSprinklerDirection();
            var pStart = CurveUtils.GetEndPoint(_line, 0);

            GetSeparateSprinklersTolerance(sd);

            // multy level line
            var items2 = (from line in Items
                          from conture in line.ItemsRanges
                          let itemPoint = CurveUtils.GetEndPoint(conture.ItemSprinklersHorizontalLine, 0)
                          let pp = pStart.DistanceTo(itemPoint)
                          let sprinklerDirection = conture.ItemParent.SprinklerDirection
                          let contoureVector = conture.RangeVector.Normalize()
                          orderby pp
                          where sprinklerDirection == sd
                          select new { pp, sprinklerDirection, contoureVector, conture, itemPoint })
                .ToList();

            // Built by the same query as items2, so both lists hold the same ranges, nearest first
            // by the distance from pStart to the start of each range's horizontal line.
            var items3 = (from line in Items
                          from conture in line.ItemsRanges
                          let itemPoint = CurveUtils.GetEndPoint(conture.ItemSprinklersHorizontalLine, 0)
                          let pp = pStart.DistanceTo(itemPoint)
                          let sprinklerDirection = conture.ItemParent.SprinklerDirection
                          let contoureVector = conture.RangeVector.Normalize()
                          orderby pp
                          where sprinklerDirection == sd
                          select new { pp, sprinklerDirection, contoureVector, conture, itemPoint })
                .ToList();

            // Each range is tested against every other range. Ranges whose start point equals this
            // one's, including the range itself, are excluded by the Where below.
            foreach (var i in items2)
            {
                var contoureVector = i.contoureVector;
                var itemPoint = i.itemPoint;

                foreach (var other in items3
                    .Where(x => !x.itemPoint.IsAlmostEqualTo(itemPoint))
                    .Select(x => new { item = x }))
                {
                    // AngleTo below 0.001 radians admits only ranges running the same way;
                    // opposite vectors have an angle near pi and are rejected.
                    if (other.item.contoureVector.AngleTo(contoureVector) < 0.001)
                    {
                        var con = other.item.conture;
                        // rv is the other range's direction reversed, so pPoint is that range's
                        // end point 1 moved MaxPedantUpright against its RangeVector.
                        var rv = (con.RangeVector * -1).Normalize();

                        var pPoint = CurveUtils.GetEndPoint(con.ItemSprinklersHorizontalLine, 1) + rv * GlobalConstantsSS.MaxPedantUpright;
                        // The moved point is projected onto the current range's horizontal line,
                        // and the gap between them decides whether the two ranges are linked.
                        var pPointProjected = ProjectionUtils.GetPointProjected(i.conture.ItemSprinklersHorizontalLine, pPoint);
                        // With MaxPedantUpright = 0.5, a gap of 0.4 links the ranges and a gap of
                        // 0.6 does not; the extra 0.001 absorbs rounding at exactly 0.5.
                        if (pPoint.DistanceTo(pPointProjected) < GlobalConstantsSS.MaxPedantUpright + 0.001)
                        {
                            // The other range becomes a sub-item of the current one. InsertPipes
                            // later skips ranges that have a SuperItem and handles links through
                            // ConnectSubItems.
                            i.conture.AddSubItem(con);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a sprinkler direction to its configured tolerance. Any value other than Up or Down
        /// falls through and yields 0.
        /// </summary>
        public static double GetSeparateSprinklersTolerance(SprinklerDirectionEnum sd)
        {
            var r = 0.0D;
            switch (sd)
            {
                case SprinklerDirectionEnum.Up:
                    return GlobalConstantsSS.SeparateSprinklersToleranceUp;
                case SprinklerDirectionEnum.Down:
                    return GlobalConstantsSS.SeparateSprinklersToleranceDown;
            }
            return r;
        }

        // Установка доп. трубок, доходящих до дополнительных ярусов вставки спринклеров
        private void CorrectLinesData11()
        {
            // Only items reporting a super item get their sub-contours corrected; all others are
            // left unchanged.
            foreach (var item in Items)
            {
                if (!item.HaveSuperItem()) continue;

                // Set terminal line lenth
                item.CorrectSubContoures4Pipes();
            }
        }

        // Вставка труб
        public bool InsertPipes()
        {
            #region ------------ Show Form ------------------
            ProgressUtilities.ShowByCode("globalCaptionProceedingData");
            #endregion ---------------------

            var pipeType = _pipe.PipeType;
            // Without a pipe type nothing can be created, so the method returns before any
            // transaction is started.
            if (pipeType == null) return false;

            var systemTypeId = MepSystemUtils.GetSystemTypeId(_pipe);
            var delta = GlobalConstantsSS.Delta;

            // This first transaction covers every placeholder created for all ranges, so one
            // failure undoes them all.
            var tr = new Transaction(_docH.Doc);
            tr.Start(Localization.GetString("menuItemInsertPipes"));

            try
            {
                #region ------------------  Progress ------------------
                Progress.ProgressInit(Items.Count);
                #endregion ------------------------------------------

                foreach (var item in Items)
                {
                    foreach (var range in item.ItemsRanges)
                    {
                        var r = range;
                        // Ranges linked under another range get no main line of their own here.
                        if (r.SuperItem != null)
                        {
                            continue;
                        }

                        var sprinkler = range.ItemSprinklers.FirstOrDefault();
                        XYZ vector = null;
                        // The horizontal offset is the base contour delta plus a
                        // direction-specific delta, for example 0.1 + 0.05 = 0.15 for Up.
                        var deltaContourHorizontal = GlobalConstantsSS.DeltaContourHorizontal;
                        var sd = range.ItemParent.SprinklerDirection;
                        switch (sd)
                        {
                            case SprinklerDirectionEnum.Up:
                                deltaContourHorizontal += GlobalConstantsSS.DeltaRangeHorizontalUp;
                                break;
                            case SprinklerDirectionEnum.Down:
                                deltaContourHorizontal += GlobalConstantsSS.DeltaRangeHorizontalDown;
                                break;
                        }
                        // A near-zero offset leaves vector null, and the null vector later selects
                        // the unshifted code paths.
                        if (Math.Abs(deltaContourHorizontal) > 0.001)
                        {
                            // A class-level RangeVector, when set, overrides the range's own. The
                            // cross product with Z gives a horizontal perpendicular that is not
                            // normalized, so the shift scales with that vector's length.
                            if (RangeVector == null)
                            {
                                vector = range.RangeVector.CrossProduct(XYZ.BasisZ);
                            }
                            else
                            {
                                vector = RangeVector.CrossProduct(XYZ.BasisZ);
                            }
                        }

                        // Returns the main-line segments with their end points and diameters. r is
                        // passed by reference, so GetPipePoints may replace it.
                        var itemPipeLineData = GetPipePoints(item, range.ItemSprinklers, ref r, delta, true);

                        // Collects every segment end point, shifted when vector is set, so
                        // ItemLine can run from the first point to the last.
                        var vl = new List<XYZ>();

                        foreach (var points in itemPipeLineData)
                        {
                            Pipe pipe = null;
                            if (vector == null)
                            {
                                vl.Add(points.Point1);
                                vl.Add(points.Point2);
                                pipe = MepCurveUtils.CreatePlaceHolder(_docH.Doc, _pipe, LevelUtils.GetLevel(sprinkler.Sprinkler).Id, points.Point1, points.Point2);
                            }
                            else
                            {
                                var pp1 = points.Point1 + vector * deltaContourHorizontal;
                                var pp2 = points.Point2 + vector * deltaContourHorizontal;
                                vl.Add(pp1);
                                vl.Add(pp2);
                                pipe = MepCurveUtils.CreatePlaceHolder(_docH.Doc, _pipe, LevelUtils.GetLevel(sprinkler.Sprinkler).Id, pp1, pp2);
                            }
                            if (pipe != null)
                            {
                                ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, points.Diameter);
                                range.AddPipeholder(pipe, InserPipeType.MainPipe);
                            }
                        }
                        // Needs at least one segment from GetPipePoints. ItemLine spans the start
                        // of the first segment to the end of the last one.
                        range.ItemLine = LineUtils.NewLineBound(vl[0], vl[vl.Count - 1]);

                        foreach (var s in range.ItemSprinklers)
                        {
                            // A branch that cannot be placed rolls back the whole first
                            // transaction, discarding the placeholders of earlier ranges as well.
                            if (!range.InsertSprinklerPipePlaceholder4MainLine(s.Sprinkler, pipeType, systemTypeId, s.LocationPoint, s.PointProjected, vector))
                            {
                                tr.RollBack();
                                return false;
                            }
                        }

                        // The drop starts at the last segment's Point2 and goes down by
                        // DeltaVertical; for example, 0.3 puts pp2 0.3 below pp1.
                        if (Math.Abs(GlobalConstantsSS.DeltaVertical) > 0.001)
                        {
                            var pipePoints = itemPipeLineData[itemPipeLineData.Count - 1];

                            var pp1 = pipePoints.Point2;
                            var pp2 = pp1 + XYZ.BasisZ * GlobalConstantsSS.DeltaVertical * -1;

                            Pipe pipe = null;
                            if (vector == null)
                            {
                                pipe = MepCurveUtils.CreatePlaceHolder(_docH.Doc, _pipe, LevelUtils.GetLevel(sprinkler.Sprinkler).Id, pp1, pp2);
                            }
                            else
                            {
                                // Both ends take the same horizontal shift as the main line. Then
                                // the lower end snaps to where a vertical line through it meets
                                // the source pipe's location line, if they intersect.
                                pp1 += vector * deltaContourHorizontal;
                                pp2 += vector * deltaContourHorizontal;
                                var verticalLine = LineUtils.NewLineUnbound(pp2, XYZ.BasisZ);
                                if (LocationUtils.GetLocationCurveCurve(_pipe) is Line pipeLine)
                                {
                                    if (IntersectionUtils.GetIntersectPointFirst(verticalLine, pipeLine) is { } intersection)
                                    {
                                        pp2 = intersection;
                                    }
                                }
                                pipe = MepCurveUtils.CreatePlaceHolder(_docH.Doc, _pipe, LevelUtils.GetLevel(sprinkler.Sprinkler).Id, pp1, pp2);
                            }
                            if (pipe != null)
                            {
                                ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, pipePoints.Diameter);
                                range.AddPipeholder(pipe, InserPipeType.MainPipe);
                            }
                        }

                        // Regenerating before ConnectSubItems lets it work on the geometry of the
                        // placeholders just created.
                        DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                        range.ConnectSubItems(vector, pipeType, MepSystemUtils.GetSystemTypeId(_pipe));
                    }
                    #region ------------------  Progress ------------------
                    Progress.ProgressNext();
                    #endregion ------------------------------------------
                }
            }
            catch (Exception)
            {
                // All placeholders from this transaction are discarded.
                tr.RollBack();
                return false;
            }
            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
            tr.Commit();

            // Runs after the first commit and before the second transaction opens.
            ConvertPlaceholders2Pipes();

            var tr1 = new Transaction(_docH.Doc);
            tr1.Start(Localization.GetString("menuItemInsertPipes"));
            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
            try
            {
                ConnectSprinklers();
                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                // Caps are added only when a cap family symbol is configured.
                if (GlobalConstantsSS.Cap_FamilySymbol != null)
                {
                    AddCaps();
                    DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                }
            }
            catch (Exception)
            {
                // Only the second transaction is undone. The pipes committed earlier stay in the
                // document even though the method returns false.
                tr1.RollBack();
                return false;
            }
            tr1.Commit();
            return true;
        }
    }
}
