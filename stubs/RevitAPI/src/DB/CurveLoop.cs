// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.CurveLoop, curves joined end to end
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves;

        private CurveLoop(IEnumerable<Curve> curves)
        {
            _curves = new List<Curve>(curves);
        }

        public static CurveLoop Create(IList<Curve> curves) => new CurveLoop(curves);

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
