using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MideLix.Revit.Extentions.Common.Forms;

namespace MideLix.Revit.Extentions.Common
{
    /// <summary>
    /// A process-wide log, kept in one static table until Dispose, that Show lists in a
    /// FormShowData.
    /// </summary>
    public static class LoggerByDataTable
    {
        private const string ColumnName_Message = "Message";
        public const string ColumnName_ElementList = "ElementList";
        public const string ColumnName_ElementArray = "ElementArray";

        private static DataTable _table;

        public static void WriteLine(string message, List<Element> elements)
        {
            if (_table == null)
            {
                _table = new DataTable("Log");
                _table.Columns.Add(ColumnName_Message, typeof(string));
                // FormShowData hides both element columns, but a selection handler can still read
                // them from the row.
                _table.Columns.Add(ColumnName_ElementList, typeof(List<Element>));
                _table.Columns.Add(ColumnName_ElementArray, typeof(Element[]));
            }

            // A null list is logged as empty, so both element columns always hold a value.
            List<Element> list = elements ?? new List<Element>();
            // The array is a copy taken now; the list stays the caller's own object.
            _table.Rows.Add(message, list, list.ToArray());
        }

        public static void Show(string caption, IWin32Window owner, FormClosingEventHandler formClosing, EventHandler selectionChanged)
        {
            // An empty or never-written log shows nothing.
            if (_table == null || _table.Rows.Count == 0)
            {
                return;
            }

            using (FormShowData form = new FormShowData(caption, new DataView(_table)))
            {
                if (formClosing != null)
                {
                    form.FormClosing += formClosing;
                }

                if (selectionChanged != null)
                {
                    form.dataGrid.SelectionChanged += selectionChanged;
                }

                form.ShowDialog(owner);
            }
        }

        public static void Dispose()
        {
            _table?.Dispose();
            // The next WriteLine starts a new table.
            _table = null;
        }
    }
}
