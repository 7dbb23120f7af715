/*
 * Builds the lookup tables the configuration screens bind to, and runs the command that re-sizes
 * an existing distribution pipe run. The command reads the saved rule parameters and checks the
 * distribution pipe type before it opens its single transaction. It then lets the user pick a pipe
 * system and walks that system's tree through ProceedDistribution, feeding each node to a
 * DistributionPipeUpdateData. Only after the walk succeeds are the gathered changes written to the
 * model; the transaction is then committed or rolled back before any errors are reported. State
 * shared across these members lives in class fields such as _dataTables, _distributionPipeType,
 * _distributionDM and _treeElements, and the remaining members are geometry helpers for splitting
 * pipes and moving picked points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.Geometry;
using MideLix.ElementExtentions;
using Autodesk.Revit.DB.Structure;
using MideLix.MepUtils;
using MideLix.Revit.Extentions;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.Normatives;
using MideLix.Revit.SmartSprinklers.DataManagers;
using System.Data;
using Ac.Mui;
using MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;
using MideLix.ElementUtils;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.ProgressBar;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using Ac.Gui;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        #region Set Data Tables
        /// <summary>
        /// Rebuilds _dataTables from scratch each call. Exceptions are swallowed, so a failure
        /// partway leaves a DataSet holding only the tables added before the failing step.
        /// </summary>
        private void SetDataTables()
        {
            try
            {
                _dataTables = new DataSet();

                // One normative reader serves the folder table and both normative-file tables
                // below.
                NormativeData normativeData = new NormativeData(_docH.UiApp, _libraryLocation, GlobalConstantsSS.Connect2DistributionNormatives_FolderName);

                System.Data.DataTable dtFolders = normativeData.GetNormativeFoldersDataTable(true);
                dtFolders.TableName = GlobalConstantsSS.StandardMain_Name;
                _dataTables.Tables.Add(dtFolders);

                // The same query runs twice because a DataTable can belong to only one DataSet
                // under one name; the Standard and StandardDPD lists need separate instances.
                System.Data.DataTable dtNormatives = normativeData.GetNormativeFilesDataTable(true, true);
                dtNormatives.TableName = GlobalConstantsSS.Standard_Name;
                _dataTables.Tables.Add(dtNormatives);

                System.Data.DataTable dtNormativesDPD = normativeData.GetNormativeFilesDataTable(true, true);
                dtNormativesDPD.TableName = GlobalConstantsSS.StandardDPD_Name;
                _dataTables.Tables.Add(dtNormativesDPD);

                System.Data.DataTable dtSprinklerHeadAdaptor = GetTransitions().Cast<Element>().ToList().GetElementsData(false);
                dtSprinklerHeadAdaptor.TableName = "SprinklerHeadAdaptor";
                // A "None" row with Index -1 is appended after the element rows, so the list can
                // express "no adaptor".
                DataRow rowHeadAdaptor = dtSprinklerHeadAdaptor.NewRow();
                rowHeadAdaptor["Index"] = "-1";
                rowHeadAdaptor["FamilyTypeName"] = TranslationUtilities.GetMessageText("globalCaptionNone");
                dtSprinklerHeadAdaptor.Rows.Add(rowHeadAdaptor);
                _dataTables.Tables.Add(dtSprinklerHeadAdaptor);

                System.Data.DataTable dtRangePipeType = GetPipeTypes().Cast<Element>().ToList().GetElementsData(false);
                dtRangePipeType.TableName = "RangePipeType";
                _dataTables.Tables.Add(dtRangePipeType);

                // Copy duplicates schema and rows, so filtering the sprinkler list below leaves
                // the range list untouched.
                System.Data.DataTable dtSprinklerPipeType = dtRangePipeType.Copy();
                dtSprinklerPipeType.TableName = "SprinklerPipeType";
                // Drops pipe types whose preferred junction type is the enum default; rows whose
                // Element is not a PipeType are kept.
                foreach (DataRow row in dtSprinklerPipeType.Select().Where(item => item["Element"] is PipeType pipeType && MepCurveUtils.GetPreferredJunctionType(pipeType) == default(JunctionType)))
                {
                    row.Delete();
                }
                // AcceptChanges is needed so the rows marked Deleted are actually removed from the
                // table rather than lingering with Deleted state.
                dtSprinklerPipeType.AcceptChanges();
                _dataTables.Tables.Add(dtSprinklerPipeType);
                // The distribution list is an unfiltered copy of the range list.
                System.Data.DataTable dtDistributionPipeType = dtRangePipeType.Copy();
                dtDistributionPipeType.TableName = "DistributionPipeType";
                _dataTables.Tables.Add(dtDistributionPipeType);

                System.Data.DataTable dtCap = GetCaps().Cast<Element>().ToList().GetElementsData(false);
                dtCap.TableName = "Cap";
                // Same "None" row convention as the head adaptor table, with Index -1.
                DataRow rowCap = dtCap.NewRow();
                rowCap["Index"] = "-1";
                rowCap["FamilyTypeName"] = TranslationUtilities.GetMessageText("globalCaptionNone");
                dtCap.Rows.Add(rowCap);
                _dataTables.Tables.Add(dtCap);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #region Change Distribution Pipes Diameters
        /// <summary>
        /// Returns Failed on every early exit, with a message except when CheckPipeTypeParameters
        /// fails. TransactionGroupName names the transaction and is also passed to the selection
        /// step.
        /// </summary>
        public Autodesk.Revit.UI.Result ChangeDistributionPipesDiameters(string TransactionGroupName)
        {
            string distributionDataPath = "";
            try
            {

                // Any exception while reading the configuration falls to the catch below and
                // reports an error in the configuration data; a null result is reported separately
                // as missing data.
                _ruleParameterSetSet = DeserializeRuleParameterSetSet(null, false);

                if (_ruleParameterSetSet == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoConfigurationData", "No configuration data."), MessageBoxIcon.Error, true, false);
                    return Autodesk.Revit.UI.Result.Failed;
                }

                RuleParameterSet ruleParameterSet = _ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
                string normativeFilePath_Standard = ruleParameterSet.GetRuleParameter(GlobalConstantsSS.Standard_Name).ValueString;
                distributionDataPath = ruleParameterSet.GetRuleParameter(GlobalConstantsSS.StandardDPD_Name).ValueString;

                // The as-cast makes a stored value that is not a PipeType behave like a missing
                // one, caught by the null check below.
                _distributionPipeType = ruleParameterSet.GetValueObject("DistributionPipeType") as PipeType;
                _distributionPipeSplitCoefficient = ruleParameterSet.GetValueDouble1("DistributionPipeSplitCoefficient", -100);
            }
            catch (Exception ex)
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("messageErrorInConfigurationData", "Error in configuration data."), MessageBoxIcon.Error, true, false);
                return Autodesk.Revit.UI.Result.Failed;
            }
            if (_distributionPipeType == null)
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("message034"), MessageBoxIcon.Error, true, false);
                return Autodesk.Revit.UI.Result.Failed;
            }
            // The configured pipe type must come from the document being edited; otherwise the
            // same message as a missing type is shown.
            if (!DocumentUtils.IsActiveUIDocument(_docH.Doc, _distributionPipeType.Document))
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("message034"), MessageBoxIcon.Error, true, false);
                return Autodesk.Revit.UI.Result.Failed;
            }

            if (!CheckPipeTypeParameters(_distributionPipeType))
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            Transaction t1 = null;
            try
            {
                // One transaction spans data manager setup, the tree walk and the model edits, so
                // every failure path below can undo everything with a single rollback.
                t1 = new Transaction(_docH.Doc);
                t1.Start(TransactionGroupName);

                _distributionDM = new DistributionDataManager(_docH.UiApp, distributionDataPath);
                // Init failing rolls back the just-started transaction before reporting.
                if (!_distributionDM.Init())
                {
                    TransactionUtilities.RollBack(t1);
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoConfigForDistributionPipes", "No configuration data for distribution pipes."), MessageBoxIcon.Error, true, false);
                    return Autodesk.Revit.UI.Result.Failed;
                }

                SprinklerWalker spWalker = new SprinklerWalker(null, false);
                // Restricts the user's pick to pipe curves through DistributionPipeFilter.
                spWalker.selectionFilter = new DistributionPipeFilter(new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves }, false);
                XYZ pickedPoint = null;
                // pickedPoint is filled through ref by the selection and used later as the start
                // location on the root element.
                if (spWalker.ShowSelectedElementsSystem(_docH.UiApp, ref pickedPoint, TransactionGroupName, true) == DialogResult.OK)
                {
                    SystemTreeElement rootElement = spWalker.GetRoot();

                    _treeElements = new List<SystemTreeElement>();
                    // Flattens the whole tree into _treeElements.
                    rootElement.CollectElements(ref _treeElements);
                    Level level = rootElement.Element.GetLevelByElementInfoCS();
                    spWalker.DefineContourSprinklersPipingSystemType(rootElement, _treeElements);

                    #region Invisible Point
                    // Invisible-point nodes with no stored points take their origin from their
                    // first child, so such nodes are expected to have at least one child.
                    foreach (SystemTreeElement systemTreeElement in _treeElements.Where(item => item.InvisiblePoint && item.InvisiblePointPoints.IsNullOrEmptyIList()))
                    {
                        systemTreeElement.SetInvisiblePointOrigin(systemTreeElement.Childs[0]);
                    }
                    #endregion

                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.Show(Localization.GetString("messageReadingProject"));
                    DistributionPipeUpdateData distributionData = new DistributionPipeUpdateData(this, _docH);
                    // The start element and picked point must be accepted before the recursive
                    // walk; rejection rolls back and hides progress.
                    if (!distributionData.ProceedStartElement(rootElement, pickedPoint))
                    {
                        TransactionUtilities.RollBack(t1);
                        ProgressUtilities.Hide();
                        MessageBoxUtilities.ShowMessage1("Cannot proceed this distribution pipe.", MessageBoxIcon.Error, true, false);
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                    bool isOk = ProceedDistribution(ref rootElement, ref distributionData);

                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.SetStatus(Localization.GetString("messgeUpdatingProject"));
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.SetComment("");
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.SetProgressMargue(true, true);
                    List<XYZ> SplitPoints = new List<XYZ>();
                    if (isOk)
                    {
                        MideLix.Revit.Extentions.Utilities.ProgressUtilities.ShowCancelButton();
                        // Runs only when the walk succeeded; split points created while writing
                        // are collected into SplitPoints. The cancel button lets the user stop
                        // this longest phase.
                        isOk = distributionData.ProceedData(ref SplitPoints, level, spWalker.ContourPipingSystemType);
                    }
                    // The transaction is closed before error collection and messages, so those
                    // steps never run inside it.
                    if (isOk)
                        TransactionUtilities.Commit(t1);
                    else
                        TransactionUtilities.RollBack(t1);
                    List<XYZ> pointsOfNearHangers = null;
                    // pointsOfNearHangers starts null and is only filled through the ref argument;
                    // a null or empty list counts as no wrong points.
                    AddCommonErrorElements(ref SplitPoints, ref pointsOfNearHangers);
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.SetComment("");
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.HideCancelButton();
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.SetProgressMargue(true, true);
                    MideLix.Revit.Extentions.Utilities.ProgressUtilities.Hide();

                    if (isOk)
                    {
                        if (!(pointsOfNearHangers == null || pointsOfNearHangers.Count == 0))
                        {
                            // A non-empty list turns the result into a warning showing the count,
                            // while the command still returns Succeeded.
                            _commonErrorMessage = string.Format(Localization.GetString("messageWrongPointsFound", "{0} wrong points found."), pointsOfNearHangers.Count.ToString());
                            ShowCommonErrorMessage(false, System.Windows.Forms.MessageBoxIcon.Warning);

                        }
                        else
                            ShowCommonErrorMessage(true);

                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                    else
                    {
                        // A user cancel ends silently, without the common error message.
                        if (!ProgressUtilities.WasTerminatedByUser)
                        {
                            ShowCommonErrorMessage(false);
                        }
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                }
                else
                {
                    // Reached when the selection dialog does not return OK.
                    TransactionUtilities.RollBack(t1);
                    ProgressUtilities.Hide();

                    return Autodesk.Revit.UI.Result.Failed;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached only after an exception inside the transaction block; progress is hidden and
            // the transaction is rolled back.
            ProgressUtilities.Hide();

            TransactionUtilities.RollBack(t1);
            return Autodesk.Revit.UI.Result.Failed;
        }
        /// <summary>
        /// Depth-first, pre-order walk: each node goes to ProceedElement before its children. A
        /// terminate flag skips only that node's subtree and still returns true; for root A with
        /// children B and C, if B sets terminate, B's children are skipped but C is processed. Any
        /// child returning false, or any exception, aborts the whole walk with false.
        /// </summary>
        private bool ProceedDistribution(ref SystemTreeElement systemTreeElement, ref DistributionPipeUpdateData distributionPointsData)
        {
            try
            {
                bool terminate = false;
                distributionPointsData.ProceedElement(systemTreeElement, ref terminate);
                if (terminate)
                {
                    return true;
                }
                foreach (var child in systemTreeElement.Childs)
                {
                    // A local copy is needed because a foreach variable cannot be passed by ref.
                    SystemTreeElement cItem = child;
                    if (!ProceedDistribution(ref cItem, ref distributionPointsData))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// Lays one segment from firstPoint to secondPoint, sized for sprinklerCount, and splits it
        /// when the next count needs a larger size. Example: diameter 25 and next 32, with a split
        /// coefficient of 0.5 and sprinklerCount &gt; 0, give a 25 pipe up to the midpoint, record
        /// the midpoint, then a 32 pipe to secondPoint. With the coefficient at or below 0.01, the
        /// whole segment stays 25; with sprinklerCount 0, the whole segment is 32.
        /// </summary>
        private Autodesk.Revit.UI.Result AddPipe(ref int index, ref double diameter, ref double diameterOld, ref XYZ pp2, ref InsertDataItemRange Range, ref List<XYZ> SplitPoints, PipeType RangePipeType, Dictionary<int, double> standarRange, bool splitRange, double rangePipeSplitCoefficient, int sprinklerCount, int sprinklerCountNext, XYZ firstPoint, XYZ secondPoint, double diameterP, Level level)
        {
            try
            {
                // The raw coefficient is converted first; a non-positive result means no split is
                // wanted.
                double splitCoef = GetRangePipeSplitCoefficientRecelculated(rangePipeSplitCoefficient);
                if (splitCoef <= 0)
                    splitRange = false;

                // index is updated through ref for the caller; a negative diameter means the table
                // has no entry for this count, and the method fails before adding any pipe.
                diameter = GetDiameter(standarRange, ref index, sprinklerCount, false, diameterP);
                if (diameter < 0)
                {
                    return Autodesk.Revit.UI.Result.Failed;
                }
                int indexNext = 0;
                // The next diameter is looked up from a fresh index of 0, independent of the
                // caller's index.
                double diameterNext = GetDiameter(standarRange, ref indexNext, sprinklerCountNext, false, diameterP);
                XYZ p1 = firstPoint;
                pp2 = secondPoint;
                // The 0.0001 tolerance keeps equal sizes with floating-point noise from triggering
                // a split.
                if (diameterNext - diameter > 0.0001)
                {
                    #region Set Diameters if Diameter is Larger
                    diameterOld = diameter;
                    diameter = diameterNext;
                    if (sprinklerCount > 0)
                    {
                        #region Add Range parts
                        if (splitCoef > 0.01)
                        {
                            Line line = LineUtils.NewLineBound(p1, pp2);
                            // Normalized evaluation places the split at fraction splitCoef of the
                            // way from p1 to the original second point.
                            pp2 = line.Evaluate(splitCoef, true);

                            Range.AddPipe(p1, pp2, diameterOld, RangePipeType, InserPipeType.MainPipe, level, true);

                            // The split point becomes the start of the second piece and is
                            // recorded in SplitPoints for the caller.
                            p1 = pp2.CloneXYZ();
                            pp2 = secondPoint;
                            SplitPoints.Add(p1);

                            diameterOld = diameter;
                        }
                        else
                        {
                            // Too small a split coefficient reverts to the smaller size for the
                            // whole segment.
                            diameter = diameterOld;
                        }
                        #endregion
                    }
                    #endregion
                }
                // Adds the last or only piece, from firstPoint or the split point to secondPoint.
                Range.AddPipe(p1, pp2, diameter, RangePipeType, InserPipeType.MainPipe, level, true);

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {

            }
            return Autodesk.Revit.UI.Result.Failed;
        }
        /// <summary>
        /// Moves the walker's start onto the root pipe. The picked point and the first child's
        /// point are projected onto the root curve, giving a direction pp1→pp2. It then chooses the
        /// connector that lies opposite that direction, within 0.1 rad of π, and is nearest to pp1.
        /// The start point is set a third of the way back from that connector along the direction.
        /// </summary>
        private void ChangePickedPoint(ref SprinklerWalker sysWalkerManager, ref XYZ pickedPoint)
        {
            try
            {
                SystemTreeElement element = sysWalkerManager.GetRoot();

                Curve c1 = element.Element.GetLocationCurveCurve();
                XYZ p1 = GetPoint(element.Childs[0]);
                XYZ p2 = pickedPoint;
                XYZ pp1 = c1.GetPointProjected(p2);
                XYZ pp2 = c1.GetPointProjected(p1);
                XYZ vector = pp1.GetVector(pp2);

                // If no connector is opposite, FirstOrDefault yields null and reading orig throws;
                // the catch then leaves the walker's start unchanged, since both assignments come
                // last.
                XYZ p4 = element.Element.GetConnectors().Select(item => new { item, orig = c1.GetPointProjected(item.Origin) }).Select(b => new { b, vect = pp1.GetVector(b.orig) })
                    .Select(b => new { b, angle = vector.AngleTo(b.vect) }).Select(b => new { b, dist = pp1.DistanceTo(b.b.b.orig) })
                    .OrderBy(b => b.dist).Where(b => Math.Abs(Math.PI - b.b.angle) < 0.1).Select(b => new { b.dist, orig = b.b.b.b.orig, angle = b.b.angle, vect = b.b.b.vect, con = b.b.b.b.item }).FirstOrDefault().orig;

                double distance = pp1.DistanceTo(p4);
                // Scales the direction vector by a third of the connector-to-projection distance.
                distance /= 3;

                sysWalkerManager.StartPoint = p4 + (vector * distance);
                sysWalkerManager.StartElement = element.Element;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Answers whether the picked run feeds sprinklers directly: any distribution pipe in the
        /// tree gives false. True only when the root has exactly one child and one of that child's
        /// children is assigned as a sprinkler pipe or is in the sprinklers category. Exceptions
        /// give false.
        /// </summary>
        private bool HaveSprinklerPipe(SystemTreeElement root)
        {
            try
            {
                List<SystemTreeElement> elements = new List<SystemTreeElement>();
                root.CollectElements(ref elements);
                if (elements.Select(item => new { item, isDistr = IsDistributionPipe(item) }).Where(b => b.isDistr).Select(b => b.item).Count() > 0)
                    return false;

                if (root.Childs.Count == 1)
                {
                    foreach (SystemTreeElement item in root.Childs[0].Childs)
                    {
                        if (item.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Sprinkler)
                            return true;
                        if (item.Element != null && item.Element.Category != null)
                            if (item.Element.Category.Id.IntOrLong() == GlobalConstantsCategories.Sprinklers)
                                return true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return false;

        }
        private void GetPipesOnConnectors(SystemTreeElement root)
        {
            List<Connector> connectors = root.Element.GetConnectors();
        }
        #endregion
        #region CorrectPickedPoint
        /// <param name="pickedPoint">ChangedPickedPoint</param>
        /// <param name="p">Pipe</param>
        private void CorrectPickedPoint(ref XYZ pickedPoint, Pipe p, ref XYZ endPoint)
        {
            // endPoint becomes the point on the pipe curve farthest from the picked point. On
            // failure both refs are set to null.
            try
            {
                Curve pipeCurve = p.GetLocationCurveCurve();
                XYZ tempP = pickedPoint;
                endPoint = pipeCurve.GetMostDistantPoint(tempP);

                List<Connector> connectors = p.GetConnectors();
                // Pipes with extra tap connectors move the picked point. Connectors are sorted by
                // descending distance and the second farthest is used; at distances 10, 6 and 2
                // that is the one at 6. The point is stepped from it by 0.1 times the vector from
                // the picked point, then projected back onto the curve.
                if (connectors.Count > 2)
                {
                    List<Connector> connectorsOrder = connectors.Select(item => new { item, dist = tempP.DistanceTo(item.GetConnectorOrigin()) }).OrderByDescending(b => b.dist).Select(b => b.item).ToList();
                    XYZ vector = pickedPoint.GetVector(connectorsOrder[1].Origin);
                    XYZ endPoint2 = connectorsOrder[1].Origin + vector * 0.1;
                    pickedPoint = pipeCurve.GetPointProjected(endPoint2);
                }
            }
            catch (Exception ex)
            {
                pickedPoint = null;
                endPoint = null;
            }
        }
        #endregion
    }
}
