/*
 * Holds a decimal distance together with two InsertDataItemRange objects; the constructor sets all
 * three, but the fields stay public and writable.
 */
namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class DistanceData
    {
        public decimal Distance;

        public InsertDataItemRange Contoure1;

        public InsertDataItemRange Contoure2;

        public DistanceData(decimal distance, InsertDataItemRange contoure1, InsertDataItemRange contoure2)
        {
            Distance = distance;
            Contoure1 = contoure1;
            Contoure2 = contoure2;
        }
    }
}
