using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MideLix.MepUtils
{
    public class ConnectorsPair
    {
        public Connector Connector1 { get; set; }

        public Connector Connector2 { get; set; }

        /// <summary>
        /// Joins each pair's two connectors in list order; an empty list does nothing.
        /// </summary>
        public static void ConnectTo(List<ConnectorsPair> connectorsPairs)
        {
            connectorsPairs.ForEach(pair => ConnectorUtils.ConnectTo(pair.Connector1, pair.Connector2));
        }
    }
}
