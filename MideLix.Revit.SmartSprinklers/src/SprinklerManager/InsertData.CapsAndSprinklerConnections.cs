/*
 * Places pipe cap fittings at open pipe ends along each item line and connects sprinklers to the
 * pipes of their ranges. The cap routines pick candidate points in different ways. The first
 * places its own cap at a projected pipe endpoint. The others hand a point, and sometimes a range,
 * to a shared helper. That helper finds a pipe with a single free connector there, places and
 * orients a cap, connects it, and records it on the range. All routines read Items, _docH and
 * GlobalConstantsSS.Cap_FamilySymbol. Most swallow exceptions, so a failure silently skips the
 * remaining work.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

using Ac.Gui.Forms;
using Ac.Mui;

using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions;
using MideLix.Revit.UnitUtilities;
using MideLix.Survey;

using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        /// <summary>
        /// For each range without a SuperItem, ranks the range's pipes by the endpoint farther from
        /// itemLine.ItemPoint, with the farthest first. It places a cap on the first of those
        /// endpoints that lies on the range's line. Example: endpoint distances 3 and 5 give dist
        /// 5, and the second endpoint is chosen. Non-pipe items get zero distances and are dropped
        /// after sorting.
        /// </summary>
        private void AddCaps()
        {
            var ss = GlobalConstantsSS.Cap_FamilySymbol;
            if (ss == null)
                return;

            var bb = HostUtils.GetFamilyHostingBehavior(ss);

            foreach (var itemLine in Items)
                foreach (var range in itemLine.ItemsRanges)
                {
                    if (range.SuperItem != null)
                        continue;

                    foreach (var qq in range.ItemsConverted
                                 .Select(item => new
                                     {
                                         item, pipe = item as Pipe
                                     })
                                 .Select(b => new
                                     {
                                         b, curve = b.pipe == null ? null : b.pipe.GetLocationCurveCurve()
                                     })
                                 .Select(b => new
                                     {
                                         b, point = b.curve == null ? null : CurveUtils.GetEndPoint(b.curve, 0)
                                     })
                                 .Select(b => new
                                     {
                                         b, point1 = b.b.curve == null ? null : CurveUtils.GetEndPoint(b.b.curve, 1)
                                     })
                                 .Select(b => new
                                     {
                                         b, dist0 = b.b.point == null ? 0 : itemLine.ItemPoint.DistanceTo(b.b.point)
                                     })
                                 .Select(b => new
                                     {
                                         b, dist1 = b.b.point1 == null ? 0 : itemLine.ItemPoint.DistanceTo(b.b.point1)
                                     })
                                 .Select(b => new
                                     {
                                         b, dist = (b.b.dist0 > b.dist1) ? b.b.dist0 : b.dist1
                                     })
                                 .Select(b => new
                                     {
                                         b,
                                         point = (b.b.b.dist0 > b.b.dist1) ? b.b.b.b.b.point : b.b.b.b.point1
                                     })
                                 .OrderByDescending(b => b.b.dist)
                                 .Where(b => b.b.b.b.b.b.b.b.pipe != null)
                                 .Select(b => new
                                 {
                                     dist = b.b.dist, p = b.point, curve = b.b.b.b.b.b.b.curve, pipe = b.b.b.b.b.b.b.b.pipe
                                 }))
                    {
                        // The endpoint counts only if projecting it onto the range line moves it
                        // by less than 0.001. Otherwise the next, nearer candidate is tried.
                        var newPoint = range.ItemLine.GetPointProjected(qq.p);
                        if (!(newPoint.DistanceTo(qq.p) < 0.001))
                            continue;

                        var ss1 = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(_docH.Doc, newPoint,
                            ss, StructuralType.NonStructural);
                        // Regeneration after each step keeps the new instance's placement and
                        // connectors current before it is rotated and connected.
                        _docH.Doc.RegenerateDocument();

                        TransformationUtils.RotateFamilyInstanceAlongLocationLineAndHandOrientation(_docH.UiApp,
                            range.ItemLine, ss1, 0);
                        _docH.Doc.RegenerateDocument();

                        qq.pipe.ConnectPipe(ss1);
                        _docH.Doc.RegenerateDocument();

                        // At most one cap is placed per range.
                        break;
                    }
                }
        }

        /// <summary>
        /// For each item line without a super item, caps the start of its contour line, and also
        /// the end when the line has exactly two ranges. It also caps the start of a sole
        /// sub-contour. Any exception abandons the remaining item lines.
        /// </summary>
        private void AddCaps1()
        {
            try
            {
                var ss = GlobalConstantsSS.Cap_FamilySymbol;

                if (ss == null)
                    return;

                // The view is regenerated first so that connector positions are current when pipes
                // are searched.
                _docH.UiApp.RegenerateWithRefreshActiveView();

                foreach (var itemLine in Items)
                {
                    if (itemLine.HaveSuperItem())
                        continue;

                    var line = itemLine.GetContouresLine(_docH.Doc);
                    AddCaps1(ss, itemLine, CurveUtils.GetEndPoint(line, 0));

                    if (itemLine.ItemsRanges.Count == 2)
                        AddCaps1(ss, itemLine, CurveUtils.GetEndPoint(line, 1));

                    // Sub-contours are capped only when there is exactly one of them.
                    if (itemLine.SubContoures4Pipes == null || itemLine.SubContoures4Pipes.Count != 1)
                        continue;

                    {
                        var range = itemLine.SubContoures4Pipes[0];
                        AddCaps1(ss, itemLine, CurveUtils.GetEndPoint(range.ItemLine, 0), range);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }


        /// <summary>
        /// Caps the start point of every range's line that has no SuperItem. The per-range try lets
        /// one failure skip only that range. Progress advances once per item line.
        /// </summary>
        private void AddCaps2()
        {
            try
            {
                var ss = GlobalConstantsSS.Cap_FamilySymbol;

                if (ss == null)
                    return;

                _docH.UiApp.RegenerateWithRefreshActiveView();

                Progress.ProgressInit(Items.Count);
                Progress.SetStatus(Localization.GetString("messageInsertingCaps"));

                foreach (var itemLine in Items)
                {
                    foreach (var range in itemLine.ItemsRanges)
                        try
                        {
                            if (range.SuperItem != null)
                                continue;

                            AddCaps1(ss, itemLine, CurveUtils.GetEndPoint(range.ItemLine, 0), range);
                        }
                        catch
                        {
                            // ignored
                        }

                    Progress.ProgressNext();
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Runs after the loop, even when an exception cut the loop short.
            Progress.ProgressMargue();
        }

        /// <summary>
        /// When no range is passed, it is looked up from the point. With no range, nothing is
        /// placed. The cap is recorded on the range only when AddCap1 reports success and returned
        /// an instance.
        /// </summary>
        private void AddCaps1(FamilySymbol fs, InsertDataItemLine itemLine, XYZ p, InsertDataItemRange cont = null)
        {
            FamilyInstance fi = null;

            if (cont == null)
                cont = itemLine.GetContoureOnPoint(p);

            if (cont == null)
                return;

            if (!AddCap1(fs, cont.ItemLine, p, ref fi) || fi == null)
                return;

            cont.AddCap(fi);
        }

        /// <summary>
        /// Searches pipes in a small cube around the point and uses the first pipe that has exactly
        /// one unconnected connector there. It places the cap at that connector's origin, hosted on
        /// the pipe and oriented away from the line, then connects it. Returns true after the first
        /// cap, and false when no pipe qualifies or an exception occurs. An exception after
        /// placement can leave fi set while false is returned.
        /// </summary>
        private bool AddCap1(FamilySymbol fs, Line l, XYZ itempoint, ref FamilyInstance fi)
        {
            try
            {
                var fc = _docH.Doc.GetFilteredElementCollectorByPointCubic(itempoint, 0.01);
                fc.OfClass(typeof(Pipe)).WhereElementIsNotElementType();
                foreach (var e in fc)
                {
                    if (e is not Pipe pipe)
                        continue;

                    var cons = ConnectorUtils.GetConnectorsAtPoint(pipe, itempoint).Where(c => !c.IsConnected).ToList();
                    // No free connector means the end is already closed. More than one makes the
                    // end ambiguous, so such pipes are skipped.
                    if (cons == null || cons.Count != 1)
                        continue;

                    var point = cons[0].Origin;
                    var vector = GetVectorToCapFromPipeLine(l, point);
                    fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(_docH.Doc, point, fs, vector,
                        pipe, StructuralType.NonStructural);
                    _docH.Doc.RegenerateDocument();

                    pipe.ConnectPipe(fi);
                    _docH.Doc.RegenerateDocument();

                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// The direction starts as the horizontal direction of the line. If p is more than 0.001
        /// from the start, it is built from the start toward p; otherwise from the end toward p.
        /// Example: for a line from (0,0,0) to (10,0,0), p=(10,0,0) gives +X and p=(0,0,0) gives
        /// -X. The default remains only when p is within 0.001 of both ends.
        /// </summary>
        private XYZ GetVectorToCapFromPipeLine(Line l, XYZ p)
        {
            var vector = l.GetHorizontalLineFromStartPoint().GetVectorOfCurve();
            var p0 = CurveUtils.GetEndPoint(l, 0);
            var p1 = CurveUtils.GetEndPoint(l, 1);

            if (p.DistanceTo(p0) > 0.001)
                vector = VectorUtils.GetVector(p0, p);
            else if (p.DistanceTo(p1) > 0.001)
                vector = VectorUtils.GetVector(p1, p);

            return vector;
        }

        /// <summary>
        /// Returns the first pipe fitting type whose family part type equals Cap. A missing
        /// parameter reads as -1 and never matches. Returns null when none is found or an exception
        /// occurs.
        /// </summary>
        private FamilySymbol GetCap()
        {
            try
            {
                var fc = new FilteredElementCollector(_docH.Doc);
                fc.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsElementType();

                foreach (var elem in fc)
                {
                    if (elem is not FamilySymbol fs || fs.Family is not { } family)
                        continue;

                    var ivalue = family.GetParameterValueAsInteger(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, -1);
                    if (ivalue != (int)PartType.Cap)
                        continue;

                    return fs;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// For each range without a SuperItem, connects every sprinkler of the range, and of its
        /// SubItems, to every pipe of the range using ConnectPipeWithTransition with true. One
        /// exception stops all remaining connections.
        /// </summary>
        private void ConnectSprinklers()
        {
            try
            {
                foreach (var itemLine in Items)
                foreach (var range in itemLine.ItemsRanges)
                {
                    if (range.SuperItem != null)
                        continue;
                    // The pipe list is built once and reused for the sub-item sprinklers below.
                    var pipes = range.GetItemsConverted4Linq()
                        .Select(itm => new { itm, pipe = itm as Pipe })
                        .Where(b => b.pipe != null)
                        .Select(b => b.pipe).ToList();

                    foreach (var itemSprinkler in range.ItemSprinklers)
                    foreach (var pipe in pipes)
                        pipe.ConnectPipeWithTransition(itemSprinkler.Sprinkler, true);

                    // With no SubItems, only the range's own sprinklers are connected.
                    if (range.SubItems == null)
                        continue;

                    foreach (var range1 in range.SubItems)
                    foreach (var itemSprinkler in range1.ItemSprinklers)
                    foreach (var pipe in pipes)
                        pipe.ConnectPipeWithTransition(itemSprinkler.Sprinkler, true);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
