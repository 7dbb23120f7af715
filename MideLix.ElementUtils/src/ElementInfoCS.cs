using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using MideLix.Geometry;

namespace MideLix.ElementUtils
{
    public class ElementInfoCS
    {
        public ElementInfoCS(Element element, bool defineSpatialElement)
        {
            Element = element;
        }

        public Element Element { get; set; }

        public static SpatialElement GetSpatialElement(Element element, bool searchInLinks = true)
        {
            if (element is SpatialElement spatialElement)
            {
                return spatialElement;
            }
            return element is FamilyInstance familyInstance ? (SpatialElement)familyInstance.Space ?? familyInstance.Room : null;
        }

        public static SpatialElement GetSpatialElement(ElementInfoCS elementInfo, bool searchInLinks = true)
        {
            return GetSpatialElement(elementInfo.Element, searchInLinks);
        }

        public static SpatialElement GetSpace(FamilyInstance familyInstance)
        {
            return familyInstance.Space;
        }
    }
}
