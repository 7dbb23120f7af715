/*
 * Walks a piping system tree depth-first, resizing and reconnecting range pipes and recording
 * diameters for distribution fittings. ProceedSystemTreeElement carries the nearest fitting found
 * above each node down into that node's subtree. At a range pipe it looks up diameters from
 * _rangeDM, calls UpdateRange2, then reconnects the pipe at its saved connector point. At a
 * distribution pipe in a mixed connection it searches down for the next fitting and adds its
 * diameter, looked up in _distributionDM, to distributionPointsData. InitFirstDistributionFitting
 * builds the starting entry from a picked point. Each method catches its own exceptions and
 * returns a fallback value (null, false, -100, "Undefined").
 */
using Ac;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.SmartSprinklers.DataManagers;
using MideLix.Revit.Extentions.MEP;
using MideLix.Revit.Extentions.UI;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB.Mechanical;
using MideLix.Licensing;
using MideLix.Revit.Extentions.Common.Interfaces;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Gives the point a distribution item resolves to: either the item's own point, or a point
        /// along the segment from point to dpdData.Point. Returns null if anything throws.
        /// </summary>
        private XYZ GetPoint(XYZ point, DistributionPointsDataItem dpdData, double sc)
        {
            try
            {
                // An End item whose fitting's invisiblePointId equals a default-constructed Guid
                // returns its stored point unchanged.
                if (dpdData.DistributionPointType == DistributionPointType.End)
                {
                    if (dpdData.DistributionFitting.invisiblePointId == new Guid())
                    {
                        return dpdData.Point;
                    }
                }
                // Evaluate with normalized true treats sc as a fraction of the segment. For
                // example, point (0,0,0), dpdData.Point (10,0,0) and sc 0.25 give (2.5,0,0).
                return LineUtils.NewLineBound(point, dpdData.Point).Evaluate(sc, true);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Chooses the connector of the tree element's pipe that lies from the first fitting
        /// child's invisible point in the picked direction. It then replaces distributionFittings
        /// with one pair holding a synthetic Start point there. Returns false if no such connector
        /// exists or anything throws.
        /// </summary>
        private bool InitFirstDistributionFitting(ref CompleteSystemElementsWalker.SystemTreeElement systemTreeElement,
            ref List<DistributionPair> distributionFittings, XYZ pickedPoint)
        {
            try
            {
                // Regenerates first so the location curve and connectors read below reflect
                // earlier model changes.
                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                var lineCurve = systemTreeElement.Element.GetLocationCurveCurve();


                // Only children classified as fittings are used. The first one's first invisible
                // point is the reference on the pipe.
                var skTreeElements = systemTreeElement.Childs.Where(item =>
                    item.SystemTreeElementAdditionalInfo.FittingType == CompleteSystemElementsWalker.FittingType.Fitting)
                    .Select(item => new { item.InvisiblePoint, item })
                    .ToList();

                var skTreeElement = skTreeElements.FirstOrDefault();

                // With no fitting child there is no reference point, so no start can be chosen.
                if (skTreeElement == null | skTreeElements.Count == 0)
                {
                    return false;
                }

                // An empty InvisiblePointPoints list throws here and lands in the catch, so the
                // method returns false.
                var startPoint = lineCurve.GetPointProjected(skTreeElement.item.InvisiblePointPoints[0]);

                var connectors = systemTreeElement.Element.GetConnectors();
                if (connectors == null | connectors.Count == 0)
                {
                    return false;
                }

                // Both the picked point and the connector origins are projected onto the pipe
                // curve, so they are compared only by position along it.
                var pickedPointProjected = lineCurve.GetPointProjected(pickedPoint);

                // This vector from the reference point toward the picked point sets the direction
                // a connector must lie in.
                var vector2 = startPoint.GetVector(pickedPointProjected);

                // Keeps connectors whose projected origin is more than 0.001 from startPoint and
                // whose angle to vector2 is under 0.001, then takes the nearest. Example: pipe
                // along X from 0 to 10, start at x=5, pick at x=8. The connector at x=10 projects
                // to x=10, points the same way as vector2 and is 5 away, so it is kept.
                var bestSelection = (from con in connectors
                                     let origin = con.GetConnectorOrigin()
                                     let owner = con.Owner
                                     let originP = origin == null ? null : lineCurve.GetPointProjected(origin)
                                     let vector2Conn = originP == null ? null : startPoint.GetVector(originP)
                                     let angle = vector2Conn.GetAngle(vector2, -1)
                                     let dist = originP == null ? -1 : startPoint.DistanceTo(originP)
                                     orderby dist
                                     where dist > 0.001 && Math.Abs(angle) < 0.001
                                     select new
                                     {
                                         originP,
                                         con,
                                         angle,
                                         dist,
                                         vector2Conn,
                                         owner
                                     })
                    .FirstOrDefault();
                if (bestSelection == null)
                {
                    return false;
                }

                // Builds a synthetic invisible-point element at the chosen origin, with no Revit
                // element of its own.
                var systemTree = new CompleteSystemElementsWalker.SystemTreeElement();
                systemTree.InvisiblePoint = true;
                systemTree.InvisiblePointPoints = new List<XYZ>();
                systemTree.InvisiblePointPoints.Add(bestSelection.originP);

                systemTree.SystemTreeElementAdditionalInfo = new CompleteSystemElementsWalker.SystemTreeElementAdditionalInfo();

                var distributionPointsData = new DistributionPointsData();
                distributionPointsData.AddItem(systemTree, null, 0);

                var additionalObject = systemTree.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem;

                additionalObject.Point = bestSelection.originP;
                additionalObject.DistributionPointType = DistributionPointType.Start;

                // The pipe that owns the chosen connector becomes the distribution pipe of this
                // start point.
                additionalObject.DistributionPipe = new CompleteSystemElementsWalker.SystemTreeElement();
                additionalObject.DistributionPipe.SetElement(bestSelection.owner);


                // Replaces the caller's list through ref, so it always ends up with exactly one
                // pair that holds only Fitting1.
                distributionFittings = new List<DistributionPair>();

                DistributionPair distributionPair = new DistributionPair();
                distributionPair.Fitting1 = systemTree;
                distributionFittings.Add(distributionPair);

                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns Succeeded if any connected element passes IsRangePipe, Cancelled if none does,
        /// and Failed if anything throws. Elements that are not pipes reach IsRangePipe as null.
        /// </summary>
        public static Result HaveRangeConnected(CompleteSystemElementsWalker.SystemTreeElement systemTreeElement)
        {
            try
            {
                IList<Element> connectedElements = systemTreeElement.Element.GetConnectedElements();
                foreach (var element in connectedElements)
                {
                    if (IsRangePipe(element as Pipe))
                        return Result.Succeeded;
                }
                return Result.Cancelled;
            }
            catch (Exception ex)
            {

            }
            return Result.Failed;
        }

        /// <summary>
        /// Processes one node and then its children. Returning false from any node stops the whole
        /// walk, because each parent returns false as soon as a child does. distributionFitting is
        /// passed by value, so a fitting found at this node applies only to its subtree.
        /// </summary>
        private bool ProceedSystemTreeElement(ref CompleteSystemElementsWalker.SystemTreeElement systemTreeElement,
            CompleteSystemElementsWalker.SystemTreeElement distributionFitting,
            ref DistributionPointsData distributionPointsData)
        {
            try
            {
                // When the user cancels, this false unwinds every level of the recursion.
                if (Progress.WasTerminatedByUser)
                {
                    return false;
                }

                try
                {
                    var element = systemTreeElement.Element;
                }
                catch (Exception ex)
                {

                }

                if (systemTreeElement.SystemTreeElementAdditionalInfo != null)
                {
                    if (systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == CompleteSystemElementsWalker.PipeAssignedType.RangePipe)
                    {

                        // _rangeIndex numbers ranges for the progress text and is decremented
                        // again when a range is skipped. _allRangeIndex is only incremented here.
                        _rangeIndex++;
                        _allRangeIndex++;
                        Progress.SetComment(GlobalConstantsSS.ProceedingRange_Message + _rangeIndex.ToString());

                        // The reference point is the current fitting's first invisible point, or
                        // its location point. A null fitting makes GetOnePoint return null, which
                        // stops the walk.
                        var nearestPointToRangeProjected = GetOnePoint(distributionFitting);

                        if (nearestPointToRangeProjected == null)
                        {
                            return false;
                        }
                        // Saved before UpdateRange2 changes the pipe, because the reconnection
                        // below looks for connectors at this same point.
                        var skNearestPoint =
                            systemTreeElement.Element.GetConnectorNearest(nearestPointToRangeProjected).Origin.CloneXYZ();

                        if (skNearestPoint == null)
                        {
                            return false;
                        }

                        // If any of these is null, the range branch is skipped and the node falls
                        // through to the fitting search below.
                        if (distributionFitting != null && distributionFitting.SystemTreeElementAdditionalInfo != null
                            && systemTreeElement.PipeFixtureInformation != null)
                        {
                            var diameters = _rangeDM.GetDiameters(
                                distributionFitting.SystemTreeElementAdditionalInfo.RangeConnectionType,
                                distributionFitting.SystemTreeElementAdditionalInfo.RangeNumber,
                                systemTreeElement.PipeFixtureInformation.SK);
                            // A missing configuration row is shown to the user as an error, the
                            // active view is fitted to the pipe, and the walk stops.
                            if (diameters == null || diameters.Count == 0)
                            {
                                string message = "Wrong configuration data:";
                                message += "\n";
                                message += "\n  Range connection type - " +
                                    GetRangeConnectionTypeName(distributionFitting.SystemTreeElementAdditionalInfo.RangeConnectionType);
                                message += "\n  Range sprinkler count - " + (systemTreeElement.PipeFixtureInformation.SK).ToString();

                                message += "\n  Range number - " +
                                    distributionFitting.SystemTreeElementAdditionalInfo.RangeNumber.ToString();

                                message += "\n\n";
                                message.ShowMessage1(MessageBoxIcon.Error);
                                VisualElement.SetNewBoundingBoxToActiveView(_docH.Doc, systemTreeElement.Element.Id, 3);
                                return false;
                            }

                            double d = 0;
                            
                            // Counts invisible points that fall outside the pipe and hands that
                            // number to UpdateRange2.
                            int missedPoints = GetMissedPointsCount(systemTreeElement);

                            // When the parent invisible point's two children are the same element,
                            // the range is recorded as unprocessed and not counted, instead of
                            // being updated.
                            if (IsInvalidInvisiblePoint(systemTreeElement))
                            {
                                AddUnprocessedArea(systemTreeElement.Element, "Not received intersection point(s).");
                                _rangeIndex--;
                            }
                            else
                            {
                                UpdateRange2(diameters, _updateRangeData.rpsCommon,
                                    _updateRangeData.diameterP, _updateRangeData.rangePipeType,
                                    d, _updateRangeData.dpToSave, systemTreeElement, false, _byRootPipeType, _updateRangeData, missedPoints);
                            }


                            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                            // UpdateRange2 may leave the pipe disconnected at the saved point. The
                            // connectors found there after regeneration are rejoined.
                            var connectorElements = ConnectorUtils.GetConnectorsAtPoint(_docH.Doc, skNearestPoint);

                            // With exactly two connectors, both are given the diameter of a pipe
                            // that owns one of them, and they are connected directly. If both
                            // owners are pipes, the last one in the list wins. Any other count
                            // falls back to ConnectAtPoint.
                            if (connectorElements != null && connectorElements.Count == 2)
                            {
                                double diameter = 0.0;
                                foreach (var conn in connectorElements)
                                {
                                    Pipe cp = conn.Owner as Pipe;
                                    if (cp != null)
                                    {
                                        diameter = cp.Diameter;
                                    }
                                }
                                // If neither owner is a pipe, diameter stays 0 and no connection
                                // is made.
                                if (diameter > 0.0001)
                                {
                                    ConnectorUtils.ChangeConnectorsRadiuses(diameter, connectorElements);
                                    DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                                    connectorElements[0].ConnectTo(connectorElements[1]);
                                    DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                                }
                            }
                            else
                            {
                                ConnectorUtils.ConnectAtPoint(_docH.Doc, skNearestPoint);
                                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                            }
                            // Returns without visiting this range pipe's children, so nothing
                            // below a processed range is walked.
                            return true;

                        }
                    }

                    // If this node is itself a fitting, it becomes the distributionFitting for its
                    // subtree. Otherwise the inherited one is kept, because GetDistributionFitting
                    // assigns only on a match.
                    bool fafound = false;
                    GetDistributionFitting(systemTreeElement, ref distributionFitting, ref fafound);

                    // A distribution pipe in a mixed connection that is not a fitting looks ahead
                    // down its subtree for the first fitting and records a diameter for it.
                    if (systemTreeElement.Element is Pipe &&
                        fafound == false &&
                        systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == CompleteSystemElementsWalker.PipeAssignedType.DistributionPipe &&
                        systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType == CompleteSystemElementsWalker.RangeConnectionType.RangeMixed
                        )
                    {
                        CompleteSystemElementsWalker.SystemTreeElement distributionFitting2 = null;
                        bool fafound2 = false;
                        GetNextDistributionFitting(systemTreeElement, ref distributionFitting2, ref fafound2);
                        if (fafound2 && distributionFitting2 != null)
                        {
                            try
                            {
                                if (distributionFitting2.SystemTreeElementAdditionalInfo.FittingType == MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.FittingType.Fitting)
                                {
                                    double original = -100;
                                    // Diameters are looked up by the fitting's connection type and
                                    // its sprinkler count.
                                    var distributionDiameters = _distributionDM.GetDiameters(distributionFitting2.SystemTreeElementAdditionalInfo.RangeConnectionType, distributionFitting2.SystemTreeElementAdditionalInfo.RangeSprinklerCount);
                                    if (distributionDiameters == null || distributionDiameters.Count == 0)
                                    {
                                        // Unlike the range error, this message is not shown here.
                                        // It is stored with up to 25 ancestor elements in shared
                                        // fields, and the walk stops.
                                        string message = "Wrong configuration data:";
                                        message += "\n";
                                        message += "\n  Distribution connection type - " +
                                            GetRangeConnectionTypeName(distributionFitting2.SystemTreeElementAdditionalInfo.RangeConnectionType);
                                        message += "\n  Distribution sprinkler count - " +
                                            distributionFitting2.SystemTreeElementAdditionalInfo.RangeSprinklerCount.ToString();

                                        message += "\n\n";
                                        _commonErrorMessage = message;
                                        _commonErrorElements = GetAllParentElements(systemTreeElement, 25);
                                        return false;
                                    }

                                    MideLix.Revit.Extentions.Utilities.Utilities.SetLastKey(ref distributionDiameters, 9999);
                                    // Chooses the diameter for this pipe's sprinkler count (SK)
                                    // using GetDiameter's first-key-at-or-above rule.
                                    original = GetDiameter(distributionDiameters, systemTreeElement.PipeFixtureInformation.SK);

                                    // GetDiameter returns -100 on an empty table or an error, so
                                    // only positive values are recorded.
                                    if (original > 0)
                                    {
                                        distributionPointsData.AddItem(distributionFitting2, systemTreeElement, original);
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                // Children are processed in order. The first child that returns false makes this
                // node return false without visiting its remaining siblings.
                if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
                {
                    foreach (var hskTreeElementChild in systemTreeElement.Childs)
                    {
                        // Copied into a local because a foreach iteration variable cannot be
                        // passed by ref.
                        CompleteSystemElementsWalker.SystemTreeElement newhSKTreeElementChild = hskTreeElementChild;
                        if (ProceedSystemTreeElement(ref newhSKTreeElementChild, distributionFitting,
                            ref distributionPointsData))
                        {
                            continue;

                        }
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Collects the element itself and then its ancestors, up to max entries. It stops early at
        /// a node with no element or no parent. A chain of three nodes with max 25 gives three
        /// elements.
        /// </summary>
        private static List<Element> GetAllParentElements(CompleteSystemElementsWalker.SystemTreeElement treeElement, int max)
        {
            try
            {
                List<Element> elements = new List<Element>();
                try
                {
                    var hskTreeElement = treeElement;
                    for (int i = 0; i < max; i++)
                    {
                        var element = hskTreeElement.Element;
                        if (element == null)
                        {
                            break;
                        }
                        elements.Add(element);
                        hskTreeElement = hskTreeElement.Parent;
                        if (hskTreeElement == null)
                        {
                            break;
                        }
                    }
                }
                catch { }
                return elements;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// True only when the parent is an invisible point with exactly two children that refer to
        /// the same element by UniqueId. A missing parent throws and gives false.
        /// </summary>
        private bool IsInvalidInvisiblePoint(CompleteSystemElementsWalker.SystemTreeElement treeElement)
        {
            try
            {
                var parent = treeElement.Parent;
                if (parent.InvisiblePoint)
                {
                    if (parent.Childs.Count == 2)
                    {
                        if (parent.Childs[0].Element.UniqueId == parent.Childs[1].Element.UniqueId)
                        {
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
        /// Counts invisible points that lie outside the element. For example, three points with one
        /// outside give 1. A null point list throws and gives 0.
        /// </summary>
        private int GetMissedPointsCount(CompleteSystemElementsWalker.SystemTreeElement treeElement)
        {
            try
            {
                int invalidPointsCount = 0;
                foreach (var ip in treeElement.InvisiblePointPoints)
                {
                    if (!treeElement.Element.IsInsidePoint(ip))
                    {
                        invalidPointsCount++;
                    }
                }
                return invalidPointsCount;
            }
            catch (Exception ex)
            {

            }
            return 0;
        }

        /// <summary>
        /// Prefers the first invisible point and falls back to the element's location point.
        /// Returns null if neither is available.
        /// </summary>
        private XYZ GetOnePoint(CompleteSystemElementsWalker.SystemTreeElement distributionFitting)
        {
            try
            {
                if (distributionFitting.InvisiblePointPoints != null && distributionFitting.InvisiblePointPoints.Count > 0)
                {
                    return distributionFitting.InvisiblePointPoints[0];
                }
                else 
                    if (distributionFitting.Element != null)
                {
                    return distributionFitting.Element.GetLocationPointPoint();
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Maps Range to "Centered" and RangeSided to "Sided". Every other value, including
        /// RangeMixed, gives "Undefined".
        /// </summary>
        private string GetRangeConnectionTypeName(CompleteSystemElementsWalker.RangeConnectionType rangeConnectionType)
        {
            try
            {
                switch (rangeConnectionType)
                {
                    case CompleteSystemElementsWalker.RangeConnectionType.Range:
                        return "Centered";

                    case CompleteSystemElementsWalker.RangeConnectionType.RangeSided:
                        return "Sided";
                }
            }
            catch (Exception ex)
            {
            }
            return "Undefined";
        }

        /// <summary>
        /// Walks the table in the dictionary's enumeration order, so keys are expected in ascending
        /// order. Returns the value of the first key at or above sprinklerCount, or the last value
        /// if no key is large enough, or -100 if the table is empty. Example: {2:1.0, 4:1.25,
        /// 8:1.5} gives 1.25 for 3 and 1.5 for 10.
        /// </summary>
        internal static double GetDiameter(Dictionary<int, double> diameters, int sprinklerCount)
        {
            try
            {
                double d = -100;
                foreach (var vdiameter in diameters)
                {
                    d = vdiameter.Value;
                    if (vdiameter.Key >= sprinklerCount)
                    {
                        break;
                    }
                }
                return d;
            }
            catch (Exception ex)
            {

            }
            return -100;
        }

        /// <summary>
        /// Searches depth-first, checking each node before its children, and stops at the first
        /// fitting. found is reset before each check, so it ends true only if a fitting was
        /// assigned.
        /// </summary>
        private void GetNextDistributionFitting(CompleteSystemElementsWalker.SystemTreeElement treeElement, ref CompleteSystemElementsWalker.SystemTreeElement distributionFitting, ref bool found)
        {
            try
            {
                found = false;
                GetDistributionFitting(treeElement, ref distributionFitting, ref found);
                if (found)
                {
                    return;
                }
                foreach (var hskTreeElement in treeElement.Childs)
                {
                    found = false;
                    GetNextDistributionFitting(hskTreeElement, ref distributionFitting, ref found);
                    if (found)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Marks treeElement as the fitting only when its FittingType is Fitting. Otherwise the ref
        /// is left unchanged. Missing additional info throws and leaves found false.
        /// </summary>
        private void GetDistributionFitting(CompleteSystemElementsWalker.SystemTreeElement treeElement, ref CompleteSystemElementsWalker.SystemTreeElement distributionFitting, ref bool found)
        {
            try
            {
                found = false;
                if (treeElement.SystemTreeElementAdditionalInfo.FittingType == MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.FittingType.Fitting)
                {
                    distributionFitting = treeElement;
                    found = true;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }

}
