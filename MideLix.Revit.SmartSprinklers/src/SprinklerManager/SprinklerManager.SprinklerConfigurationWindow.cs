/*
 * Handles the sprinkler-manager steps that pick elements, read a configuration stored on a
 * sprinkler, and show the rule-parameter form. ReadSprinklerConfiguration reads an
 * extensible-storage string from a picked sprinkler and deserializes it twice: first to
 * ElementData, then to a RuleParameterSetSet. It rejects the set through IsOld and otherwise hands
 * it to SetParametersDefault. That method either applies the values silently or shows
 * FormRuleParameterSetSet in a loop that rebuilds the form whenever it exits as Restarted. The
 * form's Shown and CellEndEdit handlers locate rows through GetRowIndex. GetRangeVector and
 * ProceedSelectedElemnts prepare geometry and a sprinkler/pipe selection.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using System.Drawing;
using Ac.Mui;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using MideLix.Geometry;
using MideLix.Licensing;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Revit.UnitUtilities;
using MideLix.Utilities.Extensions;
using System.ComponentModel;
using MideLix.Revit.Extentions.Utilities;
using System.Drawing.Drawing2D;
using Autodesk.Revit.UI;
using MideLix.ElementUtils.SelectionFilter;
using Autodesk.Revit.DB.Structure;
using UI = Autodesk.Revit.UI;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// обчислює трансформ прямої від спринклера на головку СС
        /// повертає null - якщо обчислити не вийшло 
        /// </summary>
        private XYZ GetRangeVector(Pipe pipe, FamilyInstance sprinkler)
        {
            // Any failure ends in the catch and yields null, for example when the location curve
            // is not a Line and the cast leaves line null.
            try
            {
                Line line = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                XYZ locPStart = CurveUtils.GetEndPoint(line, 0);
                XYZ locPEnd = CurveUtils.GetEndPoint(line, 1);

                XYZ locP = LocationUtils.GetLocationPointPoint(sprinkler);
                // Both pipe ends are moved to the sprinkler's elevation, so the projection happens
                // in the horizontal plane through the sprinkler and a sloped pipe still gives a
                // level vector.
                XYZ pipeP1 = new XYZ(locPStart.X, locPStart.Y, locP.Z);
                XYZ pipeP2 = new XYZ(locPEnd.X, locPEnd.Y, locP.Z);
                XYZ pipeVector = pipeP1.GetVector(pipeP2);
                // The line is unbound, so the projected point may lie beyond the pipe's actual
                // ends.
                Line project = LineUtils.NewLineUnbound(pipeP1, pipeVector);
                XYZ p = ProjectionUtils.GetPointProjected(project, locP);
                // A sprinkler lying on the pipe's plan line (within 0.001 internal units) has no
                // direction, so null is returned instead of normalizing a zero vector.
                if (Math.Abs(p.DistanceTo(locP)) < 0.001)
                    return null;
                // The vector points from the sprinkler toward the pipe. For example, a sprinkler
                // at (5,3,z) and a pipe along the X axis at y=0 give p=(5,0,z) and the vector
                // (0,-1,0).
                XYZ vector = (p - locP).Normalize();
                return vector;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns true only when at least one sprinkler and a pipe are set on exit. The sprinklers
        /// list is always replaced with a new list, while a non-null pipe from the caller is kept.
        /// </summary>
        private bool ProceedSelectedElemnts(List<Element> elements,
            ref List<FamilyInstance> sprinklers, ref Pipe pipe, ref SpatialElement room)
        {
            try
            {
                sprinklers = null;
                sprinklers = new List<FamilyInstance>();
                foreach (var item in elements)
                {
                    FamilyInstance item_ = item as FamilyInstance;
                    if (item_ != null)
                    {
                        // The category is compared by its id cast to BuiltInCategory; instances of
                        // any other category in the selection are ignored.
                        BuiltInCategory bic_ = (BuiltInCategory)item_.Category.Id.IntOrLong();
                        if (bic_ == BuiltInCategory.OST_Sprinklers)
                        {
                            sprinklers.Add(item_);
                        }
                    }
                }
                // If the selection contained no sprinklers, the user is asked to pick one;
                // cancelling leaves the list empty and the method returns false.
                if (sprinklers.Count == 0)
                {
                    SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                    FamilyInstance sfamilyInstance = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp,
                        UI.Selection.ObjectType.Element, new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[]
                        { BuiltInCategory.OST_Sprinklers }),
                        Ac.Mui.Localization.GetString("messageSelectSprinkler")) as FamilyInstance;
                    if (sfamilyInstance != null)
                    {
                        sprinklers.Add(sfamilyInstance);
                    }
                }
                if (sprinklers.Count == 0)
                {
                    return false;
                }
                try
                {
                    // Sprinklers are grouped by the UniqueId of their space, with a null key for
                    // those without one, and only groups holding exactly one sprinkler are kept.
                    // For example, A and B in space S1 plus C in S2 leave only the S2 group with
                    // C. Its space is looked up in the document.
                    var v = sprinklers.Select(item => new
                    {
                        item,
                        space = item.GetSpace()
                    }).Select(b => new { b, spaceUid = b.space == null ? null : b.space.UniqueId })
                    .GroupBy(_ => _.spaceUid, _ => _.b.item).Select(g => new
                    {
                        g,
                        count = g.Count()
                    }).Where(b => b.count == 1).
                    OrderBy(b => b.count).Select(b => new
                    {
                        b.count,
                        spaceUid = b.g.Key,
                        g = b.g,
                        space = CollectorUtils.GetElement(_docH.Doc, b.g.Key) as Space,
                        firstSprinkler =
                        b.g.Select(x => x).FirstOrDefault()
                    });

                    // GroupBy reads the whole sprinklers list when the first group is requested.
                    // Removing and adding sprinklers inside this loop therefore does not disturb
                    // the enumeration.
                    foreach (var item2 in v)
                    {
                        try
                        {
                            // A lone sprinkler whose space resolves is replaced by every sprinkler
                            // GetAllSprinklers returns for that space. Removing it first keeps it
                            // from being listed twice if that result contains it. Sprinklers
                            // without a space stay as selected.
                            if (item2.space != null)
                            {
                                sprinklers.Remove(item2.firstSprinkler);
                                List<SpatialElement> spatialElementList = new List<SpatialElement>();
                                spatialElementList.Add(item2.space);
                                foreach (var item in GetAllSprinklers(spatialElementList))
                                {
                                    sprinklers.Add(item);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                // Only when the caller gave no pipe is the user prompted to pick one from the pipe
                // category.
                if (pipe == null)
                {
                    SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                    var pipe_ = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp,
                        UI.Selection.ObjectType.Element, new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[]
                        { BuiltInCategory.OST_PipeCurves }),
                        Ac.Mui.Localization.GetString("messageSelectPipe"));
                    pipe = pipe_ as Pipe;
                }
                if (pipe == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Each failed step shows the same localized error and returns Cancelled. Cancelling the
        /// sprinkler pick also returns Cancelled, without a message.
        /// </summary>
        public UI.Result ReadSprinklerConfiguration()
        {
            MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter ecf = new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[]
                        { BuiltInCategory.OST_Sprinklers }, true);
            FamilyInstance sprinkler = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp,
                UI.Selection.ObjectType.Element, ecf, Ac.Mui.Localization.GetString("messageSelectSprinkler")) as FamilyInstance;
            if (sprinkler != null)
            {
                Schema schema = GetOrCreateSchema(_docH.Doc, false);
                // Without a schema there is no stored entity to read from the sprinkler.
                if (schema == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"),
                            MessageBoxIcon.Error);
                    return UI.Result.Cancelled;
                }
                string configurationDataString = SchemaUtils.GetEntityValueString(schema, sprinkler, GlobalConstantsSS.ElementData_FieldName);
                if (string.IsNullOrEmpty(configurationDataString))
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"),
                            MessageBoxIcon.Error);
                    return UI.Result.Cancelled;
                }
                ElementData elementData = ElementData.Deserialize(configurationDataString);
                if (elementData == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"),
                            MessageBoxIcon.Error);
                    return UI.Result.Cancelled;
                }
                // AdditionalData holds the serialized rule parameter sets. Data that IsOld flags
                // as lacking the expected parameters is refused instead of being shown.
                RuleParameterSetSet ruleParameterSetSet0 = RuleParameterSetSet.Deserialize(elementData.AdditionalData);
                if (IsOld(ruleParameterSetSet0))
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotLoadConfigurationData"),
                            MessageBoxIcon.Error);
                    return UI.Result.Cancelled;
                }
                // The set passed on is non-null, so the first pass of SetParametersDefault uses it
                // directly instead of reloading the current data.
                ruleParameterSetSet0 = DeserializeRuleParameterSetSet(ruleParameterSetSet0, false);
                return SetParametersDefault(true, ruleParameterSetSet0);
            }
            return UI.Result.Cancelled;
        }
        /// <summary>
        /// Returns false only when the Common set exists, it contains the StandardMain parameter,
        /// and it contains a RangePipeConnectionType parameter marked Hidden. Any missing piece, or
        /// an exception such as a null input set, counts as old.
        /// </summary>
        private bool IsOld(RuleParameterSetSet ruleParameterSetSet)
        {
            try
            {
                RuleParameterSet ruleParameterSet = ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
                if (ruleParameterSet == null)
                {
                    return true;
                }
                if (ruleParameterSet.GetRuleParameter(GlobalConstantsSS.StandardMain_Name) == null)
                {
                    return true;
                }
                RuleParameter rpH = ruleParameterSet.GetRuleParameter("RangePipeConnectionType");
                if (rpH == null)
                {
                    return true;
                }
                if (!rpH.Hidden)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// With no set supplied, the data tables are prepared and every pass rebuilds the set from
        /// current data. A supplied set is used for the first pass only. With showForm false the
        /// values are applied without any UI and Succeeded is returned.
        /// </summary>
        public UI.Result SetParametersDefault(bool showForm = true, MideLix.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSetSet ruleParameterSetSet = null)
        {
            try
            {
                System.Drawing.Point locationPrev=new System.Drawing.Point(0,0);
                bool isFirst=false;
                bool reload = ruleParameterSetSet == null;
                if (reload)
                {
                    SetDataTables();
                }
                // The loop repeats only after the default controller has written defaults or after
                // the form exits as Restarted. Every other path returns.
                while (true)
                {
                    if (reload)
                    {
                        UpdateRuleParameterSetSetData(true);
                        ruleParameterSetSet = DeserializeRuleParameterSetSet(null, false);
                        // When nothing can be deserialized, the default controller gets exactly
                        // one chance to write defaults and the pass is retried; isFirst blocks a
                        // second try. After that, or with no controller, a fresh "Default" set is
                        // built.
                        if (ruleParameterSetSet == null)
                        {
                            if (!isFirst && _defaultConfigurationControler!=null)
                            {
                                isFirst=true;
                                _defaultConfigurationControler.SetDefault();
                                continue;
                            }
                            else
                            {
                                ruleParameterSetSet = InitDefault("Default");
                            }
                        }
                    }
                    // From here on every pass reloads, so a caller's set never survives a restart.
                    reload = true;

                    if (!showForm)
                    {
                        UpdateGlobalVariables(ruleParameterSetSet, false, "Default", false);
                        return UI.Result.Succeeded;
                    }

                    // A new form is built on each pass. The handlers below are therefore attached
                    // to that instance only and do not accumulate across restarts.
                    _formRuleParameterSetSet = new FormRuleParameterSetSet(_transactionName, ruleParameterSetSet, _docH.Doc);
                    _formRuleParameterSetSet.controlMulticonfiguration.Init(_multiconfigurationFolder, "",
                        _serializationName, this);
                    _formRuleParameterSetSet.controlMulticonfiguration.FormGetValue_Width = 350;
                    _formRuleParameterSetSet.controlMulticonfiguration.FormGetValue_tbValue_Width = 300;

                    // The X>0 test skips the initial (0,0) value, so only a location saved on
                    // restart is restored.
                    if (locationPrev.X > 0)
                    {
                        _formRuleParameterSetSet.PrevLocation = locationPrev;
                    }

                    // The first two rows of the parameter-set layout are kept small, and the third
                    // grid gets a fixed height within the 650x850 form.
                    _formRuleParameterSetSet.tableLayoutPanelParameterSets.RowStyles[0].Height = 11;
                    _formRuleParameterSetSet.tableLayoutPanelParameterSets.RowStyles[1].Height = 11;
                    _formRuleParameterSetSet.ruleParameterSetControl2.Height = 300;

                    _formRuleParameterSetSet.Height = 850;
                    _formRuleParameterSetSet.Width = 650;

                    ToolTip toolTip1 = new ToolTip();
                    toolTip1.SetToolTip(_formRuleParameterSetSet.ruleParameterSetControl0.pictureBoxGroupImage, "Double click to change.");
                    toolTip1.SetToolTip(_formRuleParameterSetSet.ruleParameterSetControl1.pictureBoxGroupImage, "Double click to change.");
                    _formRuleParameterSetSet.ruleParameterSetControl0.ExternalGroupImageDoubleClick +=
                        new EventHandler(PictureBoxGroupImage_DoubleClick);
                    _formRuleParameterSetSet.ruleParameterSetControl1.ExternalGroupImageDoubleClick +=
                        new EventHandler(PictureBoxGroupImage_DoubleClick);
                    _formRuleParameterSetSet.ruleParameterSetControl0.dataGrid.CellValueChanged +=
                        new DataGridViewCellEventHandler(dataGrid_CellValueChanged2);
                    _formRuleParameterSetSet.ruleParameterSetControl1.dataGrid.CellValueChanged +=
                        new DataGridViewCellEventHandler(dataGrid_CellValueChanged2);
                    _formRuleParameterSetSet.ruleParameterSetControl0.dataGrid.CellEndEdit +=
                        new DataGridViewCellEventHandler(dataGrid_CellEndEdit);
                    _formRuleParameterSetSet.ruleParameterSetControl1.dataGrid.CellEndEdit +=
                        new DataGridViewCellEventHandler(dataGrid_CellEndEdit);
                    _formRuleParameterSetSet.ruleParameterSetControl2.dataGrid.CellValueChanged +=
                        new DataGridViewCellEventHandler(dataGrid_CellValueChanged2);
                    // The Shown handler runs the cell-changed logic for key rows once the grids
                    // exist, before the user edits anything.
                    _formRuleParameterSetSet.Shown+=new EventHandler(_formRuleParameterSetSet_Shown);
                    _formRuleParameterSetSet.SetControlMulticonfigurationWidth(85);

                    //showForm---------------------------
                    _formRuleParameterSetSet.ShowDialog();
                    // On a restart the window position is kept, the form is dropped, and the loop
                    // shows a new form built from reloaded data.
                    if (_formRuleParameterSetSet.ExitCode == FormExitCodes.Restarted)
                    {
                        locationPrev=_formRuleParameterSetSet.Location;
                        _formRuleParameterSetSet=null;
                        continue;
                    }
                    if (_formRuleParameterSetSet.DialogResult == DialogResult.OK)
                    {
                        // For split type "D" the distance is taken from the coefficient, read as a
                        // document length and converted to API units. For example, in a document
                        // shown in millimetres a coefficient of 3000 becomes about 9.84 feet.
                        var ruleParameterSet = ruleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
                        if(ruleParameterSet.GetValueString("RangePipeSplitType")=="D")
                        {
                            ruleParameterSet.GetRuleParameter("RangePipeSplitDistance").ValueDouble=
                                ruleParameterSet.GetRuleParameter("RangePipeSplitCoefficient").ValueDouble.
                                Document_Length_DUT_ToApi(_docH.Doc);
                        }
                        if (ruleParameterSet.GetValueString("DistributionPipeSplitType") == "D")
                        {
                            ruleParameterSet.GetRuleParameter("DistributionPipeSplitDistance").ValueDouble =
                                ruleParameterSet.GetRuleParameter("DistributionPipeSplitCoefficient").ValueDouble.
                                Document_Length_DUT_ToApi(_docH.Doc);
                        }
                        UpdateGlobalVariables(_formRuleParameterSetSet.RuleParameterSetSet, false, "Default", true);
                        return UI.Result.Succeeded;
                    }
                    else
                    {
                        // Any other dialog result cancels without applying values.
                        return UI.Result.Cancelled;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception during loading or display also ends as Cancelled.
            return UI.Result.Cancelled;
        }
        /// <summary>
        /// Runs dataGrid_CellValueChanged2 for the SprinklerPipeType row and then the StandardMain
        /// row of the third grid, using the current cell's column. If the grid has no current cell,
        /// the exception is swallowed and neither update runs. A missing row is passed as index -1.
        /// </summary>
        private void _formRuleParameterSetSet_Shown(object sender, EventArgs e)
        {
            try
            {
                FormRuleParameterSetSet form_ = sender as FormRuleParameterSetSet;
                if (form_ != null)
                {
                    DataGridView dgv2 = form_.ruleParameterSetControl2.dataGrid;
             
                    int row=GetRowIndex(dgv2, "SprinklerPipeType");
                    DataGridViewCellEventArgs e2=new DataGridViewCellEventArgs(dgv2.CurrentCell.ColumnIndex,row);
                    dataGrid_CellValueChanged2(dgv2, e2);
                    row=GetRowIndex(dgv2, GlobalConstantsSS.StandardMain_Name);
                    e2=new DataGridViewCellEventArgs(dgv2.CurrentCell.ColumnIndex,row);
                    dataGrid_CellValueChanged2(dgv2, e2);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rows are matched by the Name of the RuleParameter object stored in the "RuleParameter"
        /// cell, and the first match wins. The result is -1 when nothing matches or the column
        /// lookup throws.
        /// </summary>
        private int GetRowIndex(DataGridView dgv, string ruleParameterName)
        {
            try
            {
                for (int i = 0; i < dgv.RowCount; i++)
                {
                    RuleParameter rp = dgv.Rows[i].Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null)
                    {
                        if (rp.Name == ruleParameterName)
                        {
                            return i;
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
            return -1;

        }
        /// <summary>
        /// Only edits to the DirectConnectionOffset row are checked. A non-numeric value, or a
        /// non-zero value below MinimalPipeLength, triggers a warning and resets the cell to 0.
        /// Zero itself is accepted.
        /// </summary>
        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    DataGridViewRow dgvR = dgv.Rows[e.RowIndex];
                    RuleParameter rp = dgvR.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null && rp.Name == GlobalConstantsSS.DirectConnectionOffset_ParameterName)
                    {
                        // A null cell value throws here and ends silently in the outer catch.
                        string stringValue = dgvR.Cells["Value"].Value.ToString();
                        if(MyUnit.IsValidUnitType(rp.UnitType))
                        {
                                ForgeTypeId unitsValue = rp.UnitType;
                            // Only a unit type accepted by MyUnit.IsValidUnitType reaches the
                            // parsing and conversion below.
                            double dStringValue=0;
                            try
                            {
                                dStringValue = Convert.ToDouble(stringValue);
                            }
                            catch
                            {
                                MessageBoxUtilities.ShowMessage1(string.Format(Localization.GetString("messageDirectConnectionOffsetRemark"),
                                    GlobalConstantsSS.MinimalPipeLength.ConvertLengthFromApiToVisibleStringValue(_docH.Doc, false)), MessageBoxIcon.Warning);
                                // After this reset dStringValue stays 0, so the range check below
                                // sees 0 and shows no second warning.
                                dgvR.Cells["Value"].Value = 0;
                            }
                            double dValue = dStringValue;
                            try
                            {
                                // The entered value is converted to API units before it is
                                // compared, matching MinimalPipeLength, which is converted from
                                // API units only for the message. For example, a non-zero entry
                                // converting to half the minimum is warned about and reset to 0.
                                dValue = MyUnit.CovertToAPI(dStringValue, _docH.Doc, unitsValue);
                                if (!MideLix.Utilities.DoubleUtilities.IsDoublesEqual(dValue, 0) && dValue < GlobalConstantsSS.MinimalPipeLength)
                                {
                                    MessageBoxUtilities.ShowMessage1(string.Format(Localization.GetString("messageDirectConnectionOffsetRemark"),
                                        GlobalConstantsSS.MinimalPipeLength.ConvertLengthFromApiToVisibleStringValue(_docH.Doc, false)), MessageBoxIcon.Warning);
                                    dgvR.Cells["Value"].Value = 0;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
