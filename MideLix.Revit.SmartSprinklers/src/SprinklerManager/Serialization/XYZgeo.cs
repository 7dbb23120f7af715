/*
 * Holds a Revit XYZ point as three public doubles, and GetXyz builds a new XYZ from them,
 * returning null if that construction throws.
 */
using System;
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;

public class XYZgeo
{
    public XYZgeo() { }

    public XYZgeo(XYZ point)
    {
        X = point.X;
        Y = point.Y;
        Z = point.Z;
    }

    public double X;
    public double Y;
    public double Z;

    public XYZ GetXyz()
    {
        try
        {
            return new XYZ(X, Y, Z);
        }
        catch (Exception)
        {
            // ignored
        }

        return null;
    }
}
