using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MideLix.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameterKeyValue
    {
        public string Key { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// The caption is what a list or combo shows for the item.
        /// </summary>
        public override string ToString() => Caption;

        // The table's rows as keys (the value column) and captions (the display column).
        public static List<RuleParameterKeyValue> FromRows(DataTable dataTable, string valueMember, string displayMember)
        {
            // Keys are the value column as text, so they compare with ValueString. Empty cells
            // give empty text.
            return dataTable.Rows.Cast<DataRow>().Select(row => new RuleParameterKeyValue { Key = row[valueMember].ToString(), Caption = row[displayMember].ToString() }).ToList();
        }
    }
}
