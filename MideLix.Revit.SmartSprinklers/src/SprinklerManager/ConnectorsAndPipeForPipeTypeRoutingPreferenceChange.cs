/*
 * Groups a Revit element with a list of connectors, plus a routing preference rule that the
 * constructor leaves null until it is set through the property.
 */
using System.Collections.Generic;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public class ConnectorsAndPipeForPipeTypeRoutingPreferenceChange
    {
        public Autodesk.Revit.DB.Element P { get; set; }
        public List<Autodesk.Revit.DB.Connector> Conns { get; set; }
        public Autodesk.Revit.DB.RoutingPreferenceRule CurrentRule { get; set; }

        public ConnectorsAndPipeForPipeTypeRoutingPreferenceChange(Autodesk.Revit.DB.Element p, List<Autodesk.Revit.DB.Connector> conns)
        {
            this.P = p;
            this.Conns = conns;
        }
    }
}
