/*
 * Returns the largest diameter among the given pipes, as computed by SprinklerManager.GetDiameter,
 * or -1.0 when the list check fails or an exception is thrown.
 */
using System.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        private double GetMaxDiameter(Autodesk.Revit.DB.XYZ point1, System.Collections.Generic.List<Autodesk.Revit.DB.Plumbing.Pipe> pipes)
        {
            // Any exception thrown by the query or by the helper calls is swallowed, so control
            // falls through to the -1.0 result.
            try
            {
                if (!MideLix.Utilities.CollectionUtils.IsNullOrEmptyIList(pipes))
                {
                    // Rows are sorted by diameter descending and the first row's diameter is
                    // taken; for diameters 50, 80 and 65 the result is 80.
                    return (from item in pipes
                            let jt = MideLix.MepUtils.MepCurveUtils.GetPreferredJunctionType(item.PipeType)
                            let lc = MideLix.Geometry.LocationUtils.GetLocationCurveCurve(item)
                            let distPoint = MideLix.Geometry.PointUtils.GetMostDistantPoint(lc, point1)
                            let line2distPoint = MideLix.Geometry.LineUtils.NewLineBound(point1, distPoint)
                            let vector = MideLix.Geometry.VectorUtils.GetVector(point1, distPoint)
                            let isVerticat = MideLix.Geometry.VectorUtils.IsVertical(vector)
                            let diameter1 = SprinklerManager.GetDiameter(item)
                            orderby diameter1 descending
                            select new { diameter1, jt, line2distPoint, isVerticat, vector, item }).ToList()[0].diameter1;
                }
            }
            catch (System.Exception)
            {
            }
            // A negative value marks that no diameter was obtained.
            return -1.0;
        }
    }
}
