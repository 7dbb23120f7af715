using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace MideLix.ElementUtils
{
    public static class SpatialElementUtils
    {
        public static Room GetRoom(FamilyInstance familyInstance)
        {
            return familyInstance.Room;
        }

        public static bool SpatialElementHasBounds(SpatialElement spatialElement)
        {
            return spatialElement.GetBoundarySegments(new SpatialElementBoundaryOptions()).Count > 0;
        }
    }
}
