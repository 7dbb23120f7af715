using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.Extentions.Common.Forms
{
    // One rule parameter set: its caption, its picture (double click to change) and a grid of its parameters
    // (columns Name, Caption, Value and RuleParameter; hidden parameters are not shown).
    public class RuleParameterSetControl : UserControl
    {
        public PictureBox pictureBoxGroupImage;
        public DataGridView dataGrid;
        public RuleParameterSet _parameterSet;
        public bool _showText;

        private readonly GroupBox _groupBox = new GroupBox { Dock = DockStyle.Fill };
        private readonly TableLayoutPanel _tableLayoutPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };

        /// <summary>
        /// Raised on a double click on the picture; the control itself changes nothing.
        /// </summary>
        public event EventHandler ExternalGroupImageDoubleClick;

        public RuleParameterSetControl()
        {
            pictureBoxGroupImage = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            pictureBoxGroupImage.DoubleClick += (sender, e) => ExternalGroupImageDoubleClick?.Invoke(sender, e);
            dataGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window
            };
            dataGrid.Columns.Add("Name", "Name");
            dataGrid.Columns.Add("Caption", "Parameter");
            dataGrid.Columns.Add("Value", "Value");
            dataGrid.Columns.Add("RuleParameter", "RuleParameter");
            dataGrid.Columns["Name"].Visible = false;
            dataGrid.Columns["RuleParameter"].Visible = false;
            dataGrid.Columns["Caption"].ReadOnly = true;
            // Swallows the grid's data errors, such as a combo value not among its items, which
            // would otherwise raise the grid's error dialog.
            dataGrid.DataError += (sender, e) => { };
            // Check boxes and combos commit at once, so their value is in the cell when it is
            // read. Text cells commit only when editing ends.
            dataGrid.CurrentCellDirtyStateChanged += (sender, e) =>
            {
                if (!(dataGrid.CurrentCell is DataGridViewTextBoxCell))
                {
                    dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };

            // The picture column starts at zero width; Init opens it to 150 only when the set has
            // a picture resource.
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0));
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            _tableLayoutPanel.Controls.Add(pictureBoxGroupImage, 0, 0);
            _tableLayoutPanel.Controls.Add(dataGrid, 1, 0);
            Panel panel = new Panel { Dock = DockStyle.Fill };
            panel.Controls.Add(_tableLayoutPanel);
            _groupBox.Controls.Add(panel);
            Controls.Add(_groupBox);
        }

        public void Init(RuleParameterSet parameterSet)
        {
            _parameterSet = parameterSet;
            _groupBox.Text = parameterSet.Caption;
            dataGrid.Columns["Caption"].Width = parameterSet.CaptionWidth;
            dataGrid.Columns["Value"].Width = parameterSet.ValueWidth;
            _tableLayoutPanel.ColumnStyles[0].Width = parameterSet.Resource == null ? 0 : 150;
        }

        // Shows the set: a row per visible parameter with a combo (data source or key/values), a check box or a number.
        public void SetData()
        {
            // Rows are rebuilt from the set on each call.
            dataGrid.Rows.Clear();
            foreach (RuleParameter ruleParameter in _parameterSet.RuleParameters)
            {
                if (ruleParameter.Hidden)
                {
                    continue;
                }

                // Numeric parameters show at most six decimals in the current culture: 0.1234567
                // shows as 0.123457 and 12.5 as 12.5. Other parameters show their text.
                DataGridViewCell cell = new DataGridViewTextBoxCell
                {
                    Value = ruleParameter.UnitType == null ? ruleParameter.ValueString : ruleParameter.ValueDouble.ToString("0.######", CultureInfo.CurrentCulture)
                };
                // A data source wins over key values for the choices. The cell holds the saved
                // value text, matched against each item's Key.
                if (ruleParameter.DataSource != null || ruleParameter.KeyValues.Count > 0)
                {
                    cell = new ComboBoxCell
                    {
                        FlatStyle = FlatStyle.Flat,
                        // A table's rows as keys and captions: Mono's grid shows and takes a DataRowView's type name.
                        DataSource = ruleParameter.DataSource == null ? ruleParameter.KeyValues : RuleParameterKeyValue.FromRows(ruleParameter.DataSource.DataTable,
                            ruleParameter.DataSource.ValueMember, ruleParameter.DataSource.DisplayMember),
                        DisplayMember = "Caption",
                        ValueMember = "Key",
                        Value = ruleParameter.ValueString
                    };
                }
                else if (ruleParameter.DataType == typeof(bool).FullName)
                {
                    // Unchecked unless the saved text parses as true.
                    cell = new DataGridViewCheckBoxCell { Value = _parameterSet.GetValueBoolean(ruleParameter.Name) };
                }

                // The cells are made here: Mono's DataGridView inserts a cell set into a row instead of replacing one.
                DataGridViewRow row = new DataGridViewRow();
                // Cells must follow the column order Name, Caption, Value, RuleParameter. The last
                // cell holds the parameter itself so RefreshParameterSet can write back to it.
                row.Cells.AddRange(new DataGridViewTextBoxCell { Value = ruleParameter.Name }, new DataGridViewTextBoxCell { Value = ruleParameter.Caption },
                    cell, new DataGridViewTextBoxCell { Value = ruleParameter });
                dataGrid.Rows.Add(row);
            }

            // Shows no picture when the set has no resource, the manager lacks the key, or the
            // object is not an image.
            pictureBoxGroupImage.Image = _parameterSet.Resource?.Resource?.GetObject(_parameterSet.Resource.Value) as Image;
        }

        // Takes the grid's values into the set.
        public void RefreshParameterSet(Document document)
        {
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                // Hidden parameters have no row, so they keep their values.
                RuleParameter ruleParameter = (RuleParameter)row.Cells["RuleParameter"].Value;
                // A check box gives "True" or "False", which GetValueBoolean reads back.
                string value = Convert.ToString(row.Cells["Value"].Value, CultureInfo.CurrentCulture) ?? "";
                if (ruleParameter.UnitType == null)
                {
                    ruleParameter.ValueString = value;
                    // With the key cleared, SelectRow finds the row by the chosen value alone. A
                    // value without a row leaves both texts empty.
                    ruleParameter.KeyString = null;
                    if (ruleParameter.DataSource != null)
                    {
                        ruleParameter.SelectRow();
                    }
                }
                else if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
                {
                    ruleParameter.ValueDouble = number;
                }
            }
        }

        public RuleParameterSet GetRuleParameterSet(Document document)
        {
            return _parameterSet;
        }

        // A combo cell that shows the display text of its value and takes the value of the chosen item (Mono's does neither).
        private class ComboBoxCell : DataGridViewComboBoxCell
        {
            /// <summary>
            /// Maps the stored key to its caption. A value not among the items falls back to the
            /// base formatting.
            /// </summary>
            protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter,
                TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
            {
                return Map(value, ValueMember, DisplayMember) ?? base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            }

            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
            {
                return Map(formattedValue, DisplayMember, ValueMember) ?? base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
            }

            /// <summary>
            /// Compares as text, so 1 and "1" match and a null value matches an empty member. The
            /// first match wins. Null when nothing matches or there is no data source. Every item
            /// must have both members.
            /// </summary>
            private object Map(object value, string fromMember, string toMember)
            {
                foreach (object item in (IEnumerable)DataSource ?? new object[0])
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    if (Convert.ToString(properties[fromMember].GetValue(item)) == Convert.ToString(value))
                    {
                        return properties[toMember].GetValue(item);
                    }
                }

                return null;
            }
        }
    }
}
