/*
 * Routes pipes from a range's item line to its sprinklers in a Revit model, reusing, splitting or
 * avoiding pipes already there. ConnectSubItems2 walks every sprinkler of every sub-item range and
 * builds a riser off the line, a horizontal leg and a drop to the sprinkler connector.
 * ConnectSprinkler2Pipe connects one sprinkler to a given line in three legs, each checked through
 * AddPipe1 for pipes or fittings already on its path. Both work on the shared document DocH.Doc,
 * and every AddPipe call is followed by AddItemPointData for the new end. Distances below a
 * minimum raise a message where the user may skip the sprinkler or stop; stopping flags it with
 * AddWrongElement and returns false.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using MideLix.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Connects every sprinkler in SubItems to this range's item line. Returns true when all
        /// are processed, and false as soon as Check4Sprinkler fails or the user stops. For each
        /// sprinkler the route runs from dataPoint2 on ItemLine, up or down by the "v" offset to
        /// lineHorPoint1, along the horizontal direction to intersectPoint on the vertical through
        /// the connector, and then to the connector itself. A leg shorter than areaDiameter2 is not
        /// drawn. smData switches how the start point on the line is found.
        /// </summary>
        public bool ConnectSubItems2(XYZ vectorHor, PipeType pipeType,SMData smData = null)
        {
            // With no sub-ranges there is nothing to route, which counts as success.
            if (SubItems == null)
            {
                return true;
            }

            // The default horizontal direction is perpendicular to RangeVector in plan; a non-null
            // vectorHor replaces it.
            XYZ VectorHor = RangeVector.CrossProduct(XYZ.BasisZ);
            if(vectorHor != null) VectorHor = vectorHor;
           
            GetPointsOnItemLine();


            foreach (var subItemRange in SubItems)
            {
                // The parent's sprinkler direction is compared below with each sprinkler's own
                // direction to tag its new pipes as main or child.
                var subItemRangeDirection = subItemRange.ItemParent.SprinklerDirection;

                
                foreach (var item1 in subItemRange.ItemSprinklers)
                {
                    // Regenerated before each sprinkler, so the point-based collectors below work
                    // on geometry that includes pipes added for earlier sprinklers.
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocH.Doc);

                    double areaDiameter = GlobalConstantsSS.Diameter;
                    // Minimum leg length: four diameters less a 0.001 tolerance. With Diameter 0.1
                    // a leg must reach 0.399 to be drawn; a shorter leg is merged into its
                    // neighbouring point.
                    double areaDiameter2 = areaDiameter * 4d - 0.001;
                    
                    var spkDirection = SprinklerManager.GetSprinklerDirection(item1.Sprinkler);
                    
                    InserPipeType insPipeType;
                    // Sprinklers facing the same way as the parent range get main-pipe tagging,
                    // all others child-pipe tagging.
                    if (spkDirection == subItemRangeDirection)
                    {
                        insPipeType = InserPipeType.MainPipe;
                    }
                    else

                    {
                        insPipeType = InserPipeType.ChildPipe;
                    }
 
                    // The connector axis falls back to global Z when the sprinkler has no
                    // connector coordinate system.
                    var spkVector = XYZ.BasisZ;

                    var spkConnectorCS = ConnectorUtils.GetConnectorCoordinateSystem(item1.Sprinkler);

                    if (spkConnectorCS != null)
                    {
                        spkVector = spkConnectorCS.BasisZ;
                    }

                    // The connector origin is preferred; the placement point is used only when no
                    // connector origin is found.
                    var spkPoint1 = ConnectorUtils.GetConnectorOrigin(item1.Sprinkler);
                    var spkPoint2 = item1.LocationPoint;

                    if (spkPoint1 != null)
                    {
                        spkPoint2 = spkPoint1;
                    }

                    var dataPoint = ProjectionUtils.GetPointProjected(ItemLine, spkPoint2);

                    XYZ dataPoint2;
                    
                    // Without smData the start point comes from GetPointDataPoint. With smData it
                    // is the plain projection onto ItemLine, and a pipe passing through that point
                    // is split there so the new branch can join it.
                    if (smData == null)
                    {
                        dataPoint2 = GetPointDataPoint(dataPoint);
                    }
                    else
                    {
                        dataPoint2 = ProjectionUtils.GetPointProjected(ItemLine, spkPoint2);
                        var pipes = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, dataPoint2)
                            .OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();

                        // The split happens only when exactly one pipe contains the point; none or
                        // several leave existing pipes untouched.
                        if (pipes.Count == 1)
                        {
                            SplitPipe(pipes[0] as Pipe, dataPoint2);

                            AddItemPointData(dataPoint2, insPipeType);
                        }
                    }

                    // The "v" offset from GetRangeDelta1 sets how far above (positive) or below
                    // (negative) the line the horizontal leg runs.
                    var spkOffset =SprinklerManager.GetRangeDelta1(item1.Sprinkler,"v");

                    var lineHorPoint1 = dataPoint2 + (XYZ.BasisZ * spkOffset);

                    var lineHor = LineUtils.NewLineUnbound(lineHorPoint1, VectorHor);

                    var lineVer = LineUtils.NewLineUnbound(spkPoint2, XYZ.BasisZ);
                    // The corner point is where the vertical through the connector meets the
                    // horizontal leg. Null means the two unbound lines do not cross, so no
                    // horizontal leg along VectorHor can reach this sprinkler.
                    var intersectPoint = lineVer.GetCurvesIntersectionPoint( lineHor);

                    if (intersectPoint == null)
                    {
                        // Accepting the message skips only this sprinkler; declining flags it and
                        // ends the whole method with false.
                        if (UtilitiesSS.ShowMessageWithContinue(
                                "message006",
                                new Element[] { item1.Sprinkler },
                                new string[]
                                {
                                    item1.Sprinkler.Id.IntOrLong().ToString()
                                }))
                            continue;
                        else
                        {
                            GlobalConstantsSS.AddWrongElement(item1.Sprinkler);
                            return false;
                        }
                    }
                    
                    // Stepping 0.01 back from the corner, against the connector axis, gives the
                    // probe point passed to GetPointsWithMainHorizontal1.
                    var spkPoint3 = intersectPoint + spkVector * -1 * 0.01;
                    var pointEqulas = GetPointsWithMainHorizontal1(lineHor, spkPoint3);

                    // A returned point replaces the start of the horizontal leg. It also becomes
                    // the corner when the vector from it to the connector points exactly against
                    // the connector axis, within 0.001 radians.
                    if (pointEqulas != null)
                    {
                        lineHorPoint1 = pointEqulas;
      
                        var vectorToSprinkler = VectorUtils.GetVector(lineHorPoint1, spkPoint2);
                        var angleToSprinkler = vectorToSprinkler.AngleTo(spkVector);
                    
                        if (Math.Abs(Math.PI - angleToSprinkler) < .001)
                        {
                            intersectPoint = lineHorPoint1;
                        }
                    }

                    // When the corner lies straight above dataPoint2 (angle to Z under 0.001),
                    // there is no horizontal leg, so both points collapse onto dataPoint2.
                    var dd = (intersectPoint - dataPoint2).Normalize();
                    var dd2 = XYZ.BasisZ.AngleTo(dd);
                    if (dd2 < 0.001)
                    {
                        lineHorPoint1 = dataPoint2;
                        intersectPoint = dataPoint2;
                    }

                    // A riser shorter than areaDiameter2 is not drawn, and the horizontal leg then
                    // starts at dataPoint2 itself.
                    if (dataPoint2.DistanceTo(lineHorPoint1) < areaDiameter2)
                    {
                        lineHorPoint1 = dataPoint2;
                    }
                    else if (intersectPoint.DistanceTo(lineHorPoint1) > areaDiameter2)
                    {
                        // Before the riser is handled, Check4Sprinkler runs at areaDiameter2 above
                        // and below lineHorPoint1; either one failing ends the method with false.
                        var checkPoint = lineHorPoint1 + XYZ.BasisZ * areaDiameter2;

                        if (!Check4Sprinkler( dataPoint2 , checkPoint, areaDiameter2, item1.Sprinkler)) return false;

                        checkPoint = lineHorPoint1 + XYZ.BasisZ * -1 * areaDiameter2;

                        if (!Check4Sprinkler(dataPoint2, checkPoint, areaDiameter2, item1.Sprinkler)) return false;

                        
                        // With no pipe at lineHorPoint1, a new riser is drawn, but only when it
                        // runs parallel or antiparallel to the connector axis. With exactly one
                        // pipe there, that pipe is split instead; with two or more, nothing is
                        // done.
                        var pips = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, lineHorPoint1)
                            .OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                        if (pips.Count == 0)
                        {
                            var horDirection = (dataPoint2 - lineHorPoint1).Normalize();
                            var ang4 = horDirection.AngleTo(spkVector);

                            if (Math.Abs(ang4) < 0.001 || Math.Abs(Math.PI - ang4) < 0.001)
                            {
                                var pips2 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, dataPoint2)
                                    .OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                                // Three pipes at dataPoint2 mark an existing junction. The riser
                                // then starts from an end of the pipe that is parallel to the
                                // riser, rather than from dataPoint2.
                                if (pips2.Count == 3)
                                {
                                    foreach (var p in pips2)
                                    {
                                        var pipeCurve = LocationUtils.GetLocationCurveCurve(p);
                        
                                        var ang5 = pipeCurve.GetVectorOfCurve().AngleTo(horDirection);
                                        if (Math.Abs(ang5) < 0.001 || Math.Abs(Math.PI - ang5) < 0.001)
                                        {
                                            var p1 = CurveUtils.GetEndPoint(pipeCurve, 0);
                                            var p2 = CurveUtils.GetEndPoint(pipeCurve, 1);
                            
                                            var dist1 = VectorUtils.GetDistanceByVector(lineHorPoint1, p1, spkVector);
                                            var dist2 = VectorUtils.GetDistanceByVector(lineHorPoint1, p2, spkVector);
                            
                                            // Both ends must lie more than 0.001 from
                                            // lineHorPoint1 by GetDistanceByVector, and the end
                                            // with the smaller value is taken. The first matching
                                            // pipe wins and the loop stops there.
                                            if (dist1 > 0.001 && dist2 > 0.001)
                                            {
                                                dataPoint2 = p1;
    
                                                if (dist1 > dist2)
                                                {
                                                    dataPoint2 = p2;
                                                }
                                                
                                                break;
                                            }
                                        }
                                    }
                                }

                                AddPipe(dataPoint2, lineHorPoint1, areaDiameter, pipeType, insPipeType);
                                AddItemPointData(lineHorPoint1, insPipeType);
                            }
                        }
                        else if (pips.Count == 1)
                        {
                            SplitPipe(pips[0] as Pipe, lineHorPoint1);
                        }
                    }

                    // A horizontal leg shorter than areaDiameter2 is not drawn, and the corner
                    // moves to its start.
                    if (lineHorPoint1.DistanceTo(intersectPoint) < areaDiameter2)
                    {
                        intersectPoint = lineHorPoint1;
                    }
                    else
                    {
                        // Pipes within a cube of half a diameter plus 0.001 around the corner are
                        // searched. A pipe that is collinear with the planned leg and overlaps it
                        // in both directions already covers the leg, so no duplicate is added.
                        var tt = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(DocH.Doc, intersectPoint, areaDiameter/2 + 0.001)
                            .OfClass(typeof(Pipe)).WhereElementIsNotElementType();
                        var pips = tt.ToList();
                        var pipeOnPath = false;
                        if (pips.Count > 0)
                        {
                            var lineCheck = LineUtils.NewLineBound(lineHorPoint1, intersectPoint);
                            
                            foreach (var pip in pips)
                            {
                                if (!(pip is Pipe pipe)) continue;

                                var pipeCurve = LocationUtils.GetLocationCurveCurve(pipe);

                                if (lineCheck.IsCollinearCurves(pipeCurve)
                                    && lineCheck.IsOnCurve(pipeCurve, 0.001)
                                    && pipeCurve.IsOnCurve(lineCheck, 0.001))
                                {
                                    pipeOnPath = true;
                                    break;
                                }
                            }
                        }

                        if (!pipeOnPath)
                        {
                            AddPipe(lineHorPoint1, intersectPoint, areaDiameter,  pipeType, insPipeType);
                            AddItemPointData(intersectPoint, insPipeType);
                        }
                    }

                    // Checks the drop from corner to connector. Below areaDiameter2, message011
                    // shows the minimum and then the actual value in document units, and the user
                    // can skip or stop as in the missing-corner case.
                    var deltsDist = VectorUtils.GetDistanceByVector(spkPoint2, intersectPoint, spkVector);

                    if (deltsDist < areaDiameter2)
                    {
                        var dist3 = deltsDist.Document_Length_DUT_FromApi(DocH.Doc);
                        var dist4 = areaDiameter2.Document_Length_DUT_FromApi(DocH.Doc);

                        if (UtilitiesSS.ShowMessageWithContinue(
                                "message011",
                                new Element[] { item1.Sprinkler },
                                new string[]
                                {
                                    dist4.ToString(),
                                    dist3.ToString(),
                                    item1.Sprinkler.Id.IntOrLong().ToString()
                                }))
                            continue;
                        else
                        {
                            GlobalConstantsSS.AddWrongElement(item1.Sprinkler);
                            return false;
                        }
                    }

                    else
                    {
                        // CheckMainSprinklerOnVertical returning true is handled like a missing
                        // corner, with message006.
                        if (CheckMainSprinklerOnVertical(intersectPoint, spkPoint2))
                        {
                            if (UtilitiesSS.ShowMessageWithContinue("message006",
                                       new Element[] { item1.Sprinkler },
                                       new string[] {item1.Sprinkler.Id.IntOrLong().ToString()}) )
                                continue;
                            
                            GlobalConstantsSS.AddWrongElement(item1.Sprinkler);
                            return false;
                        }
                        else
                        {
                            // With exactly one pipe within 0.005 of the corner, the corner snaps
                            // to whichever end lies within 0.001 by GetDistanceByVector, so the
                            // drop joins that end exactly.
                            var pips = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(DocH.Doc, intersectPoint, 0.005)
                                .OfClass(typeof(Pipe)).WhereElementIsNotElementType();
                            var pips2 = pips.ToList();
                            if(pips2.Count > 0)
                            {
                                if (pips2.Count == 1)
                                {
                                    var pipe1 = LocationUtils.GetLocationCurveCurve(pips2[0]);

                                    var partPnt1 = CurveUtils.GetEndPoint(pipe1, 0);
                                    var partPnt2 = CurveUtils.GetEndPoint(pipe1, 1);

                                    var dist1 = VectorUtils.GetDistanceByVector(intersectPoint, partPnt1, spkVector);

                                    var dist2 = VectorUtils.GetDistanceByVector(intersectPoint, partPnt2, spkVector);

                                    if (dist1 < .001)
                                    {
                                        intersectPoint = partPnt1;
                                    }
                                    else if (dist2 < .001)
                                    {
                                        intersectPoint = partPnt2;
                                    }
                                }
                            }
                            
                            // The drop from the corner to the connector closes the route for this
                            // sprinkler.
                            AddPipe(intersectPoint,spkPoint2,areaDiameter, pipeType, insPipeType);
                            AddItemPointData(spkPoint2, insPipeType);
                        }
                    }
                }
            }

            // Reached only after every sprinkler in every sub-range was processed or skipped.
            return true;
        }


        /// <summary>
        /// Connects a single sprinkler to foundLine in three legs: sprinkler to intersectPoint,
        /// intersectPoint to lineHorPoint1, and lineHorPoint1 to dataPoint, the projection of the
        /// connector on foundLine. Each leg goes through AddPipe1, and a leg that meets an existing
        /// element ends the route there. Returns false only when the user stops or AddPipe1 fails.
        /// pipe is used only to find a level when neither mainPipeLevel nor the sprinkler provides
        /// one.
        /// </summary>
        public bool ConnectSprinkler2Pipe(FamilyInstance sprinkler, Line foundLine, Pipe pipe,
            Level mainPipeLevel = null)

        {
            PipeType pipeType = null;

            pipeType = GlobalConstantsSS.Sprinkler_PipeType;

            var itemLine = foundLine;
            // The horizontal leg runs perpendicular to foundLine in plan.
            var itemLineVector = itemLine.GetVectorOfCurve().CrossProduct(XYZ.BasisZ);

            DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocH.Doc);

            double areaDiameter = GlobalConstantsSS.Diameter;

            // Here the minimum leg length comes from MinHorizontalAndVerticalOffset less 0.001,
            // not from the diameter as in ConnectSubItems2.
            double areaDiameter2 = GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001;

            SprinklerManager.GetSprinklerDirection(sprinkler);

            var spkVector = XYZ.BasisZ;

            var spkConnectorCS = ConnectorUtils.GetConnectorCoordinateSystem(sprinkler);
            if (spkConnectorCS != null)
            {
                spkVector = spkConnectorCS.BasisZ;
            }

            var spkPoint1 = ConnectorUtils.GetConnectorOrigin(sprinkler);
            var spkPoint2 = sprinkler.GetLocationPointPoint();
            if (spkPoint1 != null)
            {
                spkPoint2 = spkPoint1;
            }

            var dataPoint = ProjectionUtils.GetPointProjected(itemLine, spkPoint2);
            
            double spkOffset1 = SprinklerManager.GetRangeDelta1(sprinkler,"v");

            var lineHorPoint1 = dataPoint + (XYZ.BasisZ * spkOffset1);

            var lineHor = LineUtils.NewLineUnbound(lineHorPoint1, itemLineVector);


            var lineVer = LineUtils.NewLineUnbound(spkPoint2, XYZ.BasisZ);
            var intersectPoint = lineVer.GetCurvesIntersectionPoint(lineHor);

            // Without a corner point, accepting the message returns true and leaves the sprinkler
            // unconnected; declining flags it and returns false.
            if (intersectPoint == null)
            {
                if (UtilitiesSS.ShowMessageWithContinue(
                        "message006",
                        new Element[] { sprinkler },
                        new string[]
                        {
                            sprinkler.Id.IntOrLong().ToString()
                        }))
                    return true;
                else
                {
                    GlobalConstantsSS.AddWrongElement(sprinkler);
                    return false;
                }
            }

            // When the projection, both offsets and the connector all lie on one line, the route
            // collapses to a single straight pipe from the connector to dataPoint.
            if (PointUtils.ArePointsOnOneLine(DocH.Doc, dataPoint, lineHorPoint1, intersectPoint, spkPoint2))
            {
                intersectPoint = dataPoint;
                lineHorPoint1 = dataPoint;
            }

            // The drop from connector to corner must reach areaDiameter2. message011 receives the
            // minimum first and the actual distance second, both in document units.
            var dist7 = VectorUtils.GetDistanceByVector(spkPoint2, intersectPoint, spkVector);

            if (dist7 < areaDiameter2)
            {
                var dist3 = areaDiameter2.Document_Length_DUT_FromApi(DocH.Doc);
                var dist4 = dist7.Document_Length_DUT_FromApi(DocH.Doc);

                if (UtilitiesSS.ShowMessageWithContinue(
                        "message011",
                        new Element[] { sprinkler},
                        new string[]
                        {
                            dist3.ToString(),
                            dist4.ToString(),
                            sprinkler.Id.IntOrLong().ToString()
                        }))
                    return true;
                else
                {
                    GlobalConstantsSS.AddWrongElement(sprinkler);
                    return false;
                }
            }

            // action is shared with AddPipe1. "" means draw the leg as planned, and "Cancel" ends
            // the method with true without drawing. "Splited" means the leg was shortened to an
            // element that was split or deleted, and the route ends after that leg is drawn.
            string action;
            bool elementOnPath1 = false;
            double areaDiameter1 = GlobalConstantsSS.Diameter;

            action = "";

            // Seeds ItemSprinklers with this sprinkler when the list is null or empty.
            if (ItemSprinklers.IsNullOrEmptyIList() && sprinkler != null)
            {
                ItemSprinklers = new List<InsertDataItemSprinkler>()
                {
                    new InsertDataItemSprinkler(sprinkler) 
                };
            }
            
            // Level precedence: the argument, then the sprinkler's level, then the pipe's level.
            mainPipeLevel ??= sprinkler.GetLevelByElementInfoCS();
            if (mainPipeLevel == null && pipe != null)
            {
                mainPipeLevel = pipe.GetLevelByElementInfoCS();
            }

            // First leg, connector to corner; AddPipe1 may move intersectPoint onto an element met
            // on the way.
            if (!AddPipe1(sprinkler, ref spkPoint2, ref intersectPoint, areaDiameter1, pipeType, ref action,
                    ref elementOnPath1))
            {
                return false;
            }

            if (action == "Cancel")
            {
                return true;
            }

            if (action == "Splited")
            {
                // Both ends are recorded because the connector end of the first leg is new as
                // well.
                AddPipe(spkPoint2, intersectPoint, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                AddItemPointData(spkPoint2, InserPipeType.ChildPipe);
                AddItemPointData(intersectPoint, InserPipeType.ChildPipe);
                return true;
            }
          
            else if (action == "")
            {
                AddPipe(spkPoint2, intersectPoint, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                AddItemPointData(spkPoint2, InserPipeType.ChildPipe);
                AddItemPointData(intersectPoint, InserPipeType.ChildPipe);
            }

            // An element on the path that was neither split nor deleted still ends the route after
            // this leg.
            if (elementOnPath1)
            {
                return true;
            }

            // The second leg, corner to horizontal start, must also reach areaDiameter2 before it
            // is checked and drawn.
            if (intersectPoint.DistanceTo(lineHorPoint1) < areaDiameter2)
            {
                var dist3 = areaDiameter2.Document_Length_DUT_FromApi(DocH.Doc);
                var dist4 = intersectPoint.DistanceTo(lineHorPoint1).Document_Length_DUT_FromApi(DocH.Doc);

                if (UtilitiesSS.ShowMessageWithContinue(
                        "message011",
                        new Element[] { sprinkler },
                        new string[]
                        {
                            dist3.ToString(),
                            dist4.ToString(),
                            sprinkler.Id.IntOrLong().ToString()
                        }))
                    return true;
                else
                {
                    GlobalConstantsSS.AddWrongElement(sprinkler);
                    return false;
                }
            }

            action = "";

            // AddPipe1 may move lineHorPoint1 onto an element met on this leg.
            if (!AddPipe1(sprinkler, ref intersectPoint, ref lineHorPoint1, areaDiameter1, pipeType, ref action,
                    ref elementOnPath1))
            {
                return false;
            }

            if (action == "Cancel")
            {
                return true;
            }

            // Measured after AddPipe1, so a leg shortened to an element point is compared at its
            // new length.
            if (intersectPoint.DistanceTo(lineHorPoint1) < areaDiameter2)
            {
                var dist3 = areaDiameter2.Document_Length_DUT_FromApi(DocH.Doc);
                var dist4 = intersectPoint.DistanceTo(lineHorPoint1).Document_Length_DUT_FromApi(DocH.Doc);

                if (UtilitiesSS.ShowMessageWithContinue(
                        "message011",
                        new Element[] { sprinkler },
                        new string[]
                        {
                            dist3.ToString(),
                            dist4.ToString(),
                            sprinkler.Id.IntOrLong().ToString()
                        }))
                {
                    // the element met has been split or deleted already: join its point
                    if (intersectPoint.DistanceTo(lineHorPoint1) > 0.001)
                    {
                        AddPipe(intersectPoint, lineHorPoint1, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                        AddItemPointData(lineHorPoint1, InserPipeType.ChildPipe);
                    }
                    return true;
                }
                else
                {
                    GlobalConstantsSS.AddWrongElement(sprinkler);
                    return false;
                }
            }
            else if (action == "Splited")
            {
                AddPipe(intersectPoint, lineHorPoint1, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                AddItemPointData(lineHorPoint1, InserPipeType.ChildPipe);
                return true;
            }
            else if (action == "")
            {
                AddPipe(intersectPoint, lineHorPoint1, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                AddItemPointData(lineHorPoint1, InserPipeType.ChildPipe);
            }

            if (elementOnPath1)
            {
                return true;
            }

            // Third leg, from the horizontal start back to dataPoint on foundLine.
            var dist5 = lineHorPoint1.DistanceTo(dataPoint);

            // A leg of 0.001 or less is ignored silently. A short but nonzero leg raises
            // message011, and continuing only moves lineHorPoint1 to dataPoint without drawing
            // that leg.
            if (dist5 < areaDiameter2)
            {
                if (dist5 > 0.001)
                {
                    var dist3 = areaDiameter2.Document_Length_DUT_FromApi(DocH.Doc);
                    var dist4 = dist5.Document_Length_DUT_FromApi(DocH.Doc);

                    if (UtilitiesSS.ShowMessageWithContinue(
                            "message011",
                            new Element[] { sprinkler },
                            new string[]
                            {
                                dist3.ToString(),
                                dist4.ToString(),
                                sprinkler.Id.IntOrLong().ToString()
                            }))
                        lineHorPoint1 = dataPoint;
                    else
                    {
                        GlobalConstantsSS.AddWrongElement(sprinkler);
                        return false;
                    }
                }
            }
            else
            {
                action = "";

                // AddPipe1 may move dataPoint onto an element met on this leg.
                if (!AddPipe1(sprinkler, ref lineHorPoint1, ref dataPoint, areaDiameter1, pipeType, ref action,
                        ref elementOnPath1))
                {
                    return false;
                }

                if (action == "Cancel")
                {
                    return true;
                }

                if (action == "Splited")
                {
                    AddPipe(lineHorPoint1, dataPoint, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                    AddItemPointData(dataPoint, InserPipeType.ChildPipe);
                    return true;
                }

                if (action == "")
                {
                    AddPipe(lineHorPoint1, dataPoint, areaDiameter1, pipeType, InserPipeType.ChildPipe, mainPipeLevel);
                    AddItemPointData(dataPoint, InserPipeType.ChildPipe);
                }
            }

            return true;
        }
        
        
        /// <summary>
        /// Convenience overload for callers that do not need the list of elements found on the
        /// path.
        /// </summary>
        private bool AddPipe1(FamilyInstance sprinkler, ref XYZ point1, ref XYZ point2, double diameter, 
            PipeType pipeType ,ref string action, ref bool elementOnPath)
        {
            List<PointElementData> lpd = null;
            return(AddPipe1(sprinkler, ref point1, ref point2, diameter, pipeType, ref action, ref elementOnPath, ref lpd));
        }

        /// <summary>
        /// Checks the segment from point1 to point2 through GetElements and returns false if that
        /// call fails. When elements lie on the path, it sets elementOnPath and looks at the one
        /// nearest point1. If that element is a pipe whose type prefers tap junctions, or a family
        /// instance, it splits the pipe or deletes the fitting at that point, moves point2 there
        /// and sets action to "Splited".
        /// </summary>
        private bool AddPipe1(FamilyInstance sprinkler, ref XYZ point1, ref XYZ point2, double diameter, 
            PipeType pipeType ,ref string action, ref bool elementOnPath, ref List<PointElementData> lpd)
        {
            // lpd is read right after GetElements succeeds, so GetElements must leave it non-null
            // on that path. GetElements may also change both points and action.
            if (!GetElements(ref point1, ref point2, ref lpd, ref action, sprinkler, false)) return false;

            if (lpd.Count > 0)
            {
                elementOnPath = true;

                // A ref parameter cannot be captured in a lambda, so point1 is copied to a local
                // before the LINQ query.
                var point3 = point1;

                var nearestElement = lpd
                    .Select(item => new { item, dist = point3.DistanceTo(item.Point) })
                    .OrderBy(b => b.dist)
                    .Select(b => new { b.dist, b.item })
                    .FirstOrDefault()?.item;
                    
                if (nearestElement != null)
                {
                    // Pipes whose type prefers another junction type, and other kinds of element,
                    // are left alone; elementOnPath stays true but action is unchanged.
                    if (nearestElement.Element is Pipe pipe && pipe.PipeType.GetPreferredJunctionType() == JunctionType.Tap)
                    {
                        SplitPipe1(pipe, nearestElement.Point);
                        point2 = nearestElement.Point;
                        action = "Splited";
                        return true;
                    }

                    if (nearestElement.Element is FamilyInstance fi)
                    {
                        DeleteFitting(fi);

                        point2 = nearestElement.Point;
                        action = "Splited";
                        return true;
                    }
                }
            }

            return true;
        }
    }
}
