/*
 * Builds, loads and checks the sprinkler configuration shown in the rule-parameter grids.
 * dataGrid_CellValueChanged2 branches on the name of the edited row's RuleParameter: it toggles
 * the direct-connection offset row, refills the Diameter list from the chosen pipe type, reloads
 * the RPD/DPD standard lists, and colours out-of-range values through CheckRangePipeSplit and
 * CheckVoHo. PictureBoxGroupImage_DoubleClick lets the user pick a routing image for the Up or
 * Down set, writes default HO/VO magnitudes and adds or removes the direct-connection pair.
 * DeserializeRuleParameterSetSet loads the stored set (filling _dataTables first if needed) and
 * patches Up and Down; InitDefault builds and serializes a fresh default. InitDefault reads
 * _dataTables without filling it, so SetDataTables must have run before it.
 */
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Normatives;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.Resources.PipeRouting;
using MideLix.ProgressBar;
using MideLix.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using MideLix.Revit.Extentions;
using MideLix.MepUtils;
using MideLix.Revit.UnitUtilities;
using MideLix.Geometry;
using MideLix.ElementExtentions;
using Ac.AppApi;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : Extentions.Common.Interfaces.IMulticonfigurationController
    {
        /// <summary>
        /// Handler for grid cell edits. It takes the RuleParameter object kept in the row's
        /// "RuleParameter" cell and runs at most one branch, chosen by that parameter's Name. Names
        /// without a branch are ignored. The outer catch swallows every exception, so an edit that
        /// fails part way leaves the grid as far as it got, with no message.
        /// </summary>
        private void dataGrid_CellValueChanged2(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // When the sender is not a DataGridView, dgv is null and the handler does nothing.
                var dgv = sender as DataGridView;

                if (dgv != null)
                {
                    var row = dgv.Rows[e.RowIndex];

                    var ruleParameter = row.Cells["RuleParameter"].Value as RuleParameter;

                    if (ruleParameter != null)
                    {
                        #region Field DirectConnection
                        // The DirectConnection checkbox decides whether the offset row in the same
                        // grid can be edited.
                        if (ruleParameter.Name == GlobalConstantsSS.DirectConnection_ParameterName)
                        {
                            // GetRowIndex returns -1 when no row has that name. This happens, for
                            // example, after the image handler has removed the direct-connection
                            // pair; the branch then does nothing.
                            int indexDiameter = GetRowIndex(dgv, GlobalConstantsSS.DirectConnectionOffset_ParameterName);
                            if (indexDiameter != -1)
                            {
                                try
                                {
                                    // Convert.ToBoolean turns null into false, so an unset
                                    // checkbox locks the offset. A string other than
                                    // "True"/"False" throws, and the inner catch leaves the row as
                                    // it was.
                                    bool val = System.Convert.ToBoolean(row.Cells["Value"].Value);
                                    dgv.Rows[indexDiameter].Cells["Value"].ReadOnly = !val;
                                    // Both the Value and Caption cells get the shared read-only
                                    // colour, so the whole row reads as disabled; White restores
                                    // it.
                                    dgv.Rows[indexDiameter].Cells["Value"].Style.BackColor = val ? System.Drawing.Color.White : MideLix.Revit.Extentions.GlobalColorValues.Color_readOnlyValue;
                                    dgv.Rows[indexDiameter].Cells["Caption"].Style.BackColor = val ? System.Drawing.Color.White : MideLix.Revit.Extentions.GlobalColorValues.Color_readOnlyValue;
                                }
                                catch { }
                            }
                        }
                        #endregion

                        #region field Standard
                        else if (ruleParameter.Name == "SprinklerPipeType")
                        {
                            // The Value cell holds a key string, and GetValueObject maps it back
                            // to the element. When the result is not a PipeType, the Diameter list
                            // is left alone.
                            PipeType pipeType = ruleParameter.GetValueObject(row.Cells["Value"].Value.ToString()) as PipeType;

                            if (pipeType != null)
                            {
                                // Change Pipe Type
                                // cargo parameteres de la tubería de rociador.
                                var form = dgv.FindForm() as FormRuleParameterSetSet;
                                if (form != null)
                                {
                                    // Diameter lives in the Common set. It is read here, before
                                    // the list is replaced, so the current choice can be carried
                                    // over.
                                    var ps = form.RuleParameterSetSet.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
                                    double dia = ps.GetValueDouble("Diameter", 0);
                                    // A value of 0.01 or less keeps the previous
                                    // GlobalConstantsSS.Diameter. This covers 0, the default
                                    // returned for a missing value or the blank " " entry. For
                                    // example, a blank Diameter leaves the last valid diameter in
                                    // place for the new list.
                                    if (dia > 0.01)
                                    {
                                        GlobalConstantsSS.Diameter = dia;
                                    }

                                    // The size table of the newly chosen pipe type becomes the
                                    // Diameter combo source, with GlobalConstantsSS.Diameter
                                    // passed as the value to select.
                                    System.Data.DataTable dt = MepCurveUtils.GetMepSizesData(pipeType);

                                    RuleParameterSet.SetDataSource(dgv, "Diameter", dt, GlobalConstantsSS.Diameter);
                                }
                            }
                        }
                        #endregion

                        #region cambio St y CRi
                        else if (ruleParameter.Name == GlobalConstantsSS.StandardMain_Name)
                        {
                            var form = dgv.FindForm() as FormRuleParameterSetSet;
                            if (form != null)
                            {
                                // The value member of the main standard combo is "FullPath", so
                                // this is the folder path of the chosen standard.
                                string standardPath = DgvUtils.GetDataGridViewComboBoxCellValueAsString(row, "Value");

                                // With no main standard chosen, both the RPD and DPD combos are
                                // rebound to lists built from an empty path, with no value kept.
                                if (standardPath == "")
                                {
                                    // recargamos todo.
                                    NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, standardPath);

                                    var table = nd.GetNormativeFilesDataTable(true, true);
                                    table.TableName = GlobalConstantsSS.Standard_Name;
                                    RuleParameterSet.SetDataSource(dgv, GlobalConstantsSS.Standard_Name, table, "", "Name", "FullPath");

                                    // A second table is fetched rather than reusing the first,
                                    // because each table gets its own TableName and is bound to a
                                    // different row.
                                    table = nd.GetNormativeFilesDataTable(true, true);
                                    table.TableName = GlobalConstantsSS.StandardDPD_Name;
                                    RuleParameterSet.SetDataSource(dgv, GlobalConstantsSS.StandardDPD_Name, table, "", "Name", "FullPath");
                                }
                                else
                                {
                                    // salvamos los valores estándard
                                    int index = GetRowIndex(dgv, GlobalConstantsSS.Standard_Name);
                                    // The current RPD choice is read before rebinding and passed
                                    // to SetDataSource as the value to select in the new list.
                                    string Rvalue = dgv.Rows[index].Cells["Value"].Value.ToString();

                                    // The RPD and DPD lists come from the "RPD" and "DPD"
                                    // subfolders of the chosen standard folder. For a path P, they
                                    // are read from P\RPD and P\DPD.
                                    NormativeData nd = new NormativeData(_docH.UiApp, _libraryLocation, Path.Combine(standardPath, "RPD"));
                                    var table = nd.GetNormativeFilesDataTable(true, false);
                                    table.TableName = GlobalConstantsSS.Standard_Name;
                                    RuleParameterSet.SetDataSource(dgv, GlobalConstantsSS.Standard_Name, table, Rvalue, "Name", "FullPath");

                                    index = GetRowIndex(dgv, GlobalConstantsSS.StandardDPD_Name);
                                    Rvalue = dgv.Rows[index].Cells["Value"].Value.ToString();

                                    nd = new NormativeData(_docH.UiApp, _libraryLocation, Path.Combine(standardPath, "DPD"));
                                    table = nd.GetNormativeFilesDataTable(true, false);
                                    table.TableName = GlobalConstantsSS.StandardDPD_Name;
                                    RuleParameterSet.SetDataSource(dgv, GlobalConstantsSS.StandardDPD_Name, table, Rvalue, "Name", "FullPath");
                                }
                            }
                        }
                        #endregion

                        #region field DiameterMinDist
                        else if (ruleParameter.Name == "DiameterMinDist")
                        {
                            try
                            {
                                // DiameterMinDist must be at least 1. For example, 0.8 turns the
                                // cell red and 1 turns it white; a non-numeric value throws and
                                // also turns it red.
                                var val = System.Convert.ToDecimal(row.Cells["Value"].Value);
                                if (val >= 1)
                                {
                                    row.Cells["Value"].Style.BackColor = System.Drawing.Color.White;
                                }
                                else
                                {
                                    row.Cells["Value"].Style.BackColor = System.Drawing.Color.Red;
                                }
                            }
                            catch
                            {
                                row.Cells["Value"].Style.BackColor = System.Drawing.Color.Red;
                            }
                            ;
                        }
                        #endregion

                        #region field RangPipeSplit
                        else if (ruleParameter.Name == "RangePipeSplitCoefficient")
                        {
                            // Edits to either the type or the coefficient re-check the
                            // coefficient, because its allowed range depends on the type.
                            CheckRangePipeSplit(dgv, "RangePipeSplitType", "RangePipeSplitCoefficient");
                        }

                        else if (ruleParameter.Name == "RangePipeSplitType")
                        {
                            CheckRangePipeSplit(dgv, "RangePipeSplitType", "RangePipeSplitCoefficient");
                        }
                        
                        else if (ruleParameter.Name == "DistributionPipeSplitType")
                        {
                            CheckRangePipeSplit(dgv, "DistributionPipeSplitType", "DistributionPipeSplitCoefficient");
                        }

                        else if (ruleParameter.Name == "DistributionPipeSplitCoefficient")
                        {
                            CheckRangePipeSplit(dgv, "DistributionPipeSplitType", "DistributionPipeSplitCoefficient");
                        }
                        #endregion

                        #region field HO, VO, HOdown, VOdown
                        else if (ruleParameter.Name == "HO" || ruleParameter.Name == "VO" || ruleParameter.Name == "HOdown" || ruleParameter.Name == "VOdown")
                        {
                            CheckVoHo(row);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Flags an HO/VO-style offset that is shorter than Diameter × DiameterMinDist. Both of
        /// those are read from the grid of the form's ruleParameterSetControl2, not from the edited
        /// grid. For example, diameter 0.1 and factor 1.5 give a limit of 0.15; offsets below
        /// 0.1499 are coloured Error_Color.
        /// </summary>
        void CheckVoHo(DataGridViewRow row)
        {
            try
            {
                DataGridView dgv = row.DataGridView;

                var form = dgv.FindForm() as FormRuleParameterSetSet;

                if (form != null)
                {
                    DataGridView dgvD = form.ruleParameterSetControl2.dataGrid;

                    var iDiaMin = GetRowIndex(dgvD, "DiameterMinDist");
                    var rDiaMin = dgvD.Rows[iDiaMin];
                    var iDia = GetRowIndex(dgvD, "Diameter");
                    var rDia = dgvD.Rows[iDia];

                    // Only the edited offset is converted from document display length to the API
                    // value; the diameter and the factor are used as stored in their cells.
                    double valuem = System.Convert.ToDouble(row.Cells["Value"].Value).Document_Length_DUT_ToApi(_docH.Doc);
                    double valued = System.Convert.ToDouble(rDia.Cells["Value"].Value);

                    double valuerm = System.Convert.ToDouble(rDiaMin.Cells["Value"].Value);

                    // The 0.0001 margin keeps an offset equal to the limit from being flagged
                    // through floating-point rounding.
                    if (valuem < valued * valuerm - 0.0001)
                    {
                        row.Cells["Value"].Style.BackColor = Error_Color;
                    }
                    else
                    {
                        row.Cells["Value"].Style.BackColor = Good_Color;
                    }

                    // Detalle: Comprobaciones extra en el caso de rociador no pendant o vertical.
                    var rps = (dgv.Parent.Parent.Parent.Parent as RuleParameterSetControl).GetRuleParameterSet(_docH.Doc);

                    // For the resource values "Top_0_0" and "Bot_0_0", this result replaces the
                    // diameter check above: any nonzero offset is an error and exactly 0 is good.
                    // Zero would otherwise fail whenever Diameter × DiameterMinDist is above the
                    // margin.
                    if (rps.Resource.Value == "Top_0_0" || rps.Resource.Value == "Bot_0_0")
                    {
                        if (valuem != 0.0)
                        {
                            row.Cells["Value"].Style.BackColor = Error_Color;
                        }
                        else
                        {
                            row.Cells["Value"].Style.BackColor = Good_Color;
                        }
                    }
                }
            }
            catch
            {
                // Any failed conversion or lookup marks the edited cell with Error_Color.
                row.Cells["Value"].Style.BackColor = Error_Color;
            }
        }

        /// <summary>
        /// Validates a split coefficient against its split type. It must be at least 0, and with
        /// type "C" also at most 1. For example, C with 1.5 is an error, D with 1.5 is good, and
        /// -0.2 is an error for either type.
        /// </summary>
        void CheckRangePipeSplit(DataGridView dgv, string fieldNameType, string fieldNameCoefficient)
        {
            //Comprobamos el Coeficiente
            var indexC = GetRowIndex(dgv, fieldNameCoefficient);
            // The coefficient row is looked up before the try block, so the catch can still colour
            // it.
            var rowC = dgv.Rows[indexC];
            try
            {
                double val = System.Convert.ToDouble(rowC.Cells["Value"].Value);

                int indexT = GetRowIndex(dgv, fieldNameType);

                // The comparison is made against the stored key "C", not its localized caption.
                if (dgv.Rows[indexT].Cells["Value"].Value.ToString() == "C")
                {
                    if (val < 0 || val > 1)
                    {
                        rowC.Cells["Value"].Style.BackColor = Error_Color;
                        return;
                    }
                }

                if (val < 0)
                {
                    rowC.Cells["Value"].Style.BackColor = Error_Color;
                    return;
                }
                else
                {
                    rowC.Cells["Value"].Style.BackColor = Good_Color;
                }
            }
            catch { rowC.Cells["Value"].Style.BackColor = Error_Color; }
        }

        /// <summary>
        /// Double-clicking a group's image opens a chooser of routing images. An OK result writes
        /// the chosen key, resets the offset rows and rebuilds the group's grid.
        /// </summary>
        private void PictureBoxGroupImage_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // The picture box must sit in a TableLayoutPanel three parents below a
                // RuleParameterSetControl. Otherwise group is null and nothing happens, or a null
                // access is caught and the method returns.
                var ctrl = (sender as PictureBox).Parent as TableLayoutPanel;
                var group = ctrl.Parent.Parent.Parent as RuleParameterSetControl;

                if (group == null)
                {
                    return;
                }

                // The PictureSort list set in InitDefault fixes the order of the images in the
                // dialog.
                var pictioSort = group._parameterSet.GetPictureSort();

                FormShowImages f = new FormShowImages(group._parameterSet.Resource.Resource, group.pictureBoxGroupImage.Size, group._parameterSet.Resource.Value, group._showText, pictioSort);
                f.Text = group.FindForm().Text;
                f.Width = 552;
                f.Height = 434;

                f.ShowDialog();

                if (f.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen image's ImageKey becomes the set's resource value, which
                    // CheckVoHo later compares against "Top_0_0" and "Bot_0_0".
                    group._parameterSet.Resource.Value = f.ListViewImages.SelectedItems[0].ImageKey;

                    DataGridView dgv = group.dataGrid;

                    //Buscamos VO y HO
                    double valueHO = 0;
                    double valueVO = 0;
                    GetResourceValues(group._parameterSet.Resource.Value, ref valueHO, ref valueVO);

                    foreach (DataGridViewRow rw in dgv.Rows)
                    {
                        var rp = rw.Cells["Name"].Value.ToString();
                        // The default magnitude is in document display units and does not change
                        // between rows.
                        var vl = GetDefaultDisplayValue4Sprinkler();

                        switch (rp)
                        {
                            case "HO":
                                // Each offset is written as |default × factor|. For example, a
                                // default of 150 with a factor of -1 writes "150", and a factor of
                                // 0 writes "0". HO/HOdown share one factor and VO/VOdown the
                                // other; each grid holds only its own pair.
                                rw.Cells["Value"].Value = Math.Abs(vl * valueHO).ToString();
                                break;
                            case "VO":
                                rw.Cells["Value"].Value = Math.Abs(vl * valueVO).ToString();
                                break;
                            case "HOdown":
                                rw.Cells["Value"].Value = Math.Abs(vl * valueHO).ToString();
                                break;
                            case "VOdown":
                                rw.Cells["Value"].Value = Math.Abs(vl * valueVO).ToString();
                                break;
                        }
                    }

                    group.RefreshParameterSet(_docH.Doc);

                    var pst = group.GetRuleParameterSet(_docH.Doc);

                    // When both factors are within 0.001 of zero, the direct-connection pair is
                    // added if missing. Otherwise both are removed, and the DirectConnection
                    // branch of the cell handler then finds no offset row.
                    if (Math.Abs(valueHO) < 0.001 && Math.Abs(valueVO) < 0.001)
                    {
                        if (pst.GetRuleParameter(GlobalConstantsSS.DirectConnection_ParameterName) == null)
                        {
                            pst.AddRuleParameterBoolean(GlobalConstantsSS.DirectConnection_ParameterName, Localization.GetString("labelDirectConnection"), false);
                        }
                        if (pst.GetRuleParameter(GlobalConstantsSS.DirectConnectionOffset_ParameterName) == null)
                        {
                            // The offset is added with default 0, matching InitDefault and
                            // DeserializeRuleParameterSetSet.
                            pst.AddRuleParameter(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, Localization.GetString("labelDirectConnectionOffset"), SpecTypeId.Length, 0, false);
                        }
                    }
                    else
                    {
                        pst.RemoveRuleParameter(GlobalConstantsSS.DirectConnection_ParameterName);
                        pst.RemoveRuleParameter(GlobalConstantsSS.DirectConnectionOffset_ParameterName);
                    }

                    // Init and SetData rebuild the grid from the modified set, so rows added or
                    // removed above appear; the new image is then shown.
                    group.Init(pst);
                    group.SetData();
                    group.pictureBoxGroupImage.Image = f.GetImage();
                }
                // The dialog is disposed after both OK and cancel.
                f.Dispose();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns the default offset magnitude in document display length, rounded to 3 decimals.
        /// Imperial documents use 150 mm converted to the API value. Metric documents use 0.5 as
        /// the API value (Revit API lengths are in feet). Any other DisplayUnit leaves 0, so all
        /// offsets become 0.
        /// </summary>
        double GetDefaultDisplayValue4Sprinkler()
        {
            double internalValue = 0;
            switch (_docH.Doc.DisplayUnitSystem)
            {
                case DisplayUnit.IMPERIAL:
                    internalValue = UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(150);
                    break;
                case DisplayUnit.METRIC:
                    internalValue = 0.5;
                    break;
            }
            // Eliminamos errores de Revit quando intenta representar con dos decimales y 1.60
            double value = Math.Round(internalValue.Document_Length_DUT_FromApi(_docH.Doc), 3);
            return value;
        }

        #region IRuleParameterSetSetController
        /// <summary>
        /// Loads the configuration stored under _serializationName, using the Top and Bottom
        /// routing resource managers and _dataTables; rpss is passed through to Deserialize. On
        /// failure it optionally shows a message and returns null. On success the Up and Down sets
        /// are patched before the result is returned.
        /// </summary>
        internal RuleParameterSetSet DeserializeRuleParameterSetSet(RuleParameterSetSet rpss = null, bool showMessage = false)
        {
            RuleParameterSetSet result = null;

            List<ResourceManager> rps = new List<ResourceManager>() { new ResourceManager(typeof(PipeRoutingTop)), new ResourceManager(typeof(PipeRoutingBot)) };

            // _dataTables is filled only once and is shared with InitDefault.
            if (_dataTables == null)
            {
                SetDataTables();
            }

            result = RuleParameterSetSet.Deserialize(_serializationName, rps, _dataTables, _docH.Doc, rpss);

            #region actualizamos las referencias en caso que falten en configuraciones antiguas.
            if (result == null)
            {
                if (showMessage == true)
                {
                    UtilitiesSS.ShowMessage("messageCannotLoadConfigurationData", true);
                }
                return null;
            }

            // In the Up set, only the offset parameter is added when it is missing, with default
            // 0. The DirectConnection boolean is only recaptioned when present, never created
            // here.
            var ps1 = result.GetRuleParameterSet("Up");
            if (ps1 != null)
            {
                var rp1 = ps1.GetRuleParameter(GlobalConstantsSS.DirectConnectionOffset_ParameterName);
                if (rp1 == null)
                {
                    rp1 = ps1.AddRuleParameter(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, Localization.GetString("labelDirectConnectionOffset"), SpecTypeId.Length, 0, false);
                }

                // Captions are reassigned even for loaded parameters, so stored configurations
                // show the current localized text.
                rp1.Caption = Localization.GetString("labelDirectConnectionOffset");

                var rp2 = ps1.GetRuleParameter(GlobalConstantsSS.DirectConnection_ParameterName);
                if (rp2 != null)
                {
                    rp2.Caption = Localization.GetString("labelDirectConnection");
                }
            }

            // The Down set is patched the same way as Up.
            var ps2 = result.GetRuleParameterSet("Down");

            if (ps2 != null)
            {
                var rp1 = ps2.GetRuleParameter(GlobalConstantsSS.DirectConnectionOffset_ParameterName);
                if (rp1 == null)
                {
                    rp1 = ps2.AddRuleParameter(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, Localization.GetString("labelDirectConnectionOffset"), SpecTypeId.Length, 0, false);
                }

                rp1.Caption = Localization.GetString("labelDirectConnectionOffset");

                var rp2 = ps2.GetRuleParameter(GlobalConstantsSS.DirectConnection_ParameterName);
                if (rp2 != null)
                {
                    rp2.Caption = Localization.GetString("labelDirectConnection");
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Builds the default configuration with three sets, in the order Up, Down and Common, then
        /// serializes it under _serializationName and returns it. The combo parameters read their
        /// tables from _dataTables.
        /// </summary>
        RuleParameterSetSet InitDefault(string name = "Default")
        {
            RuleParameterSetSet rpss = new RuleParameterSetSet() { Items = new List<RuleParameterSet>(), Name = name, ConfigurationPrefix = "sprM_", Caption = Localization.GetString("menuItemDefaultConfiguration") };
            #region Subgroup Up

            // Creamos dos familias de puntos.
            RuleParameterSet dgSet = new RuleParameterSet();
            // Fixes the order of the routing images offered by PictureBoxGroupImage_DoubleClick
            // for upright sprinklers; the initial resource value is
            // GlobalConstantsSS.vzUpResource.
            dgSet.PictureSort = new List<string>() { "Top_0_0", "Top_m1_0", "Top_1_0", "Top_m1_1", "Top_1_1", "Top_m1_m1", "Top_1_m1" };
            dgSet.Name = "Up";
            dgSet.CaptionWidth = 175;
            dgSet.ValueWidth = 125;
            dgSet.RuleParameters = new List<RuleParameter>();
            dgSet.Caption = Localization.GetString("labelUprightSprinklers");
            dgSet.Resource = new RuleParameterSetResourceManager(GlobalConstantsSS.vzUpResource, new ResourceManager(typeof(PipeRoutingTop)));

            dgSet.AddRuleParameter(_docH.Doc, "ElevationUpright", Localization.GetString("labelElevationUpright"), SpecTypeId.Length, GlobalConstantsSS.ElevationUpright, false);
            // HO and VO are stored as magnitudes, as the image handler also writes them.
            dgSet.AddRuleParameter(_docH.Doc, "HO", Localization.GetString("labelHO"), SpecTypeId.Length, Math.Abs(GlobalConstantsSS.HO), false);
            dgSet.AddRuleParameter(_docH.Doc, "VO", Localization.GetString("labelVO"), SpecTypeId.Length, Math.Abs(GlobalConstantsSS.VO), false);
            dgSet.AddRuleParameter(_docH.Doc, "SeparateSprinklersToleranceUp", Localization.GetString("labelAddSeparateSprinklers"), SpecTypeId.Length, GlobalConstantsSS.SeparateSprinklersToleranceUp, false);

            // The Up set starts with the direct-connection pair. The image handler later keeps it
            // only for images whose HO and VO factors are both near zero.
            dgSet.AddRuleParameterBoolean(GlobalConstantsSS.DirectConnection_ParameterName, Localization.GetString("labelDirectConnection"), false);
            dgSet.AddRuleParameter(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, Localization.GetString("labelDirectConnectionOffset"), SpecTypeId.Length, 0, false);

            rpss.Items.Add(dgSet);

            // Creamos el grupo Down
            RuleParameterSet dgSet2 = new RuleParameterSet();
            // The Down image order differs from the Up order, and its initial resource value is
            // GlobalConstantsSS.vzDownResource.
            dgSet2.PictureSort = new List<string>() { "Bot_0_0", "Bot_m1_1", "Bot_1_1", "Bot_m1_0", "Bot_1_0", "Bot_m1_m1", "Bot_1_m1" };
            dgSet2.Name = "Down";
            dgSet2.CaptionWidth = 175;
            dgSet2.ValueWidth = 125;
            dgSet2.RuleParameters = new List<RuleParameter>();
            dgSet2.Caption = Localization.GetString("labelPedantSprinklers");
            dgSet2.Resource = new RuleParameterSetResourceManager(GlobalConstantsSS.vzDownResource, new ResourceManager(typeof(PipeRoutingBot)));

            dgSet2.AddRuleParameter(_docH.Doc, "ElevationPedant", Localization.GetString("labelElevationPedant"), SpecTypeId.Length, GlobalConstantsSS.ElevationPedant, false);
            // The names "HOdown"/"VOdown" differ from Up's "HO"/"VO", so both handlers can tell
            // the sets apart; the captions are shared.
            dgSet2.AddRuleParameter(_docH.Doc, "HOdown", Localization.GetString("labelHO"), SpecTypeId.Length, Math.Abs(GlobalConstantsSS.HOdown), false);
            dgSet2.AddRuleParameter(_docH.Doc, "VOdown", Localization.GetString("labelVO"), SpecTypeId.Length, Math.Abs(GlobalConstantsSS.VOdown), false);
            dgSet2.AddRuleParameter(_docH.Doc, "SeparateSprinklersToleranceDown", Localization.GetString("labelAddSeparateSprinklers"), SpecTypeId.Length, GlobalConstantsSS.SeparateSprinklersToleranceDown, false);

            dgSet2.AddRuleParameterBoolean(GlobalConstantsSS.DirectConnection_ParameterName, Localization.GetString("labelDirectConnection"), false);
            dgSet2.AddRuleParameter(_docH.Doc, GlobalConstantsSS.DirectConnectionOffset_ParameterName, Localization.GetString("labelDirectConnectionOffset"), SpecTypeId.Length, 0, false);

            rpss.Items.Add(dgSet2);

            #endregion
            #region Subgroup Common
            RuleParameterSet dgSetComm = new RuleParameterSet();
            dgSetComm.Name = GlobalConstantsSS.Common_Name;
            dgSetComm.CaptionWidth = 225;
            dgSetComm.ValueWidth = 200;
            dgSetComm.RuleParameters = new List<RuleParameter>();
            dgSetComm.Caption = TranslationUtilities.GetMessageText("globalCaptionCommonData");

            // Standards
            dgSetComm.AddRuleParameter(GlobalConstantsSS.StandardMain_Name, Ac.Mui.Localization.GetString("labelStandard"), _dataTables.Tables[GlobalConstantsSS.StandardMain_Name], "Name", "FullPath", "Name", "FullPath", "");
            dgSetComm.AddRuleParameter(GlobalConstantsSS.Standard_Name, Ac.Mui.Localization.GetString("labelStandardRPD"), _dataTables.Tables[GlobalConstantsSS.Standard_Name], "Name", "FullPath", "Name", "FullPath", "");
            dgSetComm.AddRuleParameter(GlobalConstantsSS.StandardDPD_Name, Ac.Mui.Localization.GetString("labelStandardDPD"), _dataTables.Tables[GlobalConstantsSS.StandardDPD_Name], "Name", "FullPath", "Name", "FullPath", "");

            // SprinklerHeadAdaptor
            string defaultElementName = RuleParameterSet.GetDefaultElementName(_docH.Doc, GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol, "FamilyNameAndType");
            dgSetComm.AddRuleParameter("SprinklerHeadAdaptor", Ac.Mui.Localization.GetString("labelSprinklerHeadAdaptor"), _dataTables.Tables["SprinklerHeadAdaptor"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", defaultElementName);
            // SprinklerPipeType
            string defaultElementName2 = RuleParameterSet.GetDefaultElementName(_docH.Doc, GlobalConstantsSS.Sprinkler_PipeType, "FamilyType");
            dgSetComm.AddRuleParameter("SprinklerPipeType", Ac.Mui.Localization.GetString("labelSprinklerPipeType"), _dataTables.Tables["SprinklerPipeType"], "TypeName", "Index", "TypeName", "Element", defaultElementName2);

            // SprinklerPipeDiameter
            RuleParameter rpx1 = new RuleParameter();
            rpx1.Name = "Diameter";
            rpx1.Caption = Localization.GetString("labelSprinklerPipeDiameter");
            rpx1.AddKeyValue(" ", " ");
            rpx1.ValueString = " ";
            rpx1.SetDataType(typeof(string));
            dgSetComm.RuleParameters.Add(rpx1);

            // DiameterMinDist
            dgSetComm.AddRuleParameter(_docH.Doc, "DiameterMinDist", Localization.GetString("labelSprinklerPipeDiameterMin"), SpecTypeId.Number, GlobalConstantsSS.DiameterMinDist, false);

            // RangePipe
            string defaultElementName3 = RuleParameterSet.GetDefaultElementName(_docH.Doc, GlobalConstantsSS.Range_PipeType, "FamilyType");
            dgSetComm.AddRuleParameter("RangePipeType", Ac.Mui.Localization.GetString("labelRangePipeType"), _dataTables.Tables["RangePipeType"], "TypeName", "Index", "TypeName", "Element", defaultElementName3);

            // RangePipeSplitType
            RuleParameter rpx2 = new RuleParameter();
            rpx2.Name = "RangePipeSplitType";
            rpx2.Caption = Localization.GetString("labelRangePipeSplitType");
            rpx2.AddKeyValue("C", Localization.GetString("labelRangePipeSplitTypeC"));
            rpx2.AddKeyValue("D", Localization.GetString("labelRangePipeSplitTypeD"));
            rpx2.ValueString = "C";
            rpx2.SetDataType(typeof(string));
            dgSetComm.RuleParameters.Add(rpx2);

            // RangePipeSplitCoeficient
            dgSetComm.AddRuleParameter(_docH.Doc, "RangePipeSplitCoefficient", Localization.GetString("labelRangePipeSplitCoefficient"), SpecTypeId.Number, GlobalConstantsSS.RangePipeSplitCoefficient, false);
            // RangePipeSplitDistance
            var ruleparameter0 = dgSetComm.AddRuleParameter(_docH.Doc, "RangePipeSplitDistance", "Split Distance Range", SpecTypeId.Length, GlobalConstantsSS.RangePipeSplitCoefficient, false);
            // The Hidden flag is set on the parameter returned by AddRuleParameter.
            ruleparameter0.Hidden = true;

            // MainLineSprinklerDirection
            RuleParameter rpx6 = new RuleParameter();
            rpx6.Name = "MainLineSprinklerDirection";
            rpx6.Caption = Ac.Mui.Localization.GetString("labelMainLineType");
            // An empty key selects a separate range pipe; "U" and "D" are the other keys. The
            // default comes from GlobalConstantsSS.MainLineSprinklerDirection.
            rpx6.AddKeyValue("", Localization.GetString("labelSeparateRangePipe"));
            rpx6.AddKeyValue("U", Localization.GetString("globalCaptionUp"));
            rpx6.AddKeyValue("D", Localization.GetString("globalCaptionDown"));
            rpx6.ValueString = GlobalConstantsSS.MainLineSprinklerDirection;
            rpx6.SetDataType(typeof(string));
            dgSetComm.RuleParameters.Add(rpx6);

            // RangePipeConnection
            RuleParameter rpx9 = new RuleParameter();
            // The keys are "S" and "C"; the default comes from GlobalConstantsSS, and the row is
            // marked Hidden.
            rpx9.Name = "RangePipeConnectionType";
            rpx9.Caption = Localization.GetString("labelBuildRangePipe");
            rpx9.AddKeyValue("S", Localization.GetString("label_n_end_side"));
            rpx9.AddKeyValue("C", Localization.GetString("label_n_end_centre"));
            rpx9.ValueString = GlobalConstantsSS.RangePipeConnectionType;
            rpx9.SetDataType(typeof(string));
            rpx9.Hidden = true;
            dgSetComm.RuleParameters.Add(rpx9);

            // MaxPedantUpright
            dgSetComm.AddRuleParameter(_docH.Doc, "MaxPedantUpright", Localization.GetString("label001"), SpecTypeId.Length, GlobalConstantsSS.MaxPedantUpright, false);
            // RangePipeLengthen
            dgSetComm.AddRuleParameter(_docH.Doc, "RangePipeLengthen", Localization.GetString("label002"), SpecTypeId.Length, GlobalConstantsSS.RangePipeLengthen, false);

            // Cap
            string defaultElementName4 = RuleParameterSet.GetDefaultElementName(_docH.Doc, GlobalConstantsSS.Cap_FamilySymbol, "FamilyNameAndType");
            dgSetComm.AddRuleParameter("Cap", Ac.Mui.Localization.GetString("labelCap"), _dataTables.Tables["Cap"], "FamilyTypeName", "Index", "FamilyTypeName", "Element", defaultElementName4);

            // DistributionPipeType
            string defaultElementName5 = RuleParameterSet.GetDefaultElementName(_docH.Doc, GlobalConstantsSS.Distribution_PipeType, "FamilyType");
            dgSetComm.AddRuleParameter("DistributionPipeType", Ac.Mui.Localization.GetString("labelDistributionPipeType"), _dataTables.Tables["DistributionPipeType"], "TypeName", "Index", "TypeName", "Element", defaultElementName5);

            // DistributionPipeSplitType
            RuleParameter rpx3 = new RuleParameter();
            rpx3.Name = "DistributionPipeSplitType";
            rpx3.Caption = Localization.GetString("labelDistributionPipeSplitType");
            rpx3.AddKeyValue("C", Localization.GetString("labelRangePipeSplitTypeC"));
            rpx3.AddKeyValue("D", Localization.GetString("labelRangePipeSplitTypeD"));
            rpx3.ValueString = "C";
            rpx3.SetDataType(typeof(string));
            dgSetComm.RuleParameters.Add(rpx3);

            // DistributionPipeSplitCoeficient
            dgSetComm.AddRuleParameter(_docH.Doc, "DistributionPipeSplitCoefficient", Localization.GetString("labelDistributionPipeSplitCoefficient"), SpecTypeId.Number, GlobalConstantsSS.DistributionPipeSplitCoefficient, false);
            // DistributionPipeSplitDistance
            var ruleparameter2 = dgSetComm.AddRuleParameter(_docH.Doc, "DistributionPipeSplitDistance", "Split Distance Distribution", SpecTypeId.Length, GlobalConstantsSS.RangePipeSplitCoefficient, false);
            ruleparameter2.Hidden = true;

            rpss.Items.Add(dgSetComm);
            #endregion


            // The new default is serialized under the same name that
            // DeserializeRuleParameterSetSet reads.
            rpss.Serialize(_serializationName);
            return rpss;
        }
        #endregion
    }
}
