namespace MideLix.Revit.Extentions.Common.Controls.DataReader
{
    public static class DataSetUtilities
    {
        public static string GetString4RowFilter(string columnName, int value)
        {
            return "[" + columnName + "] = " + value;
        }

        public static string GetString4RowFilter(string columnName, string value)
        {
            // Single quotes are doubled so the value stays one string literal in a DataView row
            // filter. Null becomes an empty string.
            return "[" + columnName + "] = '" + SqlEncode(value) + "'";
        }

        public static string SqlEncode(string value)
        {
            return value?.Replace("'", "''") ?? string.Empty;
        }
    }
}
