/*
 * Connects sprinklers to pipes and classifies the pipes of a system tree as distribution or range
 * pipes. ConnectSprinkler projects a sprinkler's connector onto candidate lines, keeps the nearest
 * foot point and passes the single pipe found there to ConnectSprinkler2Pipe.
 * ConnectSprinklers2Tap walks down from each selected free, vertical sprinkler, collects the
 * vertical pipes above a perpendicular spud, deletes them and moves the sprinkler onto the spud
 * through ConnectSprinkler2Tap. The GetDiameter overloads pick a diameter from a table keyed by
 * sprinkler count, and the tree helpers combine IsDistributionPipe and IsRangePipe over
 * SystemTreeElement nodes. Most methods swallow exceptions and return false, null or a default.
 */
using Ac;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.SelectionFilter;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.StorageClasses;
using MideLix.Revit.Extentions.MEP;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.DataManagers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Survey;
using MideLix.Utilities;


using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;

using UnitUtils = MideLix.Revit.UnitUtilities.UnitUtils;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using System.Windows.Forms;
using MideLix.Utilities.Extensions;
using System.Drawing;



namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Returns true only when the node's additional info marks it as PipeDistribution; a null
        /// node, null info or any other exception yields false.
        /// </summary>
        public static bool IsDistributionPipe(SystemTreeElement item)
        {
            try
            {
                if (item.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
                {
                    return true;
                }
            }
            catch (Exception e) { }
            return false;
        }
        
        /// <summary>
        /// Fails with a reported message and marks the sprinkler wrong when it has no single
        /// connector or is attached to anything outside the piping-system category; showMessages
        /// only governs the "no nearest line" message.
        /// </summary>
        private bool ConnectSprinkler(FamilyInstance sprinkler, List<Line> pipeLines, bool showMessages, List<ElementInfoCS> allElements, bool defaultConfiguration)
        {
            try
            {
                Connector spring_connector = ConnectorUtils.GetConnectorSingle(sprinkler);
                if (spring_connector == null)
                {
                    UtilitiesSS.ShowMessage("message006", new string[] { sprinkler.Id.IntOrLong().ToString() }, true);
                    GlobalConstantsSS.AddWrongElement(sprinkler);
                    return false;
                }

                List<Element> ConnectedElements = spring_connector.GetConnectedElements();
                if(ConnectedElements.Count > 0) 
                {
                    // Every element already attached to the connector must be non-null and in the
                    // piping-system category; a single exception rejects the sprinkler.
                    foreach(Element element in ConnectedElements)
                    {
                        if(element == null || element.Category == null || element.Category.Id.IntOrLong() != GlobalConstantsSS.PipingSystem_BuiltInCategoryId)
                        {
                            UtilitiesSS.ShowMessage("message018", new string[] { sprinkler.Id.IntOrLong().ToString() }, true);
                            GlobalConstantsSS.AddWrongElement(sprinkler);
                            return false;
                        }
                    }
                }


                XYZ sprinklerPoint = spring_connector.Origin;


                // Maps each line's perpendicular foot point to its line; lines for which the
                // projection helper returns null are left out.
                Dictionary<XYZ, Line> points_XYZ_Lines = new Dictionary<XYZ, Line>();
                foreach (Line pipeLine in pipeLines)
                {
                    XYZ projectionPerpendicular = ProjectionUtils.GetPointProjectedPerpendicular(pipeLine, sprinklerPoint);
                    if (projectionPerpendicular != null)
                    {
                        points_XYZ_Lines.Add(projectionPerpendicular, pipeLine);
                    }
                }

                // Find the line nearest to the sprinkler
                var nearestPointAndLine = points_XYZ_Lines
                    .Select(pp => new { pp, dist = sprinklerPoint.DistanceTo(pp.Key) })
                    .OrderBy(b => b.dist)
                    .Select(b => b.pp).FirstOrDefault();


                // When no line produced a projection, FirstOrDefault gives a default KeyValuePair
                // whose Key is null, which the following check catches.
                XYZ lcNode = nearestPointAndLine.Key;
                Line lcNodeLine = nearestPointAndLine.Value;
                if (lcNode == null)
                {
                    UtilitiesSS.ShowMessage("message016", showMessages);
                    return false;
                }

                Pipe targetPipe = null;
                // A pipe is only targeted when exactly one pipe contains the foot point; with zero
                // or several, null is passed on together with the nearest line.
                List<Element> found_pipes = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(_docH.Doc, lcNode).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                if (found_pipes.Count == 1)
                {
                    targetPipe = found_pipes[0] as Pipe;
                }

                return ConnectSprinkler2Pipe(targetPipe, sprinkler, defaultConfiguration, lcNodeLine, allElements);
            }
            catch (Exception e) { }
            return false;
        }
        
        /// <summary>
        /// Cancels validation only for pipe nodes whose range-pipe boolean parameter is false;
        /// non-pipe nodes and non-tree senders are never cancelled.
        /// </summary>
        private void balancer_ValidationEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            SystemTreeElement ste = sender as SystemTreeElement;
            if (ste != null && ste.Element is Pipe pipe && !ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(pipe, GlobalConstantsSS.RangePipe_ParameterName))
            {
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// Clears the current selection and prompts for one element limited to the Sprinklers
        /// category; returns null if the pick fails, throws or is not a FamilyInstance.
        /// </summary>
        public FamilyInstance GetSprinklerFromRvt()
        {
            try
            {
                SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                FamilyInstance sprinkler = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Sprinklers }), Ac.Mui.Localization.GetString("messageSelectSprinkler"), true) as FamilyInstance;
                if (sprinkler != null)
                {
                    return sprinkler;
                }
            }
            catch (Exception e) { }
            return null;
        }
        
        /// <summary>
        /// For each point, the connectors found there are handed to ProceedTap against the main
        /// pipe; any fitting it produces is appended. insertedFittings is ref so a null list is
        /// replaced by a new one the caller sees.
        /// </summary>
        public static void ProceedDistributionTap(Pipe mainPipe, List<PointAndElements> data, ref List<FamilyInstance> insertedFittings)
        {
            if (insertedFittings == null)
            {
                insertedFittings = new List<FamilyInstance>();
            }
            var doc = mainPipe.Document;
            foreach (PointAndElements item in data)
            {
                List<Connector> connectors = ConnectorUtils.GetConnectorsAtPoint(doc, item.Point);
                FamilyInstance fi = null;
                if (ProceedTap(ref fi, connectors, mainPipe, false))
                {
                    if (fi != null)
                    {
                        insertedFittings.Add(fi);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns Succeeded even when no sprinkler is connected; Cancelled only when reading the
        /// selection itself throws. Each element has its own try, so a failure skips just that
        /// sprinkler.
        /// </summary>
        public Result ConnectSprinklers2Tap()
        {
            try
            {
                List<Element> selEls = SelectionUtils.GetElementsSelected(_docH.UiApp);
                foreach (Element element in selEls)
                {
                    try
                    {
                        if (element is FamilyInstance sprinkler && sprinkler.Category.Id.IntOrLong() == GlobalConstantsSS.Sprinklers_BuiltInCategoryId)
                        {
                            // Hosted sprinklers, sprinklers without a single connector, and
                            // sprinklers whose connector axis is not vertical (tolerance 0.001)
                            // are skipped.
                            if (sprinkler.Host != null)
                            {
                                continue;
                            }
                            Connector posibleConnector = ConnectorUtils.GetConnectorSingle(sprinkler);
                            if (posibleConnector == null)
                            {
                                continue;
                            }
                            if (!VectorUtils.IsCollinearVectors(XYZ.BasisZ, posibleConnector.CoordinateSystem.BasisZ, 0.001))
                            {
                                continue;
                            }
                            SystemManager sm = new SystemManager(_docH.UiApp);
                            // The line tree is built from the sprinkler's connector, so the root
                            // node is the sprinkler itself.
                            SystemTreeElement completeSystem = sm.BuildLineTree(posibleConnector, false);
                            FamilyInstance transition = null;
                            FamilyInstance spud = null;
                            List<Pipe> distributionPipes = new List<Pipe>();
                            SystemTreeElement pointerElement = completeSystem;
                            // Follows the chain only while each node has exactly one child, so any
                            // branch ends the search; the sprinkler node is passed over without
                            // inspection.
                            while (pointerElement != null && pointerElement.Childs.Count == 1)
                            {
                                if (sprinkler.UniqueId == pointerElement.Element.UniqueId)
                                {
                                    pointerElement = pointerElement.Childs[0];
                                    continue;
                                }
                                if (pointerElement.Element is FamilyInstance)
                                {
                                    FamilyInstance mep = pointerElement.Element as FamilyInstance;
                                    if (mep.MEPModel is MechanicalFitting mf)
                                    {
                                        if (mf.PartType == PartType.Transition)
                                        { 
                                            // A second transition ends the walk; the first is kept
                                            // only if it is in the pipe-fitting category,
                                            // otherwise transition stays null and the walk goes
                                            // on.
                                            if(transition != null)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    if (mep.Category.Id.IntOrLong() == GlobalConstantsSS.PipeFitting_BuiltInCategoryId)
                                                    {
                                                        transition = mep;
                                                    } 
                                                }
                                                catch { }
                                            }
                                            
                                        }  
                                        // A perpendicular spud ends the walk successfully; a
                                        // family instance whose MEPModel is not a
                                        // MechanicalFitting ends it without one.
                                        if (mf.PartType == PartType.SpudPerpendicular)
                                        {
                                            spud = mep;
                                            break;
                                        } 
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // Only vertical pipes are collected; a pipe without a location
                                // curve or with a non-vertical direction stops the walk.
                                // Mechanical fittings of other part types are passed through
                                // without being collected.
                                if (pointerElement.Element is Pipe p)
                                {
                                    Curve curve = LocationUtils.GetLocationCurveCurve(p);
                                    if (curve is null)
                                    {
                                        break;
                                    }
                                    XYZ vector = VectorUtils.GetVectorOfCurve(curve);
                                    if (!VectorUtils.IsCollinearVectors(XYZ.BasisZ, vector, 0.001))
                                    {
                                        break;
                                    }
                                    distributionPipes.Add(p);
                                }
                                pointerElement = pointerElement.Childs[0];
                                continue;
                            }
                            // Both a spud and at least one vertical pipe are required; otherwise
                            // the sprinkler is left unchanged. The pipes are deleted before the
                            // move so the sprinkler can be placed directly on the spud.
                            if(spud == null)
                            {
                                continue;
                            }
                            if(distributionPipes == null || distributionPipes.Count == 0)
                            {
                                continue;
                            }
                            foreach (Pipe p in distributionPipes)
                            {
                                DocumentUtils.DeleteElement(p);
                            }
                            ConnectSprinkler2Tap(sprinkler, spud, transition);
                        }
                    }
                    catch { }
                }

                return Result.Succeeded;
            }
            catch (Exception e) { }

            return Result.Cancelled;
        }

        /// <summary>
        /// Moves the sprinkler, together with the transition when one is given, so the moving
        /// connector lands on the spud connector nearest the sprinkler's connector, then connects
        /// the two.
        /// </summary>
        private void ConnectSprinkler2Tap(FamilyInstance sprinkler, FamilyInstance spud, FamilyInstance transition)
        {
            Connector connSprinkler = ConnectorUtils.GetConnectorSingle(sprinkler);
            Connector spudConnector = null;
            List<Connector> connectors = ConnectorUtils.GetConnectors(spud);
            if(transition is not null)
            {
                List<Connector> connectorsTapAdjustable = ConnectorUtils.GetConnectors(transition);
                // Chooses the transition connector whose Z axis is within 0.001 rad of the
                // sprinkler connector's Z axis; if several match, the last one wins.
                foreach (Connector connector in connectorsTapAdjustable)
                {
                    if (connSprinkler.CoordinateSystem.BasisZ.AngleTo(connector.CoordinateSystem.BasisZ) < 0.001)
                    {
                        spudConnector = connector;
                    }
                }
            }
            if (connectors != null && connectors.Count > 0)
            {
                var nearestPointAndLine = connectors
                    .Select(item => new { item, dist = connSprinkler.Origin.DistanceTo(item.Origin) })
                    .OrderBy(b => b.dist)
                    .Select(b => new { b.dist, b.item }).FirstOrDefault();
                // With no matching transition connector, the sprinkler's own connector is moved;
                // otherwise the transition moves along with the sprinkler, and its matching
                // connector is the one aligned.
                Connector cloestConnector = nearestPointAndLine.item;
                XYZ cloestPoint = connSprinkler.Origin;
                List<Element> elements = new List<Element>();
                elements.Add(sprinkler);
                Connector moveConnector = connSprinkler;
                if (spudConnector is not null)
                {
                    elements.Add(spudConnector.Owner);
                    cloestPoint = spudConnector.Origin;
                    moveConnector = spudConnector;
                }
                // Translation is the target origin minus the moving origin: spud connector at
                // (0,0,10) and moving connector at (0.2,0,9) give (-0.2,0,1).
                XYZ translat = cloestConnector.Origin - cloestPoint;
                TransformationUtils.MoveElements(elements, translat);
                // The model is regenerated after the move and before ConnectTo, so the connection
                // is made at the moved connector positions.
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.UiApp);
                moveConnector.ConnectTo(cloestConnector);
            }
        }
    
        /// <summary>
        /// Scans the table in enumeration order from index and returns the value of the first entry
        /// whose key exceeds (splitRange) or reaches (otherwise) sprinklerCount; index is left on
        /// that entry so the caller can resume.
        /// </summary>
        public static double GetDiameter(Dictionary<int, double> range, ref int index, int sprinklerCount, bool splitRange, double defaultValue)
        {
            try
            {
                if (range == null)
                {
                    return defaultValue;
                }
                KeyValuePair<int, double> data;
                for (; ; )
                {
                    // Example {2:25, 5:32, 9999:40}: count 3, not split → key 2 fails, key 5 ≥ 3 →
                    // 32. Count 5 split → 5 > 5 fails, so 40. If no key qualifies, ElementAt
                    // throws at index == Count and defaultValue is returned.
                    data = range.ElementAt(index);
                    if (splitRange && data.Key > sprinklerCount || !splitRange && data.Key >= sprinklerCount)
                    {
                        break;
                    }
                    index++;
                }
                return data.Value;
            }
            catch (Exception e) { }
            return defaultValue;
        }
        
        /// <summary>
        /// Returns defaultValue when there is no data manager or no diameters; otherwise the table
        /// is passed through SetLastKey with 9999 and searched in non-split mode from index 0.
        /// </summary>
        public static double GetDiameter(DataManagers.RangeDataManager rangeDM, RangeConnectionType rangeConnectionType, int LastRanges, int SprinklerCount, double defaultValue)
        {
            try
            {
                if (rangeDM == null)
                {
                    return defaultValue;
                }

                var ranges = rangeDM.GetDiameters(rangeConnectionType, LastRanges, SprinklerCount, false);
                if (ranges == null || ranges.Count == 0)
                {
                    return defaultValue;
                }
                MideLix.Revit.Extentions.Utilities.Utilities.SetLastKey(ref ranges, 9999);

                int index = 0;
                return GetDiameter(ranges, ref index, SprinklerCount, false, defaultValue);
            }
            catch (Exception e) { }
            return defaultValue;
        }
        
        /// <summary>
        /// Rotates perpendicular spud fittings on non-vertical pipes whose type prefers the Tap
        /// junction, turning each fitting about a vertical axis through its location point.
        /// </summary>
        public static void ProceedTap(InsertDataItemRange range)
        {
            try
            {
                Document doc = null;
                foreach (StorageClasses.InsertDataItemPipe item in range.ItemsPipeholdersMain)
                {
                    if (MepCurveUtils.GetPreferredJunctionType(item.ItemPipe.PipeType) == JunctionType.Tap)
                    {
                        if (doc == null)
                        {
                            // The document is taken from the first pipe that prefers a tap and is
                            // reused for every later rotation.
                            doc = item.ItemPipe.Document;
                        }
                        XYZ startPipeVector = VectorUtils.GetVectorOfCurve(LocationUtils.GetLocationCurveCurve(item.ItemPipe));
                        if (!VectorUtils.IsCollinearVectors(XYZ.BasisZ, startPipeVector, 0.001))
                        {
                            List<Connector> connectors = ConnectorUtils.GetConnectors(item.ItemPipe);
                            foreach (Connector item2 in connectors)
                            {
                                // AllRefs of each pipe connector reaches the fittings attached to
                                // it; any owner that is not a mechanical fitting makes the cast
                                // yield null, and the resulting exception skips only that owner.
                                foreach (Connector item3 in item2.AllRefs)
                                {
                                    if (item3.Owner is FamilyInstance fi)
                                    {
                                        try
                                        {
                                            if ((fi.MEPModel as MechanicalFitting).PartType == PartType.SpudPerpendicular)
                                            {
                                                XYZ tapVector = item3.CoordinateSystem.BasisZ;
                                                // Only spud connectors whose axis is vertical are
                                                // handled, so the rotation axis through tapLocation
                                                // is vertical.
                                                if (!VectorUtils.IsCollinearVectors(tapVector, XYZ.BasisZ, 0.001))
                                                {
                                                    continue;
                                                }
                                                XYZ tapLocation = LocationUtils.GetLocationPointPoint(fi);
                                                // The angle from the fitting's facing orientation to
                                                // the pipe direction is measured in the plane whose
                                                // normal is the tap axis, and rotating by it turns
                                                // the facing onto the pipe direction.
                                                double angle = fi.FacingOrientation.AngleOnPlaneTo(startPipeVector, tapVector);
                                                Line rotationLine = LineUtils.NewLineUnbound(tapLocation, tapVector);
                                                TransformationUtils.RotateElement(doc, fi.Id, rotationLine, angle);
                                            }
                                        } 
                                        catch { }
                                    }

                                } 
                            }
                            
                        }
                    }
                }
            }
            catch (Exception e) { }
        }
    
        /// <summary>
        /// Non-pipes give false. For each transition connected to the pipe, every element that
        /// transition reports as connected must pass IsRangePipe; a pipe without transitions
        /// passes.
        /// </summary>
        public static bool AdditionalCheck(Element element)
        {
            try
            {
                if (element is not Pipe pipe)
                {
                    return false;
                }
                var nearestElements = element.GetConnectedElements();
                foreach (var item in nearestElements)
                {
                    try
                    {
                        // Exceptions while checking one neighbour are swallowed, so that neighbour
                        // does not cause a failure.
                        if (item is FamilyInstance fi && fi.Symbol.GetPartType() == PartType.Transition)
                        {
                            var list = fi.GetConnectedElements();
                            foreach (var item2 in list)
                            {
                                if (!IsRangePipe(item2 as Pipe))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    catch { }
                }
                return true;
            }
            catch (Exception e) { }
            return false;
        }

        /// <summary>
        /// Creates the error list on first use; null elements are ignored and duplicates are kept.
        /// </summary>
        private void AddCommonErrorElement(Element element)
        {
            try
            {
                if (_commonErrorElements == null)
                {
                    _commonErrorElements = new List<Element>();
                }
                if (element != null)
                {
                    _commonErrorElements.Add(element);
                }
            }
            catch (Exception e) { }
        }
    
        /// <summary>
        /// Type "D" reads a split distance and clears normalitedEvaluate, "C" reads a coefficient
        /// and sets it; -100 is the default handed to GetValueDouble1. Any other type leaves both
        /// ref arguments as the caller set them.
        /// </summary>
        internal static void GetRangeSplitCoefficient(RuleParameterSet rpsCommon, ref double rangePipeSplitCoefficient1, ref bool normalitedEvaluate)
        {
            if (rpsCommon.GetValueString("RangePipeSplitType") == "D")
            {
                rangePipeSplitCoefficient1 = rpsCommon.GetValueDouble1("RangePipeSplitDistance", -100);
                normalitedEvaluate = false;
                return;
            }
            if (rpsCommon.GetValueString("RangePipeSplitType") == "C")
            {
                rangePipeSplitCoefficient1 = rpsCommon.GetValueDouble1("RangePipeSplitCoefficient", -100);
                normalitedEvaluate = true;
                return;
            }
        }
        
        /// <summary>
        /// Same selection as the range version, using the distribution-pipe split keys: "D" for
        /// distance, "C" for coefficient; other values leave both arguments unchanged.
        /// </summary>
        internal static void GetDistributionSplitCoefficient(RuleParameterSet rpsCommon, ref double distributionPipeSplitCoefficient1, ref bool normalitedEvaluate)
        {
            if (rpsCommon.GetValueString("DistributionPipeSplitType") == "D")
            {
                distributionPipeSplitCoefficient1 = rpsCommon.GetValueDouble1("DistributionPipeSplitDistance", -100);
                normalitedEvaluate = false;
                return;
            }
            if (rpsCommon.GetValueString("DistributionPipeSplitType") == "C")
            {
                distributionPipeSplitCoefficient1 = rpsCommon.GetValueDouble1("DistributionPipeSplitCoefficient", -100);
                normalitedEvaluate = true;
                return;
            }
        }
    
        /// <summary>
        /// Looks up the rule parameter set registered under the common name.
        /// </summary>
        internal RuleParameterSet GetCommon()
        {
            return _ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
        }
    
        /// <summary>
        /// First tries a shortcut: a family instance whose only child is a transition qualifies
        /// when all the transition's children are range pipes. Otherwise every element connected to
        /// this node, except its parent, must be a range pipe; a node without a parent throws and
        /// yields false.
        /// </summary>
        internal static bool HaveAllChildsRange(SystemTreeElement systemTreeElement)
        {
            try
            {
                try
                {
                    if (systemTreeElement.Element is FamilyInstance && systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1 && systemTreeElement.Childs[0].Element.GetPartType() == PartType.Transition)
                    {
                        bool value = true;
                        foreach (SystemTreeElement item2 in systemTreeElement.Childs[0].Childs)
                        {
                            if (!IsRangePipe(item2.Element as Pipe))
                            {
                                value = false;
                                break;
                            }
                        }
                        if (value)
                        {
                            return true;
                        }
                    }
                }
                catch { }



                var parentId = systemTreeElement.Parent.Element.UniqueId;
                var nearestElements = systemTreeElement.Element.GetConnectedElements();
                foreach (var item in nearestElements)
                {
                    var id = item.UniqueId;
                    if (id == parentId)
                    {
                        continue;
                    }

                    // Non-pipe neighbours are passed to IsRangePipe as null.
                    if (!IsRangePipe(item as Pipe))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e) { }
            return false;
        }
        /// <summary>
        /// Each child must lead to a distribution pipe; empty Childs gives true, while null Childs
        /// throws and gives false.
        /// </summary>
        internal static bool HaveAllChildsDistribution(SystemTreeElement systemTreeElement)
        {
            try
            {
                foreach (SystemTreeElement item in systemTreeElement.Childs)
                {
                    PartType pt = item.Element.GetPartType();
                    // For spud, elbow, cross and tee fittings the fitting's first child is tested;
                    // a fitting with no children throws and the whole check returns false.
                    if (pt == PartType.SpudPerpendicular || pt == PartType.Elbow || pt == PartType.Cross || pt == PartType.Tee)
                    {
                        if (IsDistributionPipe(item.Childs[0]))
                        {
                            continue;
                        }
                        return false;
                    }
                    if (pt == PartType.Transition)
                    {
                        // A transition with no children is accepted; otherwise its first child
                        // must be a distribution pipe.
                        if (item.Childs.IsNullOrEmptyIList() || IsDistributionPipe(item.Childs[0]))
                        {
                            continue;
                        }
                        return false;
                    }
                    if (!IsDistributionPipe(item))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e) { }
            return false;
        }
        /// <summary>
        /// Descends through first children only across spud, elbow and transition fittings until a
        /// distribution pipe is found; any other element type or a leaf gives null.
        /// </summary>
        internal static SystemTreeElement FindNearestDistributionPipe(SystemTreeElement systemTreeElement)
        {
            try
            {
                if (IsDistributionPipe(systemTreeElement))
                {
                    return systemTreeElement;
                }
                if (!systemTreeElement.Childs.IsNullOrEmptyIList())
                {
                    PartType pt = systemTreeElement.Element.GetPartType();
                    if (pt == PartType.SpudPerpendicular || pt == PartType.Elbow || pt == PartType.Transition)
                    {
                        return FindNearestDistributionPipe(systemTreeElement.Childs[0]);
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Climbs parents across spud, elbow and transition fittings until the node itself or its
        /// parent is a distribution pipe; reaching the root or any other part type gives null.
        /// </summary>
        internal static SystemTreeElement FindNearestParentDistributionPipe(SystemTreeElement systemTreeElement)
        {
            try
            {
                if (IsDistributionPipe(systemTreeElement))
                {
                    return systemTreeElement;
                }
                if (systemTreeElement.Parent != null)
                {
                    if (IsDistributionPipe(systemTreeElement.Parent))
                    {
                        return systemTreeElement.Parent;
                    }
                    PartType pt = systemTreeElement.Parent.Element.GetPartType();
                    if (pt == PartType.SpudPerpendicular || pt == PartType.Elbow || pt == PartType.Transition)
                    {
                        return FindNearestParentDistributionPipe(systemTreeElement.Parent);
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
