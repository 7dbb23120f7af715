/*
 * Pairs an XYZ point with a Revit element; the parameterless constructor leaves both null.
 */
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

public class PointElementData(XYZ Point, Element Element)
{
    public XYZ Point = Point;
    public Element Element = Element;

    public PointElementData() : this(null, null) { }
}
