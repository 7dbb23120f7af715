using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.MepUtils
{
    public static class MepSystemUtils
    {
        public static ElementId GetSystemTypeId(this Element element)
        {
            // The piping parameter is tried first, then the duct/pipe one. An element with neither
            // gives InvalidElementId.
            return (element.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM) ?? element.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM))
                ?.AsElementId() ?? ElementId.InvalidElementId;
        }

        public static PipingSystemType GetPipingSystemType(this List<Element> elements)
        {
            // The first element whose system type is a piping system type; null when none is.
            return elements.Select(element => element.Document.GetElement(element.GetSystemTypeId()) as PipingSystemType).FirstOrDefault(type => type != null);
        }
    }
}
