using Autodesk.Revit.DB;

namespace MideLix.Utilities.Extensions
{
    public static class ElementIdWrapper
    {
        public static ElementId Create(long value)
        {
            return new ElementId(value);
        }
    }
}
