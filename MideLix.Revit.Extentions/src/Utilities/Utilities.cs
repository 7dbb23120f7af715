using System.Collections.Generic;
using System.Linq;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class Utilities
    {
        /// <summary>
        /// Moves the value under the largest key to newKey: {1:a, 5:b} with newKey 9 gives {1:a,
        /// 9:b}. An existing newKey is overwritten, and null or empty does nothing.
        /// </summary>
        public static void SetLastKey(ref Dictionary<int, double> dictionary, int newKey)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return;
            }

            int lastKey = dictionary.Keys.Max();
            double value = dictionary[lastKey];
            dictionary.Remove(lastKey);
            dictionary[newKey] = value;
        }
    }
}
