using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ElementUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        // Placeholders: each range split at its sprinklers and sized by their count, the drops and the sub-ranges' branches;
        // then consolidated, joined where three or four meet, converted to pipes, joined to the sprinklers and capped.
        public bool InsertPipes1()
        {
            ProgressUtilities.ShowByCode("globalCaptionProceedingData");
            var tr = new Transaction(_docH.Doc);
            tr.Start(Localization.GetString("menuItemInsertPipes"));
            try
            {
                ElementId systemTypeId = MepSystemUtils.GetSystemTypeId(_pipe);
                foreach (var item in Items)
                {
                    // Sub-ranges are skipped here; their super range connects them through
                    // ConnectSubItems1.
                    foreach (var range in item.ItemsRanges.Where(r => r.SuperItem == null))
                    {
                        var r = range;
                        var pipePoints = GetPipePoints(item, range.ItemSprinklers, ref r, GlobalConstantsSS.Delta, false);
                        // The range line runs from the far end of the first piece to the item
                        // point.
                        range.ItemLine = LineUtils.NewLineBound(pipePoints[0].Point1, item.ItemPoint);
                        foreach (var segment in SplitRangePipe(range, pipePoints, range.GetPointsOnItemLine()))
                        {
                            Pipe pipe = MepCurveUtils.CreatePlaceHolder(_docH.Doc, _pipe, _pipeLevel.Id, segment.Point1, segment.Point2);
                            pipe.SetDiameter(segment.Diameter);
                            range.AddPipeholder(pipe, InserPipeType.MainPipe);
                        }

                        // One failed drop or sub-range connection rolls back every placeholder of
                        // every item made in this transaction.
                        if (range.ItemSprinklers.Any(s => !range.InsertSprinklerPipePlaceholder4MainLine1(s.Sprinkler, _pipe.PipeType, systemTypeId, s.LocationPoint, s.PointProjected, null))
                            || !range.ConnectSubItems1(null, _pipe.PipeType, systemTypeId))
                        {
                            tr.RollBack();
                            return false;
                        }
                    }
                }

                tr.Commit();
            }
            catch (Exception)
            {
                tr.RollBack();
                return false;
            }

            // The first transaction is already committed, so returning false here does not undo
            // its placeholders.
            if (!ConsolidatePipeholders())
            {
                return false;
            }

            ConvertPlaceholders2Pipes1();
            var tr1 = new Transaction(_docH.Doc);
            tr1.Start(Localization.GetString("menuItemInsertPipes"));
            foreach (var item in Items.Where(i => !i.HaveSuperItem()))
            {
                // Every range of a top-level item receives all of that item's converted elements.
                item.ItemsRanges.ForEach(range => item.InsertPipeHolders.ConvertedElements.ForEach(range.AddConverted));
            }

            ConnectSprinklers();
            AddCaps1();
            tr1.Commit();
            return true;
        }

        // In one transaction: each leading range's pipe (sized by its sprinkler count) from its far end to the distribution pipe,
        // the drops to its sprinklers and the arm-overs to its sub-ranges' sprinklers, the fittings where they meet, the ranges'
        // tees or taps on the distribution pipe, the caps at the range ends, and the stored data.
        public bool InsertPipes2()
        {
            var tr = new Transaction(_docH.Doc);
            tr.Start(Localization.GetString("menuItemInsertPipes"));
            try
            {
                Progress.SetStatus(Localization.GetString("messageInsertingPipes"));
                Progress.ProgressInit(Items.Count);
                var mainPoints = new List<XYZ>();
                var rangeDM = new DataManagers.RangeDataManager(_docH.UiApp, GlobalConstantsSS.StandarRange_FullPath);
                bool haveTable = rangeDM.Init();
                Segment rangeSegment = MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(_docH.Doc, GlobalConstantsSS.Range_PipeType.RoutingPreferenceManager, RoutingPreferenceRuleGroupType.Segments) as Segment;
                // With no segment or no listed sizes this list is empty. GetPipePoints2 then
                // returns null, pipePoints[0] throws, and the whole insertion is rolled back.
                List<MEPSize> sizes = rangeSegment?.GetSizes().Where(size => size.UsedInSizeLists).ToList() ?? new List<MEPSize>();
                foreach (var item in Items)
                {
                    foreach (var range in item.ItemsRanges.Where(r => r.SuperItem == null))
                    {
                        var r = range;
                        // A sub-range grouped under the range twice would be counted and given its arm-overs twice.
                        range.SubItems = range.SubItems?.Distinct().ToList();
                        // The range table of the configured connection type, for the sprinklers the range feeds with its sub-ranges.
                        int sprinklerCount = range.ItemSprinklers.Count + (range.SubItems?.Sum(s => s.ItemSprinklers.Count) ?? 0);
                        // Null when the range table could not be loaded; GetPipePoints2 then gives
                        // one piece at the configured diameter.
                        Dictionary<int, double> table = haveTable ? rangeDM.GetDiameters(SprinklerManager.GetRangeConnectionType(GlobalConstantsSS.RangePipeConnectionType), -1, sprinklerCount) : null;
                        MideLix.Revit.Extentions.Utilities.Utilities.SetLastKey(ref table, 9999);
                        var pipePoints = GetPipePoints2(item, range.ItemSprinklers, ref r, GlobalConstantsSS.RangePipeLengthen, true, sizes, GlobalConstantsSS.Diameter, table);
                        range.ItemLine = LineUtils.NewLineBound(pipePoints[0].Point1, item.ItemPoint);
                        range.SetSprinklerPointsOnItemLine(GlobalConstantsSS.MinHorizontalAndVerticalOffset, pipePoints);
                        // The last piece ends at the item point, so only the inner diameter-change
                        // points are recorded.
                        pipePoints.Take(pipePoints.Count - 1).ToList().ForEach(p => range.AddItemPointData(p.Point2, InserPipeType.MainPipe));
                        bool tee = MepCurveUtils.GetPreferredJunctionType(GlobalConstantsSS.Range_PipeType) == JunctionType.Tee;
                        // With tee junctions the pipe is also cut at the recorded points so tees
                        // can sit there. Otherwise it is cut only where the diameter changes.
                        foreach (var segment in SplitRangePipe(range, pipePoints, tee ? range.ItemPointData.Select(p => p.Point) : new XYZ[0]))
                        {
                            Pipe pipe = null;
                            range.AddPipe(segment.Point1, segment.Point2, segment.Diameter, GlobalConstantsSS.Range_PipeType, InserPipeType.MainPipe, ref pipe, _pipeLevel, true);
                        }

                        foreach (var s in range.ItemSprinklers)
                        {
                            range.InsertSprinklerPipePlaceholder4MainLine2(s.Sprinkler, GlobalConstantsSS.Sprinkler_PipeType, s.LocationPoint, s.PointProjected, null, _pipeLevel);
                        }

                        range.ConnectSubItems2(null, GlobalConstantsSS.Sprinkler_PipeType);
                        range.CopyMainRangePipes();
                        // Each item point is listed once, within 0.001, so the distribution pipe
                        // is not split or fitted twice at one place.
                        if (!mainPoints.Any(p => p.DistanceTo(item.ItemPoint) < 0.001))
                        {
                            mainPoints.Add(item.ItemPoint);
                        }
                    }

                    Progress.ProgressNext();
                }

                // Fittings need every range pipe in place, the distribution connections need the
                // range fittings, and caps come last.
                CorrectRangePipesByRangeVector();
                SprinklerManager.AddFittings(_docH.Doc, Items, _line);
                ConnectRanges2DistributionPipe(mainPoints);
                CorrectFittings();
                AddCaps2();
                // If the data cannot be stored, the whole insertion is rolled back.
                if (SerializeData())
                {
                    tr.Commit();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            tr.RollBack();
            return false;
        }

        // The range pipe from its far end to the distribution pipe, split at the points and where the diameter changes.
        private List<InsertDataItemPipeData> SplitRangePipe(InsertDataItemRange range, List<InsertDataItemPipeData> pipePoints, IEnumerable<XYZ> points)
        {
            XYZ start = pipePoints[0].Point1;
            // All points lie on one straight pipe, so sorting by distance from the start puts them
            // in pipe order.
            List<XYZ> ends = points.Concat(pipePoints.Select(p => p.Point2)).Concat(new[] { start }).OrderBy(p => p.DistanceTo(start)).ToList();
            var segments = new List<InsertDataItemPipeData>();
            for (int i = 0; i + 1 < ends.Count; i++)
            {
                // Points within 0.001 of each other, such as a cut point on a diameter change,
                // give no zero-length piece.
                if (ends[i].DistanceTo(ends[i + 1]) > 0.001)
                {
                    double along = PointUtils.GetMiddlePoint(ends[i], ends[i + 1]).DistanceTo(start);
                    // A segment takes the diameter of the first piece ending beyond its midpoint,
                    // or of the last piece. Example: pieces ending at 4 and 10 and segment 4–7
                    // (midpoint 5.5) take the second piece's diameter.
                    double diameter = pipePoints.First(p => p.Point2.DistanceTo(start) > along || p == pipePoints.Last()).Diameter;
                    segments.Add(new InsertDataItemPipeData { Index = segments.Count, Point1 = ends[i], Point2 = ends[i + 1], Diameter = diameter });
                }
            }

            return segments;
        }

        // The distribution pipe takes the ranges where they end on it: split there for tees (or crosses), or with taps.
        private void ConnectRanges2DistributionPipe(List<XYZ> points)
        {
            Curve curve = _pipe.GetLocationCurveCurve();
            points = points.Where(p => curve.IsOnCurve(p, 0.001)).OrderBy(p => p.DistanceTo(curve.GetEndPoint(1))).ToList();
            if (MepCurveUtils.GetPreferredJunctionType(_pipe.PipeType) == JunctionType.Tee)
            {
                // Points within 0.001 of an end are not split, since that would leave a
                // zero-length piece; they still get a fitting below.
                points.Where(p => p.DistanceTo(curve.GetEndPoint(0)) > 0.001 && p.DistanceTo(curve.GetEndPoint(1)) > 0.001).ToList()
                    .ForEach(p => MepCurveUtils.SplitPipe(_pipe, p));
            }

            foreach (XYZ point in points)
            {
                FamilyInstance fitting = null;
                SprinklerManager.AddFittings(_pipe, point, ref fitting);
            }
        }

        // The sprinkler goes onto its spud: what lies between them (its drop pipes, fittings across it) is taken away,
        // not the range pipe passing the spud nor the element the sprinkler will join there.
        private void ProceedDirect2RangePipeCollections(List<Element> spuds, List<Element> crossedSpuds, XYZ spudPoint, XYZ currentPoint)
        {
            Line between = LineUtils.NewLineBound(currentPoint, spudPoint);
            foreach (Element element in spuds.Concat(crossedSpuds).ToList())
            {
                List<XYZ> points = element.GetConnectors().Select(c => c.Origin).ToList();
                // An element is removed only if all its connectors lie on the segment. A non-pipe
                // with a connector at the spud point is kept, and an element without connectors is
                // never removed.
                if (points.Count > 0 && points.All(p => between.IsOnCurve(p, 0.001)) && (element is Pipe || points.All(p => p.DistanceTo(spudPoint) > 0.001)))
                {
                    element.DeleteElement();
                }
            }
        }
    }
}
