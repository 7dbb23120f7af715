using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MideLix.ElementUtils.Comparers
{
    public class ElementEqualityComparerByUniqueId<T> : IEqualityComparer<T> where T : Element
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x is null || y is null)
            {
                return false;
            }
            return x.UniqueId == y.UniqueId;
        }

        public int GetHashCode(T obj)
        {
            return obj?.UniqueId?.GetHashCode() ?? 0;
        }
    }
}
