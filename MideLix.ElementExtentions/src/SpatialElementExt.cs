using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MideLix.ElementUtils;
using Autodesk.Revit.DB.Mechanical;

namespace MideLix.ElementExtentions
{
    public static class SpatialElementExt
    {
        public static List<FamilyInstance> GetAllFamilyInstancesInSpatialElements(List<SpatialElement> spatialElements, List<long> categoryIds)
        {
            List<ElementId> spaceIds = spatialElements.Select(s => s.Id).ToList();
            return spatialElements.Select(s => s.Document).Distinct().SelectMany(d => new FilteredElementCollector(d).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
                .Where(f => (categoryIds == null || categoryIds.Contains(f.GetCategoryId())) && spaceIds.Contains(ElementInfoCS.GetSpatialElement(f)?.Id)).ToList();
        }

        public static SpatialElement GetSpace(this FamilyInstance familyInstance, List<SpatialElement> spatialElements = null, bool searchInLinks = true)
        {
            XYZ point = (familyInstance.Location as LocationPoint)?.Point;
            return spatialElements?.OfType<Space>().FirstOrDefault(space => point != null && space.IsPointInSpace(point)) ?? familyInstance.Space;
        }
    }
}
