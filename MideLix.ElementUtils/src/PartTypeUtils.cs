using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class PartTypeUtils
    {
        public static PartType GetPartType(this Element element)
        {
            Element family = (element as FamilyInstance)?.Symbol?.Family ?? (element as FamilySymbol)?.Family ?? element as Family;
            Parameter parameter = family?.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
            return parameter == null ? PartType.Undefined : (PartType)parameter.AsInteger();
        }
    }
}
