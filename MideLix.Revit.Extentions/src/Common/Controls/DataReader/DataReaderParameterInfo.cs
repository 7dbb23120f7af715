using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Common.Controls.DataReader
{
    public class DataReaderParameterInfo
    {
        /// <summary>
        /// Null when the header's unit names no UnitTypeId property.
        /// </summary>
        public ForgeTypeId displayUnitType;
    }
}
