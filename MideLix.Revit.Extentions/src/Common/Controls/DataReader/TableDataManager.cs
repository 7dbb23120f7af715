using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.Revit.Extentions.Common.Controls.DataReader
{
    // Reads a normative table: a CSV file whose header names each column as Name##TYPE##UNIT
    // (TYPE: INTEGER, NUMBER, TEXT or LENGTH; UNIT: the unit of a LENGTH column, e.g. MILLIMETERS or INCHES).
    public class TableDataManager
    {
        public DataTable dataTable;
        public DataReader dataReader;

        private readonly UIApplication _uiApp;
        private readonly string _fileName;

        public TableDataManager(UIApplication uiApp, string fileName)
        {
            _uiApp = uiApp;
            _fileName = fileName;
        }

        public virtual bool Init()
        {
            if (string.IsNullOrEmpty(_fileName) || !File.Exists(_fileName))
            {
                return false;
            }

            dataTable = new DataTable(Path.GetFileNameWithoutExtension(_fileName));
            dataReader = new DataReader();
            string[] lines = File.ReadAllLines(_fileName);
            // The file must have at least a header line.
            foreach (string header in lines[0].Split(','))
            {
                string[] parts = header.Split(new[] { "##" }, StringSplitOptions.None);
                // A header without ##TYPE makes a text column. Any type other than INTEGER or TEXT
                // (NUMBER, LENGTH, unknown) makes a double column.
                string type = parts.Length > 1 ? parts[1].ToUpperInvariant() : "TEXT";
                dataTable.Columns.Add(parts[0].Trim(), type == "INTEGER" ? typeof(int) : type == "TEXT" ? typeof(string) : typeof(double));
                if (type == "LENGTH")
                {
                    // A LENGTH header must have a unit part. It is matched case-insensitively, so
                    // "millimeters" finds UnitTypeId.Millimeters.
                    PropertyInfo unit = typeof(UnitTypeId).GetProperty(parts[2].Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                    dataReader.DataReaderParameterInfo[parts[0].Trim()] = new DataReaderParameterInfo { displayUnitType = unit?.GetValue(null) as ForgeTypeId };
                }
            }

            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                {
                    continue;
                }

                // This is a plain comma split with no quoting, so a value cannot contain a comma.
                // A row needs at least one value per column; extra values are dropped.
                string[] values = lines[i].Split(',');
                DataRow row = dataTable.NewRow();
                for (int c = 0; c < dataTable.Columns.Count; c++)
                {
                    // The invariant culture expects a decimal point, e.g. "12.5".
                    row[c] = Convert.ChangeType(values[c].Trim(), dataTable.Columns[c].DataType, CultureInfo.InvariantCulture);
                }

                dataTable.Rows.Add(row);
            }

            return true;
        }

        public string GetFullFileName()
        {
            return Path.GetFullPath(_fileName);
        }
    }
}
