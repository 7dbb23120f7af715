/*
 * Stores a pipe's two end points, optional split points, center, diameter, and the inserted pipe
 * with its string id.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;


public class InsertPipeItem
{
    public XYZ Point0;
    public XYZ Point1;
    public List<XYZ>? SplitPoints;
    public XYZ PointCenter;
    public double Diameter;

    public Pipe InsertedPipe;
    public string PipeUid;

    internal void AddSplitPoint(XYZ point)
    {
        // SplitPoints stays null until the first point is added, when the list is created.
        if (SplitPoints == null)
        {
            SplitPoints = new List<XYZ>();
        }
        SplitPoints.Add(point);
    }

    /// <summary>
    /// Returns a new list with Point0 then Point1; a null field becomes a null entry.
    /// </summary>
    internal List<XYZ> GetEndPoints()
    {
        List<XYZ> endPoints = new List<XYZ>();
        try
        {
            endPoints.Add(Point0);
            endPoints.Add(Point1);
        }
        catch (Exception)
        {
        }

        return endPoints;
    }
}
