using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class LevelUtils
    {
        // The element's level: its reference level parameter, else its level.
        public static Level GetLevel(this Element element)
        {
            ElementId id = element.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM)?.AsElementId() ?? element.LevelId;
            return element.Document.GetElement(id) as Level;
        }

        // The element's own level, else the level of the space it stands in.
        public static Level GetLevelByElementInfoCS(this Element element)
        {
            return element.GetLevel() ?? ElementInfoCS.GetSpatialElement(element)?.Level;
        }
    }
}
