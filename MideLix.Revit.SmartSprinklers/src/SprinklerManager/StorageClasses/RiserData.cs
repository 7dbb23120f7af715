/*
 * Plain data holder for one riser: rule parameters, two end points, diameter, pipe type, and an
 * optional fitter instance that starts as null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Geometry;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class RiserData
    {
        public RuleParameterSet ParameterSet;

        public XYZ Point1;
        public XYZ Point2;
        public double Diameter;
        public PipeType PipeType;
        public FamilyInstance Fitter = null;
    }
}
