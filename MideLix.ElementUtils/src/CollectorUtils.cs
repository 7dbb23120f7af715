using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class CollectorUtils
    {
        public static Element GetElement(Document document, string uniqueId)
        {
            return string.IsNullOrEmpty(uniqueId) ? null : document.GetElement(uniqueId);
        }

        public static Element GetElement(Document document, ElementId id)
        {
            return id == null ? null : document.GetElement(id);
        }

        public static Element GetElement(Document document, Reference reference)
        {
            return reference == null ? null : document.GetElement(reference);
        }
    }
}
