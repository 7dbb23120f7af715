using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Common.Forms
{
    public static class DgvUtils
    {
        public static List<DataGridViewRow> GetSelectedRows(DataGridView dataGridView)
        {
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            // A row is listed once however many of its cells are selected, in the order
            // SelectedCells gives them.
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                DataGridViewRow row = cell.OwningRow;
                if (row != null && !rows.Contains(row))
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        public static string GetDataGridViewComboBoxCellValueAsString(DataGridViewRow row, string columnName)
        {
            // Null and DBNull cell values give an empty string.
            return Convert.ToString(row.Cells[columnName].Value) ?? "";
        }
    }
}
