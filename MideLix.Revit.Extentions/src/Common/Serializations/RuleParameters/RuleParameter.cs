using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameter
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public bool Hidden { get; set; }

        public string ValueString { get; set; }

        // The key text of the selected data source row: it finds the row again in another document or library.
        public string KeyString { get; set; }

        public double ValueDouble { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// Not serialized itself; UnitTypeId carries it as text. Null or empty text means no unit,
        /// i.e. a text parameter.
        /// </summary>
        [XmlIgnore]
        public ForgeTypeId UnitType { get; set; }

        public string UnitTypeId
        {
            get => UnitType?.TypeId;
            set => UnitType = string.IsNullOrEmpty(value) ? null : new ForgeTypeId(value);
        }

        public RuleParameterDataSource DataSource { get; set; }

        public List<RuleParameterKeyValue> KeyValues { get; set; } = new List<RuleParameterKeyValue>();

        public void AddKeyValue(string key, string caption)
        {
            KeyValues.Add(new RuleParameterKeyValue { Key = key, Caption = caption });
        }

        public void SetDataType(Type type)
        {
            DataType = type.FullName;
        }

        /// <summary>
        /// Null without a data source, when no row has the value, or when the object cell is empty.
        /// </summary>
        public object GetValueObject(string value)
        {
            DataRow row = FindRow(DataSource?.ValueMember, value);
            return row == null || row.IsNull(DataSource.ObjectMember) ? null : row[DataSource.ObjectMember];
        }

        // Selects the data source row by the saved key and value (else by the key, else by the value) and takes its value and key.
        internal void SelectRow()
        {
            // Needs a data source. With no table, or no row matching at all, both value and key
            // become empty. A row whose value text changed is still found by its key.
            DataRow row = DataSource.DataTable?.Rows.Cast<DataRow>().FirstOrDefault(item => item[DataSource.KeyMember].ToString() == KeyString
                && item[DataSource.ValueMember].ToString() == ValueString) ?? FindRow(DataSource.KeyMember, KeyString) ?? FindRow(DataSource.ValueMember, ValueString);
            ValueString = row?[DataSource.ValueMember].ToString() ?? "";
            KeyString = row?[DataSource.KeyMember].ToString() ?? "";
        }

        private DataRow FindRow(string column, string text)
        {
            // The first row whose cell text equals the text; null when there is no table.
            return DataSource?.DataTable?.Rows.Cast<DataRow>().FirstOrDefault(row => row[column].ToString() == text);
        }
    }
}
