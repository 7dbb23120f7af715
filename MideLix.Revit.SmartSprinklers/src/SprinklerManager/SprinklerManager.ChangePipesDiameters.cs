/*
 * Reads the sprinkler configuration, lets the user pick a pipe system through a walker and builds
 * a tree of its elements. It checks that tree for range pipes with an unknown connection type,
 * then processes it through ProceedSystemTreeElement inside one transaction. That transaction is
 * committed only when processing succeeds. ChangePipesDiameters fills the shared fields
 * _ruleParameterSetSet, _rangeDM, _distributionDM, _byRootPipeType and _treeElements before
 * processing. _rangeIndex, _allRangeIndex, _commonErrorElements and _commonErrorMessage carry
 * counts and problem elements to the final messages. The remaining methods are helpers over tree
 * points, pipe location lines, end caps and distribution points.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ac.AppApi;
using Ac.Mui;
using MideLix.Licensing;
using Ac.Products;
using Ac.Products.Licence;
using Ac.Revit.Menu;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.GeometryUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.StorageClasses;
using MideLix.Revit.Extentions.MEP;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.DataManagers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

#endregion

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    /// <summary>
    /// Provides methods for managing sprinklers.
    /// </summary>
    public partial class SprinklerManager : IMulticonfigurationController
    {
        #region Public Methods

        /// <summary>
        /// Returns Failed after any configuration, data-manager, dialog or tree error, rolling back
        /// the transaction if one was started. Returns Succeeded only after
        /// ProceedSystemTreeElement reports success and the transaction is committed.
        /// TransactionGroupName serves both as the transaction name and as the name passed to the
        /// walker.
        /// </summary>
        public Result ChangePipesDiameters(string TransactionGroupName)
        {
            // Both sources stay empty until read from the configuration; they are then handed to
            // the range and distribution data manager constructors.
            string distributionDataManagerSource = "";
            string rangeDataManagerSource = "";


            // Load Configuration Data
            try
            {
                // Any exception while reading the set or its two rule parameters falls into the
                // catch below and is reported as a configuration error; no transaction exists yet
                // at that point, so nothing needs rolling back.
                _ruleParameterSetSet = DeserializeRuleParameterSetSet(null, false);

                if (_ruleParameterSetSet == null)
                {
                    MessageBoxUtilities.ShowMessage1("No configuration data.", MessageBoxIcon.Error, true, false);
                    return Result.Failed;
                }

                var ruleParameterSet = _ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);


                rangeDataManagerSource = ruleParameterSet.GetRuleParameter(GlobalConstantsSS.Standard_Name).ValueString;
                distributionDataManagerSource = ruleParameterSet.GetRuleParameter(GlobalConstantsSS.StandardDPD_Name).ValueString;



            }
            catch
            {
                MessageBoxUtilities.ShowMessage1("Error in configuration data.", MessageBoxIcon.Error, true, false);
                return Result.Failed;
            }


            Transaction transaction = null;


            try
            {
                // A single transaction spans data-manager initialisation and the whole tree
                // processing, and every early exit below rolls it back before returning.
                transaction = new Transaction(_docH.Doc);
                transaction.Start(TransactionGroupName);



                _rangeDM = new RangeDataManager(_docH.UiApp, rangeDataManagerSource);

                if(!_rangeDM.Init())
                {
                    TransactionUtilities.RollBack(transaction);
                    MessageBoxUtilities.ShowMessage1("No configuration data for range pipes.", MessageBoxIcon.Error, true, false);
                    return Result.Failed;
                }

                _distributionDM = new DistributionDataManager(_docH.UiApp, distributionDataManagerSource);

                if (!_distributionDM.Init())
                {
                    TransactionUtilities.RollBack(transaction);
                    MessageBoxUtilities.ShowMessage1("No configuration data for distribution pipes.", MessageBoxIcon.Error, true, false);
                    return Result.Failed;
                }




                // Init receives the current value and this manager; a null result ends the command
                // without a message of its own.
                _updateRangeData = UpdateRangeData.Init(_updateRangeData, this);
                if (_updateRangeData == null)
                {
                    TransactionUtilities.RollBack(transaction);
                    return Result.Failed;
                }

                // Yes keeps _byRootPipeType true, No clears it, and Cancel rolls back and aborts
                // before any selection is made.
                _byRootPipeType = true;

                DialogResult rbRules = MessageBoxUtilities.ShowTextYesNoCancel(Localization.GetString("message028"));
                if (rbRules == DialogResult.Cancel)
                {
                    TransactionUtilities.RollBack(transaction);
                    return Result.Failed;
                }

                if (rbRules == DialogResult.No)
                {
                    _byRootPipeType = false;
                }


                // The walker's selection is restricted to pipe curves through
                // DistributionPipeFilter.
                SprinklerWalker sw = new SprinklerWalker(null, false);
                sw.selectionFilter = new DistributionPipeFilter(new[] {
                        BuiltInCategory.OST_PipeCurves,
                }, false);
                // The walker fills errorPoint by ref, so when building the tree throws, the view
                // can be taken to the problem location.
                XYZ errorPoint = null;

                DialogResult drSuccess = DialogResult.Cancel;
                try
                {
                    drSuccess = sw.ShowSelectedElementsSystem(_docH.UiApp, ref errorPoint, TransactionGroupName, true);
                }
                catch
                {
                    MessageBoxUtilities.ShowMessage1("Cannot get tree.", MessageBoxIcon.Error, true, false);
                    TransactionUtilities.RollBack(transaction);
                    ViewUtils.ShowAndSelectElements(_docH.Doc, errorPoint);
                    // Jumps to closeTransaction, which hides the progress display and rolls back
                    // again before returning Failed.
                    goto closeTransaction;
                }
                if (drSuccess == DialogResult.OK)
                {
                    SystemTreeElement root = sw.GetRoot();

                    _treeElements = new List<SystemTreeElement>();
                    // CollectElements fills the list by ref with every element of the tree under
                    // root.
                    root.CollectElements(ref _treeElements);


                    // Invisible points that have no recorded points take their origin from their
                    // first child, so this needs at least one child per such element.
                    foreach (SystemTreeElement ste in _treeElements.Where(item => item.InvisiblePoint && (item.InvisiblePointPoints == null || item.InvisiblePointPoints.Count == 0)))
                    {
                        ste.SetInvisiblePointOrigin(ste.Childs[0]);
                    }


                    // Keeps only elements with additional info whose FittingType is PipeMiddle and
                    // whose RangeConnectionType is Unknown; an element with null info is dropped
                    // because idf is false. For example, a PipeMiddle element with Unknown is
                    // kept, while a PipeMiddle element with a known type is not.
                    var markedRangePipes = _treeElements.Select(item => new { item, ai = item.SystemTreeElementAdditionalInfo }).Select(a => new { a, idf = a.ai != null && a.ai.FittingType == FittingType.PipeMiddle }).Select(b => new { b, rct = b.a.ai == null ? RangeConnectionType.Unknown : b.a.ai.RangeConnectionType }).Where(c => c.b.idf && (c.rct == RangeConnectionType.Unknown)).Select(c => new { c.rct, c.b.a.ai, c.b.idf, c.b.a.item });

                    // Any such element stops the whole command before processing. The non-range
                    // pipes around each one are gathered for display, and _commonErrorElements is
                    // created first because the collector adds to it.
                    if (markedRangePipes.Count() > 0)
                    {
                        _commonErrorElements = new List<Autodesk.Revit.DB.Element>();
                        foreach (var b in markedRangePipes)
                        {
                            CollectUnknownRangeConnectionTypeElements(b.item);
                        }

                        TransactionUtilities.RollBack(transaction);
                        _commonErrorMessage = $"Unknown range connection type found.\nPlease check Range Pipe parameter for selected pipes";
                        ShowCommonErrorMessage(false, MessageBoxIcon.Error);
                        return Result.Failed;
                    }



                    ProgressUtilities.Show(Localization.GetString("messgeUpdatingProject"));
                    Progress.ShowCancelButton();
                    // The localized prefix, with a trailing space, is stored in a static field the
                    // first time and reused on later runs.
                    if (String.IsNullOrEmpty(GlobalConstantsSS.ProceedingRange_Message))
                    {
                        GlobalConstantsSS.ProceedingRange_Message = Localization.GetString("messgeProceedingRange") + " ";
                    }

                    var distributionPointsDataBase = new DistributionPointsData();
                    // Both counters restart at zero. After processing, they report ranges handled
                    // against ranges found; for example, 7 of 9 also triggers the error list
                    // below.
                    _rangeIndex = 0;
                    _allRangeIndex = 0;
                    // root is passed by ref, and distributionPointsDataBase accumulates
                    // distribution point data across the whole walk.
                    var success = ProceedSystemTreeElement(ref root, null, ref distributionPointsDataBase);

                    Progress.SetComment("");
                    Progress.HideCancelButton();
                    ProgressUtilities.SetProgressMargue(true, true);


                    Progress.SetComment("");
                    Progress.HideCancelButton();
                    ProgressUtilities.SetProgressMargue(true, true);
                    // Commit happens only on success; otherwise every change made during
                    // processing is rolled back.
                    if (success)
                    {
                        TransactionUtilities.Commit(transaction);
                    }
                    else
                    {
                        TransactionUtilities.RollBack(transaction);
                    }
                    Progress.HideCancelButton();
                    Progress.Hide();
                    if (success)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageRangesHaveBeenProceeded", _rangeIndex.ToString(), _allRangeIndex.ToString()), MessageBoxIcon.Information);
                        // When some ranges were not handled, the collected errors are shown even
                        // though the command still returns Succeeded.
                        if (_rangeIndex != _allRangeIndex)
                        {
                            ShowCommonErrorMessage(true, MessageBoxIcon.Error);
                        }
                        return Result.Succeeded;
                    }
                    else
                    {
                        ShowCommonErrorMessage(false, MessageBoxIcon.Error);
                        return Result.Failed;
                    }
                }
                else
                {
                    TransactionUtilities.RollBack(transaction);
                    Progress.Hide();
                    return Result.Failed;
                }
            }
            catch (Exception)
            {
            }

        // Reached after a tree-building failure or after any exception swallowed by the empty
        // catch above; the rollback here covers both paths.
        closeTransaction:
            Progress.Hide();
            TransactionUtilities.RollBack(transaction);
            return Result.Failed;
        }




        /// <summary>
        /// Collects unknown range connection type elements recursively.
        /// </summary>
        /// <param name="systemTreeElement">The system tree element.</param>
        private void CollectUnknownRangeConnectionTypeElements(SystemTreeElement systemTreeElement)
        {
            // Looks only at the direct children of the given element, skipping its parent, and
            // sorts pipes into range and non-range. A fitting child is judged by its first child
            // pipe. Non-range pipes are added to _commonErrorElements only when both kinds occur.
            // For example, range pipe A, plain pipe B and a tee whose first child is plain pipe C
            // yield B and C.
            try
            {
                string parentElementId = "";
                try
                {
                    // An element without a parent throws here; parentElementId then stays empty
                    // and no child is skipped as the parent.
                    parentElementId = systemTreeElement.Parent.Element.UniqueId;
                }
                catch
                {

                }


                var markedRangePipes = new List<Pipe>();
                var notRangePipes = new List<Pipe>();

                foreach (var element in systemTreeElement.Childs)
                {
                    try
                    {
                        if (element.Element == null)
                        {
                            continue;
                        }
                        // The parent can be listed among the children, so it is skipped to avoid
                        // judging the upstream element.
                        if (element.Element.UniqueId == parentElementId)
                        {
                            continue;
                        }
                        if (element.Element is Pipe pipe)
                        {
                            if (IsRangePipe(pipe))
                            {
                                markedRangePipes.Add(pipe);
                                continue;
                            }
                            notRangePipes.Add(pipe);
                        }
                        else if (element.Element is FamilyInstance)
                        {
                            // A family instance with no children throws here, and the inner catch
                            // skips that child.
                            var childPipe = element.Childs[0].Element as Pipe;
                            if (childPipe != null)
                            {
                                if (IsRangePipe(childPipe))
                                {
                                    markedRangePipes.Add(childPipe);
                                    continue;
                                }
                                notRangePipes.Add(childPipe);
                            }

                        }

                    }
                    catch
                    {

                    }

                }
                // A group that is entirely range pipes or entirely non-range pipes adds nothing.
                if (markedRangePipes.Count > 0 && notRangePipes.Count > 0)
                {
                    foreach (var element in notRangePipes)
                    {
                        _commonErrorElements.Add(element);
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        #endregion
        /// <summary>
        /// Returns a representative point for a tree element. For an invisible point this is its
        /// stored location, else its first recorded point projected onto a nearby curve. For other
        /// elements it is the location point, then the midpoint of the location curve. Returns null
        /// when none applies or when an exception occurs.
        /// </summary>
        public static XYZ GetPoint(SystemTreeElement ste)
        {
            try
            {
                if (ste.InvisiblePoint)
                {
                    if (ste.InvisiblePointLocation != null)
                    {
                        return ste.InvisiblePointLocation;
                    }
                    else
                    {
                        var point = ste.InvisiblePointPoints[0];

                        try
                        {
                            // The parent's curve is tried first, then the first child with a
                            // location curve; if projection fails, the unprojected first point is
                            // returned.
                            var curve = ste.Parent.Element.GetLocationCurveCurve();

                            if (curve == null)
                            {
                                foreach (var child in ste.Childs)
                                {
                                    curve = child.Element.GetLocationCurveCurve();
                                    if (curve != null)
                                    {
                                        break;
                                    }
                                }
                            }
                            point = curve.GetPointProjected(point);
                        }
                        catch
                        {

                        }

                        return point;
                    }
                }
                {
                    // Point-based elements return their location point; curve-based elements fall
                    // through to the curve midpoint below.
                    var point = ste.Element.GetLocationPointPoint();
                    if (point != null)
                    {
                        return point;
                    }
                }
                {
                    var curve = ste.Element.GetLocationCurveCurve();

                    if (curve != null)
                    {
                        var pt = curve.GetMiddlePointOfCurve();
                        if (pt != null)
                        {
                            return pt;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// True as soon as a direct child has FittingType PipeMiddle; children whose additional
        /// info throws are skipped, and a null or empty child list gives false.
        /// </summary>
        private bool HaveChildsDf(SystemTreeElement item)
        {
            if (item.Childs == null || item.Childs.Count == 0)
            {
                return false;
            }

            foreach (var item1 in item.Childs)
            {
                try
                {
                    if (item1.SystemTreeElementAdditionalInfo.FittingType == FittingType.PipeMiddle)
                    {
                        return true;
                    }
                }
                catch
                {

                }
            }
            return false;
        }

        /// <summary>
        /// Moves a pipe to new end points: caps at its current ends facing away from the new
        /// direction are detached, the pipe is moved, and those caps are reconnected. Regenerating
        /// between steps keeps connector positions current for the next step.
        /// </summary>
        private void ChangeLocationLine(Pipe pipe, XYZ startPoint, XYZ endPoint)
        {
            var vector = VectorUtils.GetVector(startPoint, endPoint);

            var pipeLocationCurve = pipe.GetLocationCurveCurve();


            // Connectors are looked up at the current curve ends, before the pipe moves.
            var cons0 = ConnectorUtils.GetConnectorsAtPoint(_docH.Doc, CurveUtils.GetEndPoint(pipeLocationCurve, 0));
            var cons1 = ConnectorUtils.GetConnectorsAtPoint(_docH.Doc, CurveUtils.GetEndPoint(pipeLocationCurve, 1));

            var disconectedCaps = new List<ConnectorsPair>();
            DisconnectCaps(vector, cons0, ref disconectedCaps);
            DisconnectCaps(vector, cons1, ref disconectedCaps);


            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

            pipe.ChangeLocationLine(startPoint, endPoint);


            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);


            if (disconectedCaps != null && disconectedCaps.Count > 0)
            {
                // Only caps detached above are reconnected, using the pairs recorded in
                // disconectedCaps.
                ConnectorsPair.ConnectTo(disconectedCaps);
                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
            }
        }

        private static void DisconnectCaps(XYZ vector, System.Collections.Generic.List<Autodesk.Revit.DB.Connector> cons0, ref List<ConnectorsPair> disconectedCaps)
        {
            foreach (var con0 in cons0)
            {
                // A cap is detached when its connector's BasisZ differs from the new direction by
                // more than 0.01 radians (about 0.57 degrees); its connection is recorded in
                // disconectedCaps.
                if (con0.Owner.IsCap() && con0.CoordinateSystem.BasisZ.AngleTo(vector) > 0.01)
                {
                    var conHostsConnectPoint = new List<XYZ>() { con0.Origin };

                    ConnectorUtils.DisconnectElement(con0.Owner, ref conHostsConnectPoint, ref disconectedCaps);
                }

            }
        }

        /// <summary>
        /// Adds the tessellated points of a distribution pipe to distributionPoints. When pipe is
        /// given, the first point of pipe matching exactly one distribution point within 0.001 is
        /// first recorded with both pipes. Then each distribution point with no existing entry
        /// within 0.001 gets a new entry holding the distribution pipe.
        /// </summary>
        private void AddDistributionPointData(ref List<PointAndElements> distributionPoints, Pipe distributionPipe, Pipe pipe = null)
        {
            var pointsDistribution = distributionPipe.GetPointsTessellatedOfLocationLine();
            if (pipe != null)
            {
                foreach (var pointDistr in pipe.GetPointsTessellatedOfLocationLine())
                {
                    // 0.001 is in Revit internal length units (feet); points closer than that
                    // count as the same location.
                    var joinedDistr = pointsDistribution.Select(item => new { item, dist = pointDistr.DistanceTo(item) }).Where(b => b.dist < 0.001).Select(b => new { b.dist, b.item }).ToList();

                    // Only a single unambiguous match counts as the joint, and the loop stops
                    // after recording the first one.
                    if (joinedDistr.Count == 1)
                    {
                        var ptp = new PointAndElements(joinedDistr[0].item, pipe);
                        ptp.Elements.Add(distributionPipe);
                        distributionPoints.Add(ptp);
                        break;
                    }
                }
            }

            foreach (var pointDistr in pointsDistribution)
            {

                var joinedDistr = distributionPoints.Select(item => new { item, dist = pointDistr.DistanceTo(item.Point) }).Where(b => b.dist < 0.001).Select(b => new { b.item });

                if (!joinedDistr.Any())
                {
                    var ptp = new PointAndElements(pointDistr, distributionPipe);
                    distributionPoints.Add(ptp);
                }
                else if (pipe == null)
                {
                    // With pipe given, existing matches are left alone, so the joint entry
                    // recorded above does not receive the distribution pipe a second time.
                    joinedDistr.FirstOrDefault().item.Elements.Add(distributionPipe);
                }
            }
        }
    }
}
