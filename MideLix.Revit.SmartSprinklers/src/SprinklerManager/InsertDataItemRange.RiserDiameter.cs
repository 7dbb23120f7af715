/*
 * Adds a public riser diameter field to the partial InsertDataItemRange class.
 */
namespace MideLix.Revit.SmartSprinklers.SprinklerManager;

public partial class InsertDataItemRange
{
    /// <summary>
    /// Starts at -1.0 until a diameter is assigned.
    /// </summary>
    public double RiserDiameter = -1.0;
}
