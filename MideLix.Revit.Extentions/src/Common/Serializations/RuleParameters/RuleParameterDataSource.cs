using System.Data;
using System.Xml.Serialization;

namespace MideLix.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameterDataSource
    {
        /// <summary>
        /// Not serialized: Rebind attaches the table again by parameter name after reading.
        /// </summary>
        [XmlIgnore]
        public DataTable DataTable { get; set; }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }

        public string KeyMember { get; set; }

        public string ObjectMember { get; set; }
    }
}
