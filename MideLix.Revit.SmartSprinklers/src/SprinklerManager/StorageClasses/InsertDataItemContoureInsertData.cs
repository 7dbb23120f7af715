/*
 * Public-field record carrying a range, pipe type, level, two XYZ points, an InserPipeType and a
 * diameter, with no validation or defaults.
 */
using Autodesk.Revit.DB;

using MideLix.Revit.Extentions.MEP;

using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class InsertDataItemContoureInsertData
    {
        public InsertDataItemRange contoure;
        public PipeType pipeType;
        public Level level;
        public XYZ point0;
        public XYZ point1;
        public InserPipeType inserPipeType;
        public double diameter;
    }
}
