using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        public bool InsertPipes1()
        {
            throw new NotImplementedException("InsertData.InsertPipes1");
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
                foreach (var item in Items)
                {
                    foreach (var range in item.ItemsRanges.Where(r => r.SuperItem == null))
                    {
                        var r = range;
                        var pipePoints = GetPipePoints(item, range.ItemSprinklers, ref r, GlobalConstantsSS.RangePipeLengthen);
                        range.ItemLine = LineUtils.NewLineBound(pipePoints[0].Point1, item.ItemPoint);
                        range.SetSprinklerPointsOnItemLine(GlobalConstantsSS.MinHorizontalAndVerticalOffset, pipePoints);
                        InsertRangePipes(range, pipePoints);
                        foreach (var s in range.ItemSprinklers)
                        {
                            range.InsertSprinklerPipePlaceholder4MainLine2(s.Sprinkler, GlobalConstantsSS.Sprinkler_PipeType, s.LocationPoint, s.PointProjected, null, _pipeLevel);
                        }

                        range.ConnectSubItems2(null, GlobalConstantsSS.Sprinkler_PipeType);
                        range.CopyMainRangePipes();
                        if (!mainPoints.Any(p => p.DistanceTo(item.ItemPoint) < 0.001))
                        {
                            mainPoints.Add(item.ItemPoint);
                        }
                    }

                    Progress.ProgressNext();
                }

                CorrectRangePipesByRangeVector();
                SprinklerManager.AddFittings(_docH.Doc, Items, _line);
                ConnectRanges2DistributionPipe(mainPoints);
                CorrectFittings();
                AddCaps2();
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

        // The range pipe between its far end and the distribution pipe, split where the diameter changes and, for a pipe type that
        // joins with tees, at each point of the range where a branch will join.
        private void InsertRangePipes(InsertDataItemRange range, List<InsertDataItemPipeData> pipePoints)
        {
            XYZ start = pipePoints[0].Point1;
            pipePoints.Take(pipePoints.Count - 1).ToList().ForEach(p => range.AddItemPointData(p.Point2, InserPipeType.MainPipe));
            bool tee = MepCurveUtils.GetPreferredJunctionType(GlobalConstantsSS.Range_PipeType) == JunctionType.Tee;
            List<XYZ> points = range.ItemPointData.Where(p => tee || pipePoints.Any(pp => pp.Point2.DistanceTo(p.Point) < 0.001)).Select(p => p.Point)
                .Concat(new[] { start, range.ItemParent.ItemPoint }).OrderBy(p => p.DistanceTo(start)).ToList();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                if (points[i].DistanceTo(points[i + 1]) < 0.001)
                {
                    continue;
                }

                double along = PointUtils.GetMiddlePoint(points[i], points[i + 1]).DistanceTo(start);
                double diameter = pipePoints.First(p => p.Point2.DistanceTo(start) > along - 0.001 || p == pipePoints.Last()).Diameter;
                Pipe pipe = null;
                range.AddPipe(points[i], points[i + 1], diameter, GlobalConstantsSS.Range_PipeType, InserPipeType.MainPipe, ref pipe, _pipeLevel, true);
            }
        }

        // The distribution pipe takes the ranges where they end on it: split there for tees (or crosses), or with taps.
        private void ConnectRanges2DistributionPipe(List<XYZ> points)
        {
            Curve curve = _pipe.GetLocationCurveCurve();
            points = points.Where(p => curve.IsOnCurve(p, 0.001)).OrderBy(p => p.DistanceTo(curve.GetEndPoint(1))).ToList();
            if (MepCurveUtils.GetPreferredJunctionType(_pipe.PipeType) == JunctionType.Tee)
            {
                points.Where(p => p.DistanceTo(curve.GetEndPoint(0)) > 0.001 && p.DistanceTo(curve.GetEndPoint(1)) > 0.001).ToList()
                    .ForEach(p => MepCurveUtils.SplitPipe(_pipe, p));
            }

            foreach (XYZ point in points)
            {
                FamilyInstance fitting = null;
                SprinklerManager.AddFittings(_pipe, point, ref fitting);
            }
        }

        private void ProceedDirect2RangePipeCollections(List<Element> spuds, List<Element> crossedSpuds, XYZ spudPoint, XYZ currentPoint)
        {
            throw new NotImplementedException("InsertData.ProceedDirect2RangePipeCollections");
        }
    }
}
