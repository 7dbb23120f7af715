using System.Collections.Generic;

namespace MideLix.Revit.Extentions.Common.Controls.DataReader
{
    public class DataReader
    {
        public Dictionary<string, DataReaderParameterInfo> DataReaderParameterInfo { get; } = new Dictionary<string, DataReaderParameterInfo>();

        public DataReaderParameterInfo GetParameterInfo(string parameterName)
        {
            // Null for a column without info; only LENGTH columns get one. Names match
            // case-sensitively.
            return DataReaderParameterInfo.TryGetValue(parameterName, out DataReaderParameterInfo info) ? info : null;
        }
    }
}
