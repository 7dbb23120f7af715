using System.Data;
using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// A read-only grid over a data view that Escape closes.
    /// </summary>
    public class FormShowData : Form
    {
        public DataGridView dataGrid;

        private readonly DataView _dataView;

        public FormShowData(string caption, DataView dataView)
        {
            _dataView = dataView;
            Text = caption;
            Width = 700;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            // Lets the form see Escape before the focused grid does.
            KeyPreview = true;
            KeyDown += (sender, e) => { if (e.KeyCode == Keys.Escape) { Close(); } };

            dataGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            // Binding creates the columns, so they can be hidden only once it completes.
            dataGrid.DataBindingComplete += DataGrid_DataBindingComplete;
            Controls.Add(dataGrid);
            dataGrid.DataSource = dataView;
        }

        private void DataGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in dataGrid.Columns)
            {
                DataColumn dataColumn = _dataView.Table.Columns[column.DataPropertyName];
                // Hides columns of reference types other than string, such as the log's element
                // list and array. Strings and value types stay visible, and grid columns without a
                // table column are left alone.
                if (dataColumn != null && dataColumn.DataType != typeof(string) && !dataColumn.DataType.IsValueType)
                {
                    column.Visible = false;
                }
            }
        }
    }
}
