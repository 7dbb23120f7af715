using Autodesk.Revit.DB;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        public SprinklerDirectionEnum SprinklerDirection => ItemParent.SprinklerDirection;

        public XYZ GetStartPoint()
        {
            return ItemSprinklersHorizontalLine.GetEndPoint(0);
        }

        public XYZ GetEndPoint()
        {
            return ItemSprinklersHorizontalLine.GetEndPoint(1);
        }

        /// <summary>
        /// Only the direction of RangeVector is returned; its length is dropped.
        /// </summary>
        public XYZ GetVectorLine()
        {
            return RangeVector.Normalize();
        }
    }
}
