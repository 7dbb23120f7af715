/*
 * Stores a curve's start and end points as XYZgeo values so the line can be serialized. GetLine
 * rebuilds a bound line from them and returns null if that construction throws.
 */
using Autodesk.Revit.DB;
using MideLix.Geometry;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
    public class LineGeo
    {
        public XYZgeo Point0;
        public XYZgeo Point1;

        public LineGeo()
        {

        }

        public LineGeo(Curve curve)
        {
            Point0 = new XYZgeo(CurveUtils.GetEndPoint(curve, 0));
            Point1 = new XYZgeo(CurveUtils.GetEndPoint(curve, 1));
        }

        internal Line GetLine(Document document)
        {
            try
            {
                return LineUtils.NewLineBound(Point0.GetXyz(), Point1.GetXyz());
            }
            catch (System.Exception)
            {
            }
            return null;
        }
    }
}
