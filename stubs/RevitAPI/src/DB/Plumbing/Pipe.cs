// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Plumbing.Pipe and PipeType
using System.Linq;

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        internal Pipe(Document document) : base(document)
        {
        }

        public PipeType PipeType
        {
            get => Document.GetElement(GetTypeId()) as PipeType;
            set => ChangeTypeId(value.Id);
        }

        public bool IsPlaceholder { get; internal set; }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId,
            XYZ startPoint, XYZ endPoint) => New(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint, false);

        public static Pipe CreatePlaceholder(Document document, ElementId systemTypeId, ElementId pipeTypeId,
            ElementId levelId, XYZ startPoint, XYZ endPoint) => New(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint, true);

        // A new pipe of the type's default size (one inch) on the level.
        internal static Pipe New(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId,
            XYZ startPoint, XYZ endPoint, bool placeholder, double diameter = 1.0 / 12)
        {
            document.CheckModifiable();
            Level level = document.GetElement(levelId) as Level;
            // The system type is not checked here, unlike Revit's Pipe.Create, which rejects an id
            // that is not a piping system type.
            if (!(document.GetElement(pipeTypeId) is PipeType) || level == null || startPoint.DistanceTo(endPoint) < 1e-6)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The pipe type, the level or the points are not valid.");
            }

            var pipe = document.AddElement(new Pipe(document) { TypeId = pipeTypeId, IsPlaceholder = placeholder });
            ModelFile.InitPipe(pipe, systemTypeId ?? ElementId.InvalidElementId, level, startPoint, endPoint, diameter);
            return pipe;
        }

        // A pipe like this one (system, type, level, size, placeholder or not, shared parameter values) between the points, unconnected.
        internal Pipe NewLike(XYZ startPoint, XYZ endPoint)
        {
            ElementId system = (get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM) ?? get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM))?.AsElementId();
            Pipe pipe = New(Document, system, GetTypeId(), LevelId, startPoint, endPoint, IsPlaceholder, Diameter);
            pipe.Parameters.Cast<Parameter>().Where(p => p.IsShared && get_Parameter(p.GUID) != null).ToList().ForEach(p => p.Initialize(get_Parameter(p.GUID).Value));
            return pipe;
        }
    }

    public class PipeType : MEPCurveType
    {
        internal PipeType(Document document) : base(document)
        {
        }
    }
}
