using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MideLix.ElementUtils
{
    public static class CreateElementUtils
    {
        public static class CreateFamilyInstanceUtils
        {
            public static FamilyInstance NewFamilyInstance(Document document, XYZ point, FamilySymbol symbol, StructuralType structuralType)
            {
                Activate(symbol);
                return document.Create.NewFamilyInstance(point, symbol, structuralType);
            }

            public static FamilyInstance NewFamilyInstance(Document document, XYZ point, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType structuralType)
            {
                Activate(symbol);
                return document.Create.NewFamilyInstance(point, symbol, referenceDirection, host, structuralType);
            }

            private static void Activate(FamilySymbol symbol)
            {
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
            }
        }
    }
}
