// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.BuiltInParameter
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        FAMILY_CONTENT_PART_TYPE = -1002001,
        FAMILY_HOSTING_BEHAVIOR = -1002103,
        ROOM_AREA = -1006902,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1001529,
        IS_PRESET_VISIBLE = -1010101,
        RBS_START_LEVEL_PARAM = -1114132,
        RBS_OFFSET_PARAM = -1114000,
        RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM = -1140325,
        RBS_PIPING_SYSTEM_TYPE_PARAM = -1140326,
        RBS_PIPE_DIAMETER_PARAM = -1140221
    }
}
