using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class HostUtils
    {
        public static int GetFamilyHostingBehavior(FamilySymbol familySymbol)
        {
            // Revit's FamilyHostingBehavior: 0 none, 1 wall, 2 floor, 3 ceiling, 4 roof, 5 face.
            return familySymbol.Family.GetParameterValueAsInteger(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, 0);
        }
    }
}
