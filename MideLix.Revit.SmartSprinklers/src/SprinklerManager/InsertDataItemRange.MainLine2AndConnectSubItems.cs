/*
 * Routes pipe from sprinklers to the range's main line, ItemLine, by building runs of points: a
 * projection onto ItemLine, a rise, a horizontal leg and a final leg to the sprinkler connector.
 * InsertSprinklerPipePlaceholder4MainLine2 handles one sprinkler, drawing pipes with AddPipe and
 * recording each bend in ItemPointData so later projections can reuse them. ConnectSubItems and
 * ConnectSubItems1 walk every sprinkler of every entry in SubItems and emit child-pipe
 * placeholders through CreatePlaceholder, using different rules for short legs. Segments shorter
 * than a global minimum are merged, confirmed by the user, or reported, and a rejected sprinkler
 * is passed to GlobalConstantsSS.AddWrongElement.
 */
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities.Extensions; //IntOrLong
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using MideLix.Geometry;
using MideLix.ElementUtils;
using MideLix.ElementExtentions;
using MideLix.MepUtils;



namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        //insert pipline with sprinkler
        public bool InsertSprinklerPipePlaceholder4MainLine2(FamilyInstance Sprinkler, PipeType pipeType, XYZ LocationPoint, XYZ PointProjected, XYZ vectorHorizontal, Level mainPipeLevel)
        {
            // Any exception is swallowed and falls through to the final return false.
            try
            {
                var d0 = GlobalConstantsSS.Diameter;
                // The 0.001 tolerance lets a length exactly at the minimum pass: with a minimum of
                // 0.1, minorf is 0.099, so a 0.0995 segment is accepted.
                var minorf = GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001;

                var level = Sprinkler.GetLevelByElementInfoCS();
                // If both the sprinkler level and mainPipeLevel are null, level stays null and is
                // passed to AddPipe as is.
                if (level == null && mainPipeLevel != null) { level = mainPipeLevel; }

                var sprinklerVector = XYZ.BasisZ;
                var spriConnectorTrcnsform = Sprinkler.GetConnectorCoordinateSystem();
                if (spriConnectorTrcnsform != null)
                {
                    // The final leg is measured along the connector's Z axis, or global Z when the
                    // sprinkler has no connector coordinate system.
                    sprinklerVector = spriConnectorTrcnsform.BasisZ;
                }

                XYZ P1 = null;
                XYZ P1_1 = null;
                XYZ P2 = null;
                XYZ P3 = null;



                //find  P3
                P3 = Sprinkler.GetConnectorOrigin();
                // P2 is the foot of the connector on ItemLine, reused from an existing point when
                // GetPointDataPoint returns one.
                XYZ P3_P = ProjectionUtils.GetPointProjected(ItemLine, P3);
                P2 = GetPointDataPoint(P3_P);


                if (P2 == null)
                {
                    P2 = PointUtils.CloneXYZ(P3_P);
                    // A new projection point is registered as a main-pipe point for later lookups.
                    ItemPointData.Add(new PointData(P2, InserPipeType.MainPipe));

                }


                var dRise = SprinklerManager.GetRangeDelta1(Sprinkler, "v");
                // P1 sits dRise above P2 along global Z; d1 is the absolute length of that rise.
                P1 = P2 + XYZ.BasisZ * dRise;


                var d1 = P2.DistanceTo(P1);

                // A rise shorter than the minimum is collapsed onto P2 without asking when there
                // is no horizontal direction or the rise rounds to zero in document units;
                // otherwise the user decides, and declining rejects the sprinkler.
                if (d1 < minorf)
                {

                    if (vectorHorizontal == null)
                    {
                        P1 = P2;
                    }
                    else
                    {
                        var Smin1 = minorf.Document_Length_DUT_FromApi(DocH.Doc);
                        var S1 = d1.Document_Length_DUT_FromApi(DocH.Doc);
                        if (Math.Abs(S1) < 0.001)
                        {
                            P1 = P2;

                        }
                        else if (UtilitiesSS.ShowMessageWithContinue("message011", [Sprinkler], [Smin1.ToString(), S1.ToString(), Sprinkler.Id.IntOrLong().ToString()]))
                        {
                            P1 = P2;
                        }
                        else
                        {
                            GlobalConstantsSS.AddWrongElement(Sprinkler); return false;
                        }


                    }
                }
                else
                {
                    // The rise is drawn only when a horizontal direction is given.
                    if (vectorHorizontal != null)
                    {
                        AddPipe(P2, P1, d0, pipeType, InserPipeType.MainPipe, level);
                        ItemPointData.Add(new PointData(P1, InserPipeType.MainPipe));

                    }
                }



                //find  P1_1
                Line projectedLine = null;
                if (vectorHorizontal == null)
                {
                    projectedLine = ItemLine;
                }
                else
                {
                    // With a direction, P1_1 is the foot of the connector on a horizontal line
                    // through P1; without one it is the foot on ItemLine itself.
                    projectedLine = LineUtils.NewLineUnbound(P1, vectorHorizontal);
                }
                P1_1 = ProjectionUtils.GetPointProjected(projectedLine, P3);


                var d1_1 = P1.DistanceTo(P1_1);
                // A leg under 0.001 internal units is merged into P1 with no pipe.
                if (d1_1 < 0.001)
                {
                    P1_1 = P1;

                }
                else
                {
                    // A nonzero leg below the minimum needs confirmation; after confirming, the
                    // short pipe is still drawn.
                    if (d1_1 < minorf)
                    {

                        var Smin1 = minorf.Document_Length_DUT_FromApi(DocH.Doc);
                        var S1 = d1_1.Document_Length_DUT_FromApi(DocH.Doc);
                        if (!UtilitiesSS.ShowMessageWithContinue("message011", [Sprinkler], [Smin1.ToString(), S1.ToString(), Sprinkler.Id.IntOrLong().ToString()]))
                        {
                            GlobalConstantsSS.AddWrongElement(Sprinkler); return false;
                        }

                    }
                    if (vectorHorizontal != null)
                    {

                        AddPipe(P1, P1_1, d0, pipeType, InserPipeType.MainPipe, level);

                        ItemPointData.Add(new PointData(P1_1, InserPipeType.MainPipe));
                    }
                }


                // d2 is the length of the last leg measured along the sprinkler vector by
                // VectorUtils.GetDistanceByVector.
                var d2 = VectorUtils.GetDistanceByVector(P3, P1_1, sprinklerVector, -100);
                if (d2 < minorf)
                {

                    var Smin1 = minorf.Document_Length_DUT_FromApi(DocH.Doc);
                    var S1 = d2.Document_Length_DUT_FromApi(DocH.Doc);
                    if (UtilitiesSS.ShowMessageWithContinue("message011", [Sprinkler], [Smin1.ToString(), S1.ToString(), Sprinkler.Id.IntOrLong().ToString()]))
                    {
                        // Confirming a too-short final leg ends with success, but no pipe to the
                        // connector is added and P3 is not recorded.
                        return true;

                    }
                    else
                    {
                        GlobalConstantsSS.AddWrongElement(Sprinkler); return false;
                    }

                }
                //connect 2 pipes
                AddPipe(P1_1, P3, d0, pipeType, InserPipeType.MainPipe, level);

                // The connector point is recorded so it can be matched by later GetPointDataPoint
                // calls.
                ItemPointData.Add(new PointData(P3, InserPipeType.MainPipe));
                return true;


            }
            catch (Exception ex)
            {


            }
            // Reached only through the catch block.
            return false;
        }


        //add subitems
        public void ConnectSubItems(XYZ vectorHor, PipeType pipeType, ElementId pipeSystemId)
        {
            // With no subitems there is nothing to connect.
            if (SubItems == null) { return; }
            // The default horizontal direction is perpendicular to RangeVector in plan; a non-null
            // vectorHor replaces it.
            var nrp_1 = RangeVector.CrossProduct(XYZ.BasisZ);
            if (vectorHor != null)
            { nrp_1 = vectorHor; }

            foreach (var item1 in SubItems)
            {
                foreach (var item in item1.ItemSprinklers)
                {
                    XYZ SprinklerVector = XYZ.BasisZ;
                    var sprinklerTrans = item.Sprinkler.GetConnectorCoordinateSystem();
                    if (sprinklerTrans != null)
                    {
                        SprinklerVector = sprinklerTrans.BasisZ;
                    }

                    var sConOrigin = item.Sprinkler.GetConnectorOrigin();
                    var sprinklerPoint = item.LocationPoint;
                    if (sConOrigin != null)
                    {
                        // The connector origin is preferred; LocationPoint is used only when there
                        // is no connector origin.
                        sprinklerPoint = sConOrigin;
                    }



                    // sPointP is the sprinkler's foot on ItemLine, the start of every route below.
                    var sPointP = ProjectionUtils.GetPointProjected(ItemLine, sprinklerPoint);

                    XYZ p1_0 = null;
                    XYZ p1_0_1 = null;
                    XYZ p1 = null;

                    XYZ p2 = null;


                    // Unlike the other two methods, this one takes its rise from GetRangeDelta
                    // rather than GetRangeDelta1.
                    var dRise = SprinklerManager.GetRangeDelta(item.Sprinkler, "v");


                    var P0 = sPointP + XYZ.BasisZ * dRise;
                    //connect P0 and pipeline

                    var ln1 = LineUtils.NewLineUnbound(P0, nrp_1);

                    // ln1 is the horizontal line through the raised point P0; its intersections
                    // come from GetPointsWithMainHorizontal.
                    List<XYZ> pnt1 = GetPointsWithMainHorizontal(ln1, P0); 


                    // The intersection is used only when exactly one is found and it lies farther
                    // than the minimum offset from sPointP.
                    if (pnt1 != null && pnt1.Count == 1)
                    {
                        if (Math.Abs(pnt1[0].DistanceTo(sPointP))>GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                        p1 = pnt1[0];
                        }
                        else { p1 = null; }

                    }




                    if (p1 == null)
                    {
                        var P0_1 = sPointP + XYZ.BasisZ * dRise;
                        if (Math.Abs(P0_1.DistanceTo(sPointP)) > GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                            // Fallback: a vertical riser from sPointP up to P0, drawn only when
                            // dRise exceeds the minimum offset.
                            p1 = P0_1;


                            CreatePlaceholder(pipeType, pipeSystemId, item.Sprinkler, sPointP, p1, InserPipeType.ChildPipe, 0);
                        }
                    }
                    // When neither riser applies, the route starts directly at the projection
                    // point.
                    if (p1 == null) { p1 = sPointP; }



                    if (System.Math.Abs(GlobalConstantsSS.DeltaContourVertical) > GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                    {
                        // An optional vertical offset from the connector along the sprinkler
                        // vector; a negative DeltaContourVertical goes the other way.
                        var sPz = sprinklerPoint + SprinklerVector * GlobalConstantsSS.DeltaContourVertical;

                        p1_0_1 = sPz;
                        CreatePlaceholder(pipeType, pipeSystemId, item.Sprinkler, sprinklerPoint, p1_0_1, InserPipeType.ChildPipe, 0);

                    }

                    if (p1_0_1 == null) { p1_0_1 = sprinklerPoint; }


                    if (System.Math.Abs(GlobalConstantsSS.DeltaContourHorizontal) > GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                    {
                        // An optional horizontal offset along nrp_1 from the end of the vertical
                        // offset.
                        p1_0 = p1_0_1 + nrp_1 * GlobalConstantsSS.DeltaContourHorizontal;


                        CreatePlaceholder(pipeType, pipeSystemId, item.Sprinkler, p1_0_1, p1_0, InserPipeType.ChildPipe, 0);
                    }

                    // Without offsets, p1_0 is the connector point itself.
                    if (p1_0 == null) { p1_0 = p1_0_1; }



                    ////connect lines
                    var l3 = LineUtils.NewLineUnbound(p1_0, XYZ.BasisZ);
                    // p2 is where the vertical line through p1_0 meets ln1, the corner joining
                    // both branches.
                    p2 = IntersectionUtils.GetCurvesIntersectionPoint(ln1, l3, null);


                    CreatePlaceholder(pipeType, pipeSystemId, item.Sprinkler, p1, p2, InserPipeType.ChildPipe, 0);


                    // Two placeholders meet at p2: one along ln1 from p1, one vertically from the
                    // sprinkler side.
                    CreatePlaceholder(pipeType, pipeSystemId, item.Sprinkler, p1_0, p2, InserPipeType.ChildPipe, 0);

                }
            }

        }

        //add subitems
        public bool ConnectSubItems1(XYZ vectorHor, PipeType pipeType, ElementId pipeSystemTypeId)
        {
            // No subitems counts as success.
            if (SubItems == null) { return true; }
            var nrp_1 = RangeVector.CrossProduct(XYZ.BasisZ);
            if (vectorHor != null)
            { nrp_1 = vectorHor; }

            // The points on ItemLine are gathered once and shared by all CorrectChildSprinkler
            // checks.
            var itemPoints = GetPointsOnItemLine();



            foreach (var item1 in SubItems)
            {
                foreach (var item in item1.ItemSprinklers)
                {
                    // zv1 is four pipe diameters minus a tolerance, the shortest leg this method
                    // draws.
                    var zv1 = GlobalConstantsSS.Diameter * 4 - 0.001;

                    XYZ SprinklerVector = XYZ.BasisZ;
                    var sprinklerTrans = item.Sprinkler.GetConnectorCoordinateSystem();
                    if (sprinklerTrans != null)
                    {
                        SprinklerVector = sprinklerTrans.BasisZ;
                    }
                    bool isChecked = false;



                    XYZ sConOrigin;
                    XYZ sprinklerPoint;
                    XYZ sPointP;

                    // At most two passes: CorrectChildSprinkler is called only on the first pass,
                    // and when it returns true the points are read again and the loop ends, since
                    // isChecked is then set.
                    while (true)
                    {
                         sConOrigin = item.Sprinkler.GetConnectorOrigin();
                         sprinklerPoint = item.LocationPoint;

                        if (sConOrigin != null)
                        {
                            sprinklerPoint = sConOrigin;
                        }



                        sPointP = ProjectionUtils.GetPointProjected(ItemLine, sprinklerPoint);
                        if (isChecked || !CorrectChildSprinkler(item.Sprinkler, itemPoints, sPointP, zv1))
                        { break; }
                        else { isChecked = true; }


                    }


                    XYZ p2 = null;


                    // Negative dRise puts P0 below ItemLine.
                    var dRise = SprinklerManager.GetRangeDelta1(item.Sprinkler, "v");



                    var P0 = sPointP + XYZ.BasisZ * dRise;//projection to line
                    //connect P0 and pipeline
                    var ln1 = LineUtils.NewLineUnbound(P0, nrp_1);

                    var ln0 = LineUtils.NewLineUnbound(sprinklerPoint, XYZ.BasisZ);
                    // p2 is where the vertical through the connector meets ln1; no intersection
                    // reports the sprinkler and aborts the whole method, keeping placeholders
                    // already made.
                    p2 = IntersectionUtils.GetCurvesIntersectionPoint(ln0, ln1, null);
                    if (p2 == null)
                    {
                        UtilitiesSS.ShowMessage("message006", [item.Sprinkler.Id.IntOrLong().ToString()], true);
                        GlobalConstantsSS.AddWrongElement(item.Sprinkler);
                        return false;
                    }

                    // The probe sits 0.01 against the sprinkler vector from p2; a hit from
                    // GetPointsWithMainHorizontal1 replaces P0.
                    var pBelow = p2 + SprinklerVector * -1 * 0.01;
                    var P3 = GetPointsWithMainHorizontal1(ln1, pBelow);
                    if (P3 != null)
                    {
                        P0 = P3;
                        var angl2 = VectorUtils.GetVector(P0, sprinklerPoint).AngleTo(SprinklerVector);
                        // If the sprinkler lies exactly opposite its own vector from the new P0
                        // (angle π within 0.001), the corner collapses onto P0.
                        if (Math.Abs(Math.PI - angl2) < 0.001)
                        { p2 = P0; ; }
                    }


                    XYZ dirP2 = (p2 - sPointP).Normalize();

                    // A corner straight above the projection point collapses the whole route to
                    // sPointP.
                    if (XYZ.BasisZ.AngleTo(dirP2) < 0.001)
                    {
                        P0 = sPointP;
                        p2 = sPointP;
                    }


                    // A first leg shorter than zv1 is merged; a longer one is drawn only if it
                    // points along the sprinkler vector and the second leg also exceeds zv1.
                    if (sPointP.DistanceTo(P0) < zv1) { P0 = sPointP; }
                    else if (p2.DistanceTo(P0) > zv1 && (P0 - sPointP).Normalize().AngleTo(SprinklerVector) < 0.001)
                    {
                        CreatePlaceholder(pipeType, pipeSystemTypeId, item.Sprinkler, sPointP, P0, InserPipeType.ChildPipe, 0);
                    }

                    // A short second leg is merged into P0.
                    if (P0.DistanceTo(p2) < zv1) { p2 = P0; }
                    else
                    {
                        CreatePlaceholder(pipeType, pipeSystemTypeId, item.Sprinkler, P0, p2, InserPipeType.ChildPipe, 0);
                    }





                    // The final leg must be at least zv1 long along the sprinkler vector, or the
                    // sprinkler is rejected.
                    if (VectorUtils.GetDistanceByVector(sprinklerPoint, p2, SprinklerVector, -100) < zv1)
                    {
                        UtilitiesSS.ShowMessage("message006", [item.Sprinkler.Id.IntOrLong().ToString()], true);
                        GlobalConstantsSS.AddWrongElement(item.Sprinkler);
                        return false;
                    }


                    // A true result from CheckMainSprinklerOnVertical also rejects the sprinkler
                    // and stops processing.
                    if (CheckMainSprinklerOnVertical(p2, sprinklerPoint))
                    {
                        UtilitiesSS.ShowMessage("message006", [item.Sprinkler.Id.IntOrLong().ToString()], true);
                        GlobalConstantsSS.AddWrongElement(item.Sprinkler);
                        return false;
                    }



                    var dl = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(DocH.Doc, p2, 0.005)
                        .OfClass(typeof(Pipe))
                         .WhereElementIsNotElementType();


                    // The last placeholder runs from the corner to the connector point.
                    CreatePlaceholder(pipeType, pipeSystemTypeId, item.Sprinkler, p2, sprinklerPoint, InserPipeType.ChildPipe, 0);

                }
            }
            // Success is returned only after every sprinkler passed all checks.
            return true;

        }
    }
}
