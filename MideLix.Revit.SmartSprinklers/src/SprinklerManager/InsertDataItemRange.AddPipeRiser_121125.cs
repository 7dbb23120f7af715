/*
 * Adds a vertical riser pipe between two points, or takes over what already stands there.
 * GetElements gathers elements near the points, and the one closest to point1 decides the path. A
 * pipe starts a search for existing vertical pipes spanning the segment. A fitting sitting at
 * point1 is removed and its connected pipes go to ProceedFoundPipes. Any other element, or no
 * element at all, leads to AddPipe followed by AddItemPointData. Conflicts go through
 * ShowMessageWithContinue, and the elements involved are passed to AddWrongElement when that call
 * returns false.
 */
using System;
using Ac.AppApi;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Geometry;
using MideLix.ElementUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.UnitUtilities;
using MideLix.MepUtils;
using MideLix.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Returns true when a riser is added, existing pipes are taken over, or the message call
        /// returns true. Returns false when GetElements fails, conflicting elements are recorded,
        /// or any exception is thrown.
        /// </summary>
        public bool AddPipeRiser_121125(Line line, RuleParameterSet rpsCommon, XYZ point1, XYZ point2, double diameter, PipeType pipeType, InserPipeType inserPipeType, Level referenceLevel = null, bool isRangePipe = false)
        {
            try
            {
                string errMsg = "";
                List<PointElementData> els = null;
                // GetElements receives point1 and point2 by ref, so every later step works on the
                // points as it leaves them; a false result stops the method before any change.
                if (!GetElements(ref point1, ref point2, ref els, ref errMsg, null, false))
                {
                    return false;
                }
                if (els.Count > 0)
                {
                    // Regenerates the document so the point query below works on current model
                    // geometry.
                    DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
                    var pipes = new List<Pipe>();
                    PointElementData closest;
                    {
                        // Pipes at point1 are collected here; they feed GetMaxDiameter and
                        // ProceedFoundPipes, and the fitting branch appends more.
                        var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, point1).OfClass(typeof(Pipe));
                        foreach (Element item in collector)
                        {
                            if (item is Pipe pipe)
                            {
                                pipes.Add(pipe);
                            }
                        }
                    }
                    var pp = point1;
                    // Sorts candidates by distance to point1 and keeps the nearest; els is not
                    // empty here, so closestPair is not null, and its dist is reused by the
                    // fitting branch.
                    var closestPair = els.Select(item => new { item, dist = pp.DistanceTo(item.Point) }).OrderBy(b => b.dist).Select(b => new { dist = b.dist, item = b.item }).FirstOrDefault();
                    closest = closestPair.item;
                    if (closest != null)
                    {
                        if (closest.Element is Pipe)
                        {
                            DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
                            // The value from GetMaxDiameter is doubled, for example 0.25 becomes
                            // 0.5, and used as the clearance that pushes the two search ends along
                            // line.Direction in opposite senses.
                            double maxDiameter = GetMaxDiameter(point1, pipes) * 2;
                            var vectorP = VectorUtils.GetVector(point1, point2);
                            var startP = point1 + line.Direction * maxDiameter;
                            var endP = point2 + line.Direction * maxDiameter * -1;
                            // A further 0.1 of the point1-to-point2 vector moves startP toward
                            // point2 and endP back toward point1.
                            startP += vectorP * 0.1;
                            endP += vectorP * -0.1;
                            var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(DocH.Doc, startP, endP).OfClass(typeof(Pipe));
                            // Yields one row per tessellated endpoint of each pipe in the outline
                            // whose direction from point1 to its farthest point is vertical. Rows
                            // are sorted by diameter, largest first, so the first row belongs to
                            // the widest pipe.
                            var pipesToRemove = (from item1 in collector
                                                 let pipe = item1 as Pipe
                                                 let jt = MepCurveUtils.GetPreferredJunctionType(pipe.PipeType)
                                                 let location = LocationUtils.GetLocationCurveCurve(pipe)
                                                 let endPoints = CurveUtils.GetPointsTessellated(location)
                                                 let distPoint = PointUtils.GetMostDistantPoint(location, point1)
                                                 let line2distPoint = LineUtils.NewLineBound(point1, distPoint)
                                                 let vector = VectorUtils.GetVector(point1, distPoint)
                                                 let isVertical = VectorUtils.IsVertical(vector)
                                                 let diameter1 = SprinklerManager.GetDiameter(pipe)
                                                 from ppps in endPoints
                                                 let epDist1 = point1.DistanceTo(ppps)
                                                 let epDist2 = point2.DistanceTo(ppps)
                                                 where isVertical
                                                 orderby diameter1 descending
                                                 select new { epDist1, epDist2, diameter1, jt, line2distPoint, isVertical, vector, item = pipe })
                                .ToList();
                            if (pipesToRemove.Count() != 0)
                            {
                                // Exactly two endpoints within 0.001 of point1 or point2 means one
                                // straight pipe already spans the segment. For example, a line
                                // pipe from point1 to point2 tessellates to two rows, both at
                                // distance 0. Any other count is treated as a conflict.
                                if (pipesToRemove.Where(item => item.epDist1 < 0.001 || item.epDist2 < 0.001).Count() != 2)
                                {
                                    var pipesToRemove1 = FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(DocH.Doc, point1, point2).OfClass(typeof(Pipe)).ToArray();
                                    var closest1 = pipesToRemove.FirstOrDefault();
                                    if (closest1 != null)
                                    {
                                        // When a vertical pipe was found, only the widest one is
                                        // reported instead of every pipe in the unpadded outline.
                                        pipesToRemove1 = [closest1.item];
                                    }
                                    // A true result ends the method as success, without marking
                                    // any element.
                                    if (UtilitiesSS.ShowMessageWithContinue(Ac.Mui.Localization.GetString("message030"), pipesToRemove1, null))
                                    {
                                        return true;
                                    }
                                    foreach (Element item in pipesToRemove1)
                                    {
                                        GlobalConstantsSS.AddWrongElement(item);
                                    }
                                    return false;
                                }
                                // The existing riser is kept, and the pipes at point1 are
                                // processed instead of a new pipe being drawn.
                                ProceedFoundPipes(rpsCommon, point1, pipes);
                                return true;

                            }
                        }
                        else if (closest.Element is FamilyInstance fi)
                        {
                            // Pipes attached to the fitting join those already found at point1.
                            foreach (Element item1 in fi.GetConnectedElements())
                            {
                                if (item1 is Pipe pipe)
                                {
                                    pipes.Add(pipe);
                                }
                            }
                            // A fitting within 0.001 of point1 is disconnected and deleted, then
                            // its pipes are processed and the point is recorded.
                            if (closestPair.dist < 0.001)
                            {
                                var Origins = new List<XYZ>();
                                var connectorsPair = new List<ConnectorsPair>();
                                fi.DisconnectElement(ref Origins, ref connectorsPair);
                                DeleteFitting(fi);
                                ProceedFoundPipes(rpsCommon, point1, pipes);
                                AddItemPointData(point1, inserPipeType);
                                return true;
                            }
                            // A fitting away from point1 is a conflict; the pipes at point1 and
                            // those attached to the fitting are reported.
                            if (UtilitiesSS.ShowMessageWithContinue("message030", pipes.ToArray(), null))
                            {
                                return true;
                            }
                            foreach (Element item in pipes)
                            {
                                GlobalConstantsSS.AddWrongElement(item);
                            }
                            return false;
                        }
                    }
                }
                // Reached when no element was found, when the nearest is neither a pipe nor a
                // family instance, or when no vertical pipe lies in the search outline.
                AddPipe(point1, point2, diameter, pipeType, inserPipeType, referenceLevel, isRangePipe);
                AddItemPointData(point1, inserPipeType);
                return true;
            }
            catch (Exception)
            {
            }
            // Exceptions are swallowed, so any failure shows only as a false result.
            return false;
        }
    }
}
