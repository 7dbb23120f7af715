/*
 * Holds a sprinkler family instance and two XYZ points, all in public fields.
 */
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

public class InsertDataItemSprinkler
{
    /// <summary>
    /// Leaves every field null.
    /// </summary>
    public InsertDataItemSprinkler() { }
    public InsertDataItemSprinkler(FamilyInstance sprinkler)
    {
        Sprinkler = sprinkler;
    }
    public FamilyInstance Sprinkler;
    public XYZ LocationPoint;
    public XYZ PointProjected;
}
