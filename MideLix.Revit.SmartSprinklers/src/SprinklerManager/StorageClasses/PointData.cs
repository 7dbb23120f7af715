/*
 * Holds a point, an optional second point, an InserPipeType and a diameter; the shorter
 * constructors chain to the primary one.
 */
using MideLix.Utilities;
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

public class PointData(XYZ Point, XYZ Point1, InserPipeType PipeType, double Diameter)
{
    public XYZ Point = Point;
    public XYZ Point1 = Point1;
    public InserPipeType PipeType = PipeType;
    /// <summary>
    /// No constructor sets this, so it starts false.
    /// </summary>
    public bool DiameterChange = false;
    public double Diameter = Diameter;

    public PointData() : this(null, null, default, 0) { }

    /// <summary>
    /// Point1 stays null and Diameter stays 0.
    /// </summary>
    public PointData(XYZ Point, InserPipeType PipeType) : this(Point, null, PipeType, 0) { }

    public PointData(XYZ Point, InserPipeType PipeType, double Diameter) : this(Point, null, PipeType, Diameter) { }
}
