/*
 * Turns ordered pairs of distribution fittings into new pipes in the Revit model, and keeps the
 * rule-parameter configuration behind that work up to date: a chosen normative standard and its
 * DPD and RPD file lists. ProceedDistribution reads a split coefficient and a pipe type from the
 * common rule parameter set. It then walks the pairs, trims existing pipes that lie on each new
 * segment and stretches range pipes that end at right angles to it. Only after every pipe exists
 * does it make the connections and takeoffs, in two final passes. On the configuration side, the
 * DataSet in _dataTables is shared by deserialization and the grid editors. The constructor
 * subscribes to the default configuration controller, whose event rebuilds and re-serializes the
 * rule parameter sets. The grid handlers refill the DPD and RPD choices whenever the main standard
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Ac.Mui;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Utilities;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Normatives;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.StorageClasses;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{    

    public partial class SprinklerManager:IMulticonfigurationController
    {
        public double _distributionPipeSplitCoefficient = -100d;

        /// <summary>
        /// Serialization key read by DeserializePipesDiametersConfigureRuleParameterSet.
        /// </summary>
        private string _serializationName_PipesDiametersConfiguration = "ChangePipesDiametersConfiguration";
        /// <summary>
        /// Folder name handed to the DefaultConfigurationControler created in the constructor.
        /// </summary>
        private string _defaultConfigurationFolder = "DC";
        /// <summary>
        /// Key under which UpdateRuleParameterSetSetData serializes the rule parameter set set.
        /// </summary>
        private string _serializationName = "_SprinklerManagerParameters14";
        private string _multiconfigurationFolder = "SM014";

        /// <summary>
        /// Returns true only when every pair has been processed and the final connection passes
        /// have run. It returns false when the coefficient or pipe type is missing, or when an
        /// exception escapes; model changes already made before a failure are not undone here.
        /// </summary>
        private bool ProceedDistribution(List<DistributionPair> distributionFittings)
        {
            try
            {
                RuleParameterSet rpsCommon = _ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);

                // The -1 default makes a missing parameter fail the negative check below.
                double rangePipeSplitCoefficient = rpsCommon.GetValueDouble1("RangePipeSplitCoefficient", -1);

                if (rangePipeSplitCoefficient < 0)
                {
                    return false;
                }
                
                // The start of each new pipe uses the complement of the range coefficient and the
                // end uses the coefficient itself; for example, 0.25 gives 0.75 for the start
                // point.
                double pipeSplitCoefficient = 1.0-rangePipeSplitCoefficient;

                PipeType preferredPipeType = rpsCommon.GetValueObject("DistributionPipeType") as PipeType;

                if (preferredPipeType is null)
                {
                    return false;
                }

                MepCurveUtils.GetPreferredJunctionType(preferredPipeType);

                var distributions = from item in distributionFittings
                                    select new Triple<Guid, Guid, DistributionPair>(item.Fitting1.invisiblePointId, item.Fitting2.invisiblePointId, item);

                // Keyed by UniqueId of the pipes this call creates, so collector scans for later
                // pairs do not treat them as existing pipes to cut.
                Dictionary<string, Pipe> dictionaryChangedPipes = new Dictionary<string, Pipe>();
                // Range pipes stretched onto a new distribution line; each one gets a takeoff at
                // its stretched end after the main loop.
                List<PointAndElements> paeStretchedPipes = new List<PointAndElements>();
                // Connection data for each new pipe, paired with the one trimmed pipe when there
                // is exactly one; consumed after the main loop.
                List<PointAndElements> paeIntermPipes = new List<PointAndElements>();

                // UniqueId of the last pair's second fitting; it stays empty for an empty list
                // because Last throws and the catch swallows it. The element with this id is never
                // deleted below.
                string lastId = "";
                try
                {
                    lastId = distributionFittings.Last().Fitting2.Element.UniqueId;
                }
                catch
                {

                }

                foreach (DistributionPair item in distributionFittings)
                {
                    Guid ipid =item.Fitting2.invisiblePointId;

                    // Finds the pairs that start where this pair ends. The default Guid is
                    // excluded so that pairs without an invisible point do not chain to each
                    // other.
                    var distributionsAux = (from item2 in distributionFittings
                                            where item2.Fitting1.invisiblePointId == ipid && item2.Fitting1.invisiblePointId != default(Guid)
                                            select new ItemAndFitting<DistributionPair, SystemTreeElement>(item2, item2.Fitting2)).ToList();

                    if (distributionsAux is not null)
                    {
                        // A pair with no follower and no invisible point of its own produces no
                        // pipe.
                        if (distributionsAux.Count == 0)
                        {
                            if (item.Fitting2.invisiblePointId == default(Guid))
                            {
                                continue;
                            }
                        }

                        XYZ pi = null;
                        XYZ pf = null;

                        DistributionPointsDataItem ddi2 = item.Fitting2.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem;
                        DistributionPointsDataItem ddi1 = item.Fitting1.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem;

                        pi = GetPoint(ddi2.Point, ddi1,pipeSplitCoefficient);

                        // With exactly one follower, the end point is placed toward that follower
                        // using the range coefficient. With none or several, it is the connector
                        // on the second fitting's element nearest to the start point.
                        if (distributionsAux.Count == 1)
                        {
                            DistributionPointsDataItem ddi3= distributionsAux[0].Fitting2.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem;
                            
                            pf = GetPoint( ddi2.Point, ddi3, rangePipeSplitCoefficient);
                        }
                        else
                        {
                            pf = ConnectorUtils.GetConnectorNearest(item.Fitting2.Element, pi).Origin;
                        }

                        XYZ pv = VectorUtils.GetVector(pi, pf);

                        Line il = LineUtils.NewLineBound(pi, pf);

                        // This unbound copy is used only to project range-pipe ends onto the
                        // infinite line through the new segment.
                        Line il2 = (il.Clone() as Line);

                        il2.MakeUnbound();

                        // The bounding box of pi and pf only narrows the candidates; the on-curve
                        // test below decides which pipes count.
                        FilteredElementCollector tempCollector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(_docH.Doc, pi, pf, true);
                        tempCollector.OfCategory(BuiltInCategory.OST_PipeCurves);

                        List<Element> disconnectedElements = new List<Element>();
                        List<Pipe> intermediaryElements = new List<Pipe>();

                        foreach (Element item3 in tempCollector)
                        {
                            if (item3 is Pipe item5)
                            {
                                try
                                {
                                    // Pipes created earlier in this call and range pipes are
                                    // excluded here; range pipes are handled through the
                                    // disconnected elements instead.
                                    if (dictionaryChangedPipes.ContainsKey(item5.UniqueId) || IsRangePipe(item5))
                                    {
                                        continue;
                                    }

                                    Curve temp = LocationUtils.GetLocationCurveCurve(item5);

                                    // A pipe counts as intermediary if either of its ends lies on
                                    // the new segment or either segment end lies on the pipe,
                                    // within 0.001. An exception on one pipe only skips that pipe.
                                    if (CurveUtils.IsOnCurve(il, temp.GetEndPoint(0), 0.001) || CurveUtils.IsOnCurve(il, temp.GetEndPoint(1), 0.001) || CurveUtils.IsOnCurve(temp, il.GetEndPoint(0), 0.001) || CurveUtils.IsOnCurve(temp, il.GetEndPoint(1), 0.001))
                                    {
                                        intermediaryElements.Add(item5);
                                        // The elements disconnected at pi are kept so they can be
                                        // tested for deletion below.
                                        foreach (Element item4 in ConnectorUtils.DisconnectElements(pi, pv, item5))
                                        {
                                            disconnectedElements.Add(item4);
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }

                        List<Pipe> changedPipes = new List<Pipe>();

                        foreach (Pipe item4 in intermediaryElements)
                        {
                            Line curve = LocationUtils.GetLocationCurveCurve(item4) as Line;

                            // A non-zero angle means end 0 is not along pv from pi, so the pipe is
                            // relocated to run from pi to that end. If end 0 is along pv, end 1 is
                            // tried instead; if both are, the pipe is left as it is and not
                            // counted. Regenerating after each move lets later geometry queries
                            // see the new location.
                            if (Math.Abs(AngleUtils.GetAngle(pv, VectorUtils.GetVector(pi, curve.GetEndPoint(0)), -1)) > 0.001)
                            {
                                ChangeLocationLine(item4, pi, curve.GetEndPoint(0));
                                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                                changedPipes.Add(item4);
                            }
                            else if (Math.Abs(AngleUtils.GetAngle(pv, VectorUtils.GetVector(pi, curve.GetEndPoint(1)), -1)) > 0.001)
                            {
                                ChangeLocationLine(item4, pi, curve.GetEndPoint(1));
                                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                                changedPipes.Add(item4);
                            }

                            // This block sits inside the loop over intermediary pipes, so it runs
                            // over the same disconnected list once for each of those pipes.
                            if (disconnectedElements != null && disconnectedElements.Count >0)
                            {
                                foreach (Element item3 in disconnectedElements)
                                {
                                    try
                                    {
                                        if (item3.UniqueId == lastId)
                                        {
                                            continue;
                                        }

                                        foreach (Element item6 in ConnectorUtils.GetConnectedElements(item3))
                                        {
                                            Pipe pipe = item6 as Pipe;

                                            if (IsRangePipe(pipe))
                                            {
                                                var temp2 = LocationUtils.GetPointsTessellatedOfLocationLine(pipe);

                                                // Only pipes whose location tessellates to exactly
                                                // two points are considered.
                                                if (temp2 is not null && temp2.Count == 2)
                                                {
                                                    var temp3 = ProjectionUtils.GetPointProjected(il2, temp2[0]);

                                                    // When both ends project to the same point, the
                                                    // range pipe is perpendicular to the new line. For a
                                                    // line along X, a range pipe from (5,2,0) to (5,4,0)
                                                    // projects to (5,0,0) at both ends. The disconnected
                                                    // element is then deleted and the range pipe is
                                                    // stretched to that point, with a regeneration after
                                                    // each step.
                                                    if (temp3.DistanceTo(ProjectionUtils.GetPointProjected(il2, temp2[1])) < 0.001)
                                                    {
                                                        DocumentUtils.DeleteElement(item3);
                                                        DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                                                        MepCurveUtils.StrechPipe(pipe, temp3);

                                                        DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                                                        paeStretchedPipes.Add(new PointAndElements(temp3,pipe));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                        }

                        // Without a level, no pipe is created for this pair and nothing is queued
                        // for connection.
                        Level level = LevelUtils.GetLevel(item.Fitting2.Element);

                        if (level is not null)
                        {
                            // The pipe type comes from configuration; the system type and diameter
                            // come from the second fitting's distribution data.
                            Pipe pipeOut = MepCurveUtils.NewPipe(
                                preferredPipeType,
                                level.Id,
                                MepSystemUtils.GetSystemTypeId(ddi2.Pipe),
                                pi,
                                pf,
                                ddi2.Diameter);

                            if (pipeOut is not null)
                            {
                                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                                dictionaryChangedPipes.Add(pipeOut.UniqueId, pipeOut);

                                // Exactly one trimmed pipe gives a pair to join directly;
                                // otherwise only the new pipe is queued, to be connected at a
                                // point.
                                if (changedPipes.Count == 1)
                                {
                                    AddDistributionPointData(ref paeIntermPipes,pipeOut, changedPipes[0]);
                                }
                                else
                                {
                                    AddDistributionPointData(ref paeIntermPipes, pipeOut, null);
                                }
                            }
                        }
                    }
                }


                // Connections are deferred until all pipes exist. Two queued elements are joined
                // to each other, one is connected at its stored point, and any other count is
                // ignored.
                foreach (var item in paeIntermPipes)
                {
                    if(item.Elements.Count == 2)
                    {
                        ConnectElements(item.Elements[0],item.Elements[1]);
                    }
                    else if (item.Elements.Count == 1)
                    {
                        ConnectorUtils.ConnectAtPoint(_docH.Doc, item.Point);
                    }
                }

                // The pipe returned through pipetemp is not used.
                foreach (var item in paeStretchedPipes)
                {
                    Pipe pipetemp = null;
                    NewTakeoffFittings(_docH.Doc,item.Point ,ref pipetemp);
                }

                return true;
            }
            catch (Exception)
            {
            }

            // This line is reached only when an exception was caught above.
            return false;
        }

        /// <summary>
        /// Looks for a connector on the range element whose single connected element is not the
        /// distribution fitting, then builds the line tree downstream of that connector. The start
        /// point is returned through startPoint and the collected tree elements through stes.
        /// </summary>
        private SystemTreeElement GetRangeData(SystemTreeElement treeElement, SystemTreeElement distributionFitting, ref XYZ startPoint, ref List<SystemTreeElement> stes)
        {
            try
            {
                Connector connectorWhithOutPoint = null;

                // The first connector with zero or several connected elements ends the search with
                // null, even if a later connector would qualify.
                foreach (Connector item in treeElement.Element.GetConnectors())
                {
                    List<Element> temp = item.GetConnectedElements();

                    if (temp is not null && temp.Count == 1)
                    {
                        if (distributionFitting.Element is not null)
                        {
                            if (distributionFitting.Element.UniqueId == temp[0].UniqueId)
                            {
                                continue;
                            }
                        }

                        connectorWhithOutPoint = item;
                        break;
                    }
                    else
                    {
                        return null;
                    }
                }

                // If every connector leads to the distribution fitting, none is chosen and this
                // dereference throws; the catch then returns null and startPoint keeps its old
                // value.
                startPoint = connectorWhithOutPoint.Origin;

                /* Create list of downstream elements from the line pipe element */

                AdditionalDataManager aam = new AdditionalDataManager( new SystemManager().BuildLineTree(connectorWhithOutPoint),_docH.UiApp);

                // Additional data must be collected before the root is read.
                aam.CollectAdditionalData();

                SystemTreeElement root = aam.GetSystemRoot;

                // The caller's list is replaced, not appended to.
                stes = new List<SystemTreeElement>();
                root.CollectElements(ref stes);

                return root;
            }
            catch (Exception)
            {
            }
            return null;
        }
        private void ProceedRangePipeSided2(ref SystemTreeElement treeElement)
        {
            if (treeElement.Childs is not null && treeElement.Childs.Count > 0)
            {
                foreach (var item2 in treeElement.Childs)
                {
                    SystemTreeElement item = item2;

                    ProceedRangePipeSided2(ref item);
                }
            }
        }

        /// <summary>
        /// When the form opens, the value-changed logic is replayed for the main standard row so
        /// the DPD and RPD lists match the stored standard. Each row's saved ValueString is then
        /// written back into its Value cell.
        /// </summary>
        private void _formConfigure_Shown(object sender, EventArgs e)
        {
            try
            {
                FormExtendedRuleParameters form = sender as FormExtendedRuleParameters;

                if (form is not null)
                {
                    DataGridView dgv = form.dgData;
                    int rowIndex = GetRowIndex(dgv, GlobalConstantsSS.StandardMain_Name);

                    // Only the row index matters to the handler; a null CurrentCell throws here
                    // and the catch skips the rest.
                    DataGridViewCellEventArgs dataGridViewCellEventArgs =
                        new DataGridViewCellEventArgs(dgv.CurrentCell.ColumnIndex, rowIndex);

                    dataGridConfigure_CellValueChanged(dgv, dataGridViewCellEventArgs);

                    rowIndex = GetRowIndex(dgv, "DPD");
                    DataGridViewRow row2 = dgv.Rows[rowIndex];

                    RuleParameter rp = row2.Cells["RuleParameter"].Value as RuleParameter;

                    row2.Cells["Value"].Value = rp.ValueString;

                    rowIndex = GetRowIndex(dgv, "RPD");
                    DataGridViewRow row3 = dgv.Rows[rowIndex];

                    rp = row3.Cells["RuleParameter"].Value as RuleParameter;

                    row3.Cells["Value"].Value = rp.ValueString;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reacts only to edits of the main standard row inside a FormExtendedRuleParameters, and
        /// rebuilds the DPD and RPD combo sources to match the chosen standard.
        /// </summary>
        private void dataGridConfigure_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;

                if (dgv is not null)
                {
                    DataGridViewRow row = dgv.Rows[e.RowIndex];

                    RuleParameter rp = row.Cells["RuleParameter"].Value as RuleParameter;

                    if (rp is not null && rp.Name == GlobalConstantsSS.StandardMain_Name)
                    {
                        try
                        {
                            // Find the parent Form
                            System.Windows.Forms.Form parentForm = dgv.FindForm();

                            // Check if the parent is is FormConfigure
                            if (parentForm is FormExtendedRuleParameters)
                            {
                                String text = DgvUtils.GetDataGridViewComboBoxCellValueAsString(row, "Value");

                                // With no standard chosen, both lists are loaded from the library
                                // root with no preselected value.
                                if (text == "")
                                {
                                    NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, text);
                                    DataTable dt = nd.GetNormativeFilesDataTable(true, true);
                                    dt.TableName = "DPD";
                                    RuleParameterSet.SetDataSource(dgv, "DPD", dt, "", "Name", "FullPath");

                                    DataTable dt2 = nd.GetNormativeFilesDataTable(true, true);
                                    dt2.TableName = "RPD";
                                    RuleParameterSet.SetDataSource(dgv, "RPD", dt2, "", "Name", "FullPath");
                                }
                                else
                                {
                                    // The current DPD and RPD values are read before their sources
                                    // are replaced and are passed back as the selection. For a
                                    // standard folder named A, the lists come from A\DPD and
                                    // A\RPD.
                                    int rowIndex = GetRowIndex(dgv, "DPD");

                                    String text2 = dgv.Rows[rowIndex].Cells["Value"].Value.ToString();

                                    NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, Path.Combine(text, "DPD"));
                                    DataTable dt = nd.GetNormativeFilesDataTable(true, false);
                                    dt.TableName = "DPD";
                                    RuleParameterSet.SetDataSource(dgv, "DPD", dt, text2, "Name", "FullPath");

                                    rowIndex = GetRowIndex(dgv, "RPD");

                                    text2 = dgv.Rows[rowIndex].Cells["Value"].Value.ToString();
                                    nd = new NormativeData(_docH.UiApp, _libraryLocation, Path.Combine(text, "RPD"));
                                    dt = nd.GetNormativeFilesDataTable(true, false);
                                    dt.TableName = "RPD";
                                    RuleParameterSet.SetDataSource(dgv, "RPD", dt, text2, "Name", "FullPath");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses whatever tables _dataTables holds at call time as lookup sources; returns null if
        /// deserialization throws.
        /// </summary>
        private RuleParameterSet DeserializePipesDiametersConfigureRuleParameterSet()
        {
            try
            {
                return RuleParameterSet.Deserialize(_serializationName_PipesDiametersConfiguration, null, _dataTables, _docH.Doc);
            }
            catch (Exception)
            {
            }
            return null;

        }

        /// <summary>
        /// Replaces _dataTables with three tables: the standard folders under StandardMain_Name,
        /// plus DPD and RPD file lists. All three come from the Connect2DistributionNormatives
        /// folder. An exception part way through leaves the set partly filled.
        /// </summary>
        private void SetPipesDiametersConfigureDataTables()
        {
            try
            {
                _dataTables = new DataSet();

               NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, GlobalConstantsSS.Connect2DistributionNormatives_FolderName);
               DataTable dt = nd.GetNormativeFoldersDataTable(true);
               dt.TableName = GlobalConstantsSS.StandardMain_Name;
               _dataTables.Tables.Add(dt);

               DataTable dt2 = nd.GetNormativeFilesDataTable(true, true);
               // These table names match the row names looked up by the grid handlers.
               dt2.TableName = "DPD";
               _dataTables.Tables.Add(dt2);

               DataTable dt3 = nd.GetNormativeFilesDataTable(true, true);
               dt3.TableName = "RPD";
               _dataTables.Tables.Add(dt3);
            }
            catch (Exception)
            {
            }
        }

        public SprinklerManager(UIApplication uiApp, string libraryLocation, string transactionName)
        {
            _libraryLocation = libraryLocation;
            _transactionName = transactionName;

            _docH = new MideLix.ElementExtentions.DocumentContainer(uiApp, false, true);

            _defaultConfigurationControler = new DefaultConfigurationControler(this, _defaultConfigurationFolder);
            // Each default-configuration event reloads the rule parameters and serializes them.
            _defaultConfigurationControler.ExternalEventHandler += _defaultConfigurationControler_ExternalEventHandler;
        }

        private void _defaultConfigurationControler_ExternalEventHandler(object sender, EventArgs e)
        {
            UpdateRuleParameterSetSetData(true);
        }

        /// <summary>
        /// The order matters. Tables are built first, then the set is deserialized, then the
        /// standard list is refreshed before its chosen name is read. The RPD and DPD lists are
        /// then built from that name. Serialization happens only when requested.
        /// </summary>
        private void UpdateRuleParameterSetSetData(bool serialize)
        {
            try
            {

                SetDataTables();

                _ruleParameterSetSet = DeserializeRuleParameterSetSet(null, false);

                if (_ruleParameterSetSet is not null)
                {
                    RuleParameterSet rpsCommon = _ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);


                    if (rpsCommon is not null)
                    {
                        rpsCommon.UpdateRuleParameterDataSource(GlobalConstantsSS.StandardMain_Name, Localization.GetString("labelStandard"));
                        string normativeName = rpsCommon.GetValueString(GlobalConstantsSS.StandardMain_Name);

                        UpdateRuleParameterDataSource(rpsCommon,
                                                      GlobalConstantsSS.Standard_Name,
                                                      Localization.GetString("labelStandardRPD"),
                                                      normativeName,
                                                      "RPD");

                        UpdateRuleParameterDataSource(rpsCommon,
                                                      GlobalConstantsSS.StandardDPD_Name,
                                                      Localization.GetString("labelStandardDPD"),
                                                      normativeName,
                                                      "DPD");

                        if (serialize)
                        {
                            _ruleParameterSetSet.Serialize(_serializationName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds one rule parameter's choices from the files in
        /// normativeFolder\normativeSubFolder, and stores the table under the parameter's name.
        /// Exceptions are not caught here; they reach the caller's catch, which also skips
        /// serialization.
        /// </summary>
        private void UpdateRuleParameterDataSource(RuleParameterSet rps, string name, string caption,string normativeFolder, string normativeSubFolder)
        {
            RuleParameter rp = rps.GetRuleParameter(name);

            NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, Path.Combine(normativeFolder, normativeSubFolder));

            DataTable dt = nd.GetNormativeFilesDataTable(true, false);
            dt.TableName = name;

            // Table names in a DataSet must be unique, so the old table is removed before the new
            // one is added. Remove throws if no table of that name exists.
            _dataTables.Tables.Remove(name);
            _dataTables.Tables.Add(dt);
            // The rule parameter is pointed at the new table before its caption and data source
            // are refreshed.
            rp.DataSource.DataTable = dt;
            rps.UpdateRuleParameterDataSource(name, caption);
        }


    }
}
