using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class ElementIdUtils
    {
        public static long IntOrLong(this ElementId id)
        {
            return id.Value;
        }

        public static string GetElementUniqueId(this Element element)
        {
            return element?.UniqueId;
        }
    }
}
