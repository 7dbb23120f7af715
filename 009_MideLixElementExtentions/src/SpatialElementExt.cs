using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace MideLix.ElementExtentions
{
    public static class SpatialElementExt
    {
        public static List<FamilyInstance> GetAllFamilyInstancesInSpatialElements(List<SpatialElement> spatialElements, List<long> categoryIds)
        {
            throw new NotImplementedException("SpatialElementExt.GetAllFamilyInstancesInSpatialElements");
        }

        public static SpatialElement GetSpace(this FamilyInstance familyInstance, List<SpatialElement> spatialElements = null, bool searchInLinks = true)
        {
            XYZ point = (familyInstance.Location as LocationPoint)?.Point;
            return spatialElements?.OfType<Space>().FirstOrDefault(space => point != null && space.IsPointInSpace(point)) ?? familyInstance.Space;
        }
    }
}
