// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Mechanical.Space and MechanicalFitting
namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal Space(Document document) : base(document)
        {
        }

        public bool IsPointInSpace(XYZ point) => Contains(point);
    }

    public class MechanicalFitting : MEPModel
    {
        internal MechanicalFitting(FamilyInstance owner, PartType partType) : base(owner)
        {
            PartType = partType;
        }

        public PartType PartType { get; }
    }
}
