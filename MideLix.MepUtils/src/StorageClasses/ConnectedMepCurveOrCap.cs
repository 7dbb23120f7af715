using Autodesk.Revit.DB;

namespace MideLix.MepUtils.StorageClasses
{
    // An element joined to a fitting (a curve, or a cap or other family instance) and the connector of the curve at its end.
    public class ConnectedMepCurveOrCap
    {
        /// <summary>
        /// Null when the component is a family instance with no curve behind it, such as a cap.
        /// </summary>
        private readonly Connector _endConnector;

        public ConnectedMepCurveOrCap(Element component, Connector endConnector)
        {
            Component = component;
            _endConnector = endConnector;
        }

        public Element Component { get; set; }

        public Connector GetEndElementsConnector()
        {
            return _endConnector;
        }
    }
}
