using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.UnitUtilities;

namespace MideLix.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameterSet
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public int CaptionWidth { get; set; }

        public int ValueWidth { get; set; }

        public List<RuleParameter> RuleParameters { get; set; } = new List<RuleParameter>();

        public List<string> PictureSort { get; set; }

        public RuleParameterSetResourceManager Resource { get; set; }

        public List<string> GetPictureSort()
        {
            return PictureSort;
        }

        /// <summary>
        /// The first parameter of the name, or null.
        /// </summary>
        public RuleParameter GetRuleParameter(string name)
        {
            return RuleParameters?.FirstOrDefault(item => item.Name == name);
        }

        public void RemoveRuleParameter(string name)
        {
            RuleParameters?.RemoveAll(item => item.Name == name);
        }

        /// <summary>
        /// Only lengths are converted from internal units; other numbers are stored as passed.
        /// </summary>
        public RuleParameter AddRuleParameter(Document document, string name, string caption, ForgeTypeId unitType, double value, bool readOnly = false)
        {
            // Lengths are kept as the document shows them.
            return Add(new RuleParameter { Name = name, Caption = caption, UnitType = unitType, ValueDouble = unitType == SpecTypeId.Length ? value.Document_Length_DUT_FromApi(document) : value });
        }

        public RuleParameter AddRuleParameter(string name, string caption, DataTable dataTable, string displayMember, string valueMember, string keyMember, string objectMember, string defaultKey)
        {
            // The default key picks the first selected row; without a match the value and key
            // start empty.
            RuleParameter ruleParameter = new RuleParameter { Name = name, Caption = caption, KeyString = defaultKey };
            ruleParameter.DataSource = new RuleParameterDataSource { DataTable = dataTable, DisplayMember = displayMember, ValueMember = valueMember, KeyMember = keyMember, ObjectMember = objectMember };
            ruleParameter.SelectRow();
            return Add(ruleParameter);
        }

        public RuleParameter AddRuleParameterBoolean(string name, string caption, bool value)
        {
            // Stored as "True" or "False", the text GetValueBoolean parses.
            RuleParameter ruleParameter = new RuleParameter { Name = name, Caption = caption, ValueString = value.ToString() };
            ruleParameter.SetDataType(typeof(bool));
            return Add(ruleParameter);
        }

        private RuleParameter Add(RuleParameter ruleParameter)
        {
            RuleParameters.Add(ruleParameter);
            return ruleParameter;
        }

        public string GetValueString(string name)
        {
            return GetRuleParameter(name)?.ValueString;
        }

        // A number: the value of a numeric parameter, else its text read as a number (e.g. a pipe size).
        public double GetValueDouble(string name, double defaultValue)
        {
            RuleParameter ruleParameter = GetRuleParameter(name);
            if (ruleParameter?.UnitType != null)
            {
                return ruleParameter.ValueDouble;
            }

            // Text is read with the invariant culture, so "12.5" parses but "12,5" gives the
            // default. A missing parameter also gives the default.
            return double.TryParse(ruleParameter?.ValueString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public double GetValueDouble1(string name, double defaultValue)
        {
            return GetRuleParameter(name)?.ValueDouble ?? defaultValue;
        }

        // A length in internal units (feet).
        public double GetLenghtValueDouble(Document document, string name, double defaultValue)
        {
            // Converts the stored document-unit number back to feet. A missing parameter gives the
            // default as passed, unconverted.
            return GetRuleParameter(name)?.ValueDouble.Document_Length_DUT_ToApi(document) ?? defaultValue;
        }

        public bool GetValueBoolean(string name)
        {
            // False when the parameter is missing or its text does not parse.
            return bool.TryParse(GetValueString(name), out bool value) && value;
        }

        public object GetValueObject(string name)
        {
            RuleParameter ruleParameter = GetRuleParameter(name);
            return ruleParameter?.GetValueObject(ruleParameter.ValueString);
        }

        // After the parameter's data source table was replaced: selects its row again and sets the caption.
        public void UpdateRuleParameterDataSource(string name, string caption)
        {
            // The parameter must exist and have a data source.
            RuleParameter ruleParameter = GetRuleParameter(name);
            ruleParameter.Caption = caption;
            ruleParameter.SelectRow();
        }

        // Gives the row of the parameter in the grid of a RuleParameterSetControl the sizes (Name, Value) of the table,
        // selecting the one nearest to the value.
        public static void SetDataSource(DataGridView dataGridView, string name, DataTable dataTable, double selectedValue)
        {
            // The Value column must parse as invariant numbers. With values 15, 20 and 25, a
            // selected value of 21 picks 20. Ties keep table order, and an empty table selects
            // nothing.
            DataRow selected = dataTable.Rows.Cast<DataRow>()
                .OrderBy(row => Math.Abs(double.Parse(row["Value"].ToString(), CultureInfo.InvariantCulture) - selectedValue)).FirstOrDefault();
            SetDataSource(dataGridView, name, dataTable, selected?["Value"].ToString(), "Name", "Value");
        }

        // Gives the parameter and its combo in the grid the rows of the table as choices and selects the value (if there).
        public static void SetDataSource(DataGridView dataGridView, string name, DataTable dataTable, string selectedValue, string displayMember, string valueMember)
        {
            // Throws when no grid row holds the named parameter. The row's Value cell must be a
            // combo cell.
            DataGridViewRow gridRow = dataGridView.Rows.Cast<DataGridViewRow>().First(row => (row.Cells["RuleParameter"].Value as RuleParameter)?.Name == name);
            RuleParameter ruleParameter = (RuleParameter)gridRow.Cells["RuleParameter"].Value;
            List<RuleParameterKeyValue> keyValues = RuleParameterKeyValue.FromRows(dataTable, valueMember, displayMember);
            // With a data source only its table is swapped; otherwise the choices become the
            // parameter's key values.
            if (ruleParameter.DataSource != null)
            {
                ruleParameter.DataSource.DataTable = dataTable;
            }
            else
            {
                ruleParameter.KeyValues = keyValues;
            }

            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)gridRow.Cells["Value"];
            cell.DataSource = keyValues;
            cell.DisplayMember = "Caption";
            cell.ValueMember = "Key";
            // A value not in the table clears the cell rather than leaving a choice the combo
            // lacks.
            cell.Value = dataTable.Rows.Cast<DataRow>().Any(row => row[valueMember].ToString() == selectedValue) ? selectedValue : "";
        }

        // The name of the element as the data source tables show it: "FamilyType" its type name, "FamilyNameAndType" "Family: Type";
        // "" when there is no valid element of the document.
        public static string GetDefaultElementName(Document document, Element element, string format)
        {
            // An element of another document also gives "".
            if (element == null || !element.IsValidObject || element.Document != document)
            {
                return "";
            }

            // Any other format gives the family and type name.
            return new List<Element> { element }.GetElementsData().Rows[0][format == "FamilyType" ? "TypeName" : "FamilyTypeName"].ToString();
        }

        public static RuleParameterSet Deserialize(string serializationName, List<ResourceManager> resources, DataSet dataTables, Document document)
        {
            string path = RuleParameterSetSet.GetStorePath(serializationName);
            // No store file gives null, not an empty set.
            RuleParameterSet ruleParameterSet = File.Exists(path)
                ? MideLix.Utilities.SerializationUtils.Serializer.DeserializeXml(File.ReadAllText(path), typeof(RuleParameterSet), true) as RuleParameterSet : null;
            ruleParameterSet?.Rebind(resources, dataTables);
            return ruleParameterSet;
        }

        // Gives a read set its pictures (the resource that has its picture) and its data source tables (by parameter name),
        // selecting again the saved rows.
        internal void Rebind(List<ResourceManager> resources, DataSet dataTables)
        {
            if (Resource != null)
            {
                // The first manager holding the picture key wins. If none does, Resource.Resource
                // is null and no picture is shown.
                Resource.Resource = resources?.FirstOrDefault(resource => resource.GetObject(Resource.Value) != null);
            }

            // Only parameters with a table of the same name in the set are rebound; the others
            // keep their saved value without a table.
            foreach (RuleParameter ruleParameter in RuleParameters.Where(item => item.DataSource != null && dataTables?.Tables[item.Name] != null))
            {
                ruleParameter.DataSource.DataTable = dataTables.Tables[ruleParameter.Name];
                // Finds the saved row by key and value, so a row whose value text changed is still
                // found by its key and takes the new value.
                ruleParameter.SelectRow();
            }
        }
    }
}
