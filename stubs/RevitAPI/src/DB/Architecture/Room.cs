// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Architecture.Room
namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room(Document document) : base(document)
        {
        }

        public bool IsPointInRoom(XYZ point) => Contains(point);
    }
}
