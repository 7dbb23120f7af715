/*
 * Pairs an XYZ point with a string identifier in public fields.
 */
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

public class LeadingPointData
{
    public XYZ Point;
    public string UID;
}
