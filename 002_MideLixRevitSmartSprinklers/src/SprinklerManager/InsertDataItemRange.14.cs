namespace MideLix.Revit.SmartSprinklers.SprinklerManager;

public class InsertDataItemRange
{
    public double RiserDiameter = -1.0;
}
