/*
 * Finds what lies on a straight line between two points and routes pipe from a range pipe, or from
 * a given line, to a sprinkler's connector. It is part of a partial class whose other members
 * split pipes, add pipes and record item points. GetElements scans the bounding box of the two
 * points and collects fittings and pipes that lie on the line, and it stops when it meets another
 * sprinkler. ConnectSprinkler2Pipe works in three steps: split the pipe under the sprinkler's
 * projection, add a vertical riser to range height, then add a horizontal branch and a final drop
 * into the connector. Check4Sprinkler tests risers against nearby sprinklers. Rejections prompt
 * the user and flag elements through GlobalConstantsSS.AddWrongElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;


using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.UnitUtilities;
using MideLix.Utilities.Extensions;

using Autodesk.Revit.DB;

using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Get elements from document cross given line 
        /// </summary>
        /// <returns></returns>
        public bool GetElements(
            ref XYZ point1,
            ref XYZ point2,
            ref List<StorageClasses.PointElementData> lpd,
            ref string action,
            FamilyInstance sprinkler,
            bool search4CommonPoints = false)
        {


            // Any exception from the collector or the geometry helpers is swallowed and reported
            // as false. lpd then holds whatever was collected before the failure.
            try
            {
                // The caller's list is replaced, not appended to, so each call returns only the
                // hits for this line. point1 and point2 are passed by ref but are never reassigned
                // here.
                lpd = new List<StorageClasses.PointElementData>();
                var line = LineUtils.NewLineBound(point1, point2);
                // The collector covers the axis-aligned box spanned by the two points, so it only
                // prefilters candidates. Each category branch below does its own exact test
                // against the line.
                var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(DocH.Doc, point1, point2);
                foreach (Element el1 in collector)
                {
                    // Elements without a category are skipped. The three category checks are
                    // separate ifs, but an element has only one category, so at most one branch
                    // adds a point.
                    if (el1 != null && el1.Category != null)
                    {
                        // Any sprinkler other than the one being placed that the line intersects
                        // stops the scan. action is set to Cancel before the prompt, whatever the
                        // user answers.
                        if (el1.Category.Id.IntOrLong() == GlobalConstantsSS.Sprinklers_BuiltInCategoryId && el1.UniqueId != sprinkler.UniqueId)
                        {
                            var foundPoint = IntersectionUtils.FindIntersectionsMethod(line, el1);
                            if (foundPoint != null && foundPoint.Count > 0)
                            {
                                action = "Cancel";
                                // If the user chooses to continue, the method returns true at once
                                // without scanning the remaining elements, so lpd holds only what
                                // was found up to this element.
                                if (UtilitiesSS.ShowMessageWithContinue(
                                    "message021",
                                    new Element[] { sprinkler, el1 },
                                    new string[]
                                    {
                                        sprinkler.Id.IntOrLong().ToString(),
                                       el1.Id.IntOrLong().ToString(),
                                    }))
                                {
                                    return true;
                                }
                                else
                                {
                                    // On refusal both sprinklers are flagged as wrong elements and
                                    // false is returned.
                                    GlobalConstantsSS.AddWrongElement(el1);
                                    GlobalConstantsSS.AddWrongElement(sprinkler);
                                    return false;
                                }

                            }
                        }
                        if (el1.Category.Id.IntOrLong() == GlobalConstantsSS.PipeFitting_BuiltInCategoryId)
                        {
                            // A fitting counts only when its location point is within 0.001 of its
                            // projection onto the line. For example, a point 0.0005 away is kept
                            // and one 0.002 away is dropped.
                            var point = LocationUtils.GetLocationPointPoint(el1);
                            if (point != null)
                            {
                                var point2p = ProjectionUtils.GetPointProjected(line, point);
                                if (point.DistanceTo(point2p) < 0.001)
                                {
                                    lpd.Add(new StorageClasses.PointElementData(point, el1));


                                }
                            }
                        }
                        if (el1.Category.Id.IntOrLong() == GlobalConstantsSS.PipeCurves_BuiltInCategoryId)
                        {
                            // A pipe is kept where its location curve crosses the line. When it
                            // does not cross and search4CommonPoints is set, the first common
                            // point from PointUtils.GetCommonPointFirst is used instead.
                            var curve = LocationUtils.GetLocationCurveCurve(el1);
                            var point = IntersectionUtils.GetCurvesIntersectionPoint(curve, line);
                            if (point != null)
                            {
                                lpd.Add(new StorageClasses.PointElementData(point, el1));
                            }
                            else
                            {
                                if (search4CommonPoints)
                                {
                                    point = PointUtils.GetCommonPointFirst(line, curve);
                                    if (point != null)
                                    {
                                        lpd.Add(new StorageClasses.PointElementData(point, el1));

                                    }

                                }


                            }

                        }


                    }

                }


                // Reaching this point means no other sprinkler was hit. lpd may still be empty.
                return true;
            }
            catch (Exception)
            {

            }
            return false;

        }

        /// <summary>
        /// With no pipe1, the range pipe type from GlobalConstantsSS and foundLine supply the
        /// route; otherwise pipe1's own type and location curve do. Returns true once the final
        /// drop is added and false after any rejected check.
        /// </summary>
        public bool ConnectSprinkler2Pipe(FamilyInstance sprinkler, Pipe pipe1, Autodesk.Revit.DB.Line foundLine = null, List<ElementInfoCS> allElements = null)
        {
            PipeType pipeType = null;
            Curve curve = null;
            if (pipe1 == null)
            {
                pipeType = GlobalConstantsSS.Range_PipeType;
                curve = foundLine;
            }
            else
            {
                pipeType = pipe1.PipeType;
                curve = LocationUtils.GetLocationCurveCurve(pipe1);
            }
            // Crossing the route direction with world Z gives a horizontal vector perpendicular to
            // the route. It becomes the direction of the line at range height that runs across the
            // route toward the sprinkler.
            var plane = VectorUtils.GetVectorOfCurve(curve).CrossProduct(XYZ.BasisZ);

            // The document is regenerated first so that the locations and connectors read below
            // reflect changes already made in the same run.
            DocumentRefreshUtils.RegenerateWithRefreshActiveView(DocH.Doc);
            var ps = GlobalConstantsSS.Diameter;

            // distance is the minimum segment length: four diameters less a small tolerance. With
            // a diameter of 0.1 it is 0.399. Shorter risers, branches and drops are collapsed or
            // rejected below.
            var distance = ps * 4 - 0.001;
            var spUV = SprinklerManager.GetSprinklerDirection(sprinkler);
            var insPipeType = StorageClasses.InserPipeType.ChildPipe;

            // The connector's Z axis gives the sprinkler's direction, with world Z as the
            // fallback. Likewise, the connector origin is preferred over the family location point
            // as the end of the final drop.
            var sDirection = XYZ.BasisZ;
            var cs = ConnectorUtils.GetConnectorCoordinateSystem(sprinkler);
            if (cs != null)
            {
                sDirection = cs.BasisZ;
            }
            var sPoint = ConnectorUtils.GetConnectorOrigin(sprinkler);
            var sprinklerPoint = LocationUtils.GetLocationPointPoint(sprinkler);
            if (sPoint != null)
            {
                sprinklerPoint = sPoint;
            }

            // The projection of the sprinkler point onto the route is where the branch leaves the
            // range pipe.
            var projectedPoint = ProjectionUtils.GetPointProjected(curve, sprinklerPoint);

            projectedPoint = ProjectionUtils.GetPointProjected(curve, sprinklerPoint);
            
            //  1----------------------------------
            // Projected point over the sprinkler bediining of range and branch cut the pipe

            List<Element> pipesOn001 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, projectedPoint).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
            // Step 1: the pipe is split only when exactly one pipe passes through the projected
            // point, and the point is recorded only in that case. Zero or several pipes leave the
            // model unchanged.
            if (pipesOn001.Count == 1)
            {
                SplitPipe1(pipesOn001[0] as Pipe, projectedPoint);
                AddItemPointData(projectedPoint, insPipeType);
            }

            // 2 ------------------------------------------------
            // find the point over the sprinkler that connected to the pipe 
            var rangeDelta = SprinklerManager.GetRangeDelta1(sprinkler, "v");
            // Step 2: zDirectionPoint is the projected point shifted vertically by the range
            // delta. The horizontal line through it, across the route, meets the vertical line
            // through the sprinkler at intPoint, which is directly above or below the sprinkler at
            // range height.
            var zDirectionPoint = projectedPoint + (XYZ.BasisZ * rangeDelta);
            var zDirectionLine = LineUtils.NewLineUnbound(zDirectionPoint, plane);
            var sprLine = LineUtils.NewLineUnbound(sprinklerPoint, XYZ.BasisZ);

            var intPoint = IntersectionUtils.GetCurvesIntersectionPoint(sprLine, zDirectionLine);


            // The two lines miss each other when the sprinkler does not lie in the vertical plane
            // through the projected point across the route. The sprinkler is then reported with
            // message006, flagged and rejected.
            if (intPoint == null)
            {
                UtilitiesSS.ShowMessage("message006", new string[] { sprinkler.Id.IntOrLong().ToString() }, true);

                GlobalConstantsSS.AddWrongElement(sprinkler);
                return false;
            }
            var pipesOn002 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, intPoint).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
            // If exactly one pipe already runs through intPoint, it is split there and intPoint
            // becomes the riser end, so no riser is built.
            if (pipesOn002.Count == 1)
            {
                zDirectionPoint = intPoint;
                SplitPipe1(pipesOn002[0] as Pipe, intPoint);
            }
            else
            {
                // When the offset from the projected point to intPoint points straight up, within
                // 0.001 radians, the sprinkler sits on the route's vertical line. The riser and
                // the branch then collapse onto the projected point.
                var vectorPoints = (intPoint - projectedPoint).Normalize();
                //Point over sprinkler routing
                var sAngle1 = XYZ.BasisZ.AngleTo(vectorPoints);
                if (sAngle1 < 0.001)
                {
                    zDirectionPoint = projectedPoint;
                    intPoint = projectedPoint;
                }
                else if (projectedPoint.DistanceTo(zDirectionPoint) < distance)
                    zDirectionPoint = projectedPoint;
                else if (intPoint.DistanceTo(zDirectionPoint) > distance)
                {
                    //                           // інший спринлер 
                    var checkPoint = zDirectionPoint + XYZ.BasisZ * distance;
                    // A riser longer than the minimum is checked for other sprinklers one minimum
                    // length above and below its end. A refused prompt ends the connection with
                    // false.
                    if (Check4Sprinkler(projectedPoint, checkPoint, distance, sprinkler) == false)
                        return false;
                    //                           // інший спринлер
                    checkPoint = zDirectionPoint + XYZ.BasisZ * -1 * distance;
                    if (Check4Sprinkler(projectedPoint, checkPoint, distance, sprinkler) == false)
                        return false;

                    // Check4P0 may move both points through its ref parameters before the riser
                    // end is tested for existing pipes.
                    Check4P0(ref projectedPoint, ref zDirectionPoint, distance);
                    var pipesOn00 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, zDirectionPoint).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                    // No pipe at the riser end means a riser is needed. This branch handles only a
                    // riser parallel or opposite to the sprinkler direction, within 0.001 radians.
                    if (pipesOn00.Count == 0)
                    {

                        //// ling from sprinkler proyection <-- zDirectionPoint  
                        var newSV = (projectedPoint - zDirectionPoint).Normalize();
                        var aZBasis = newSV.AngleTo(sDirection);

                        if (Math.Abs(aZBasis) < 0.001 || Math.Abs(Math.PI - aZBasis) < 0.001)
                        {
                            var branchFound = false;
                            List<Element> pipesOn0 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, projectedPoint).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                            // Exactly three pipes at the projected point is treated as a branch
                            // already leaving the route there. A pipe in line with the riser, with
                            // both ends more than 0.001 from the riser end along the sprinkler
                            // direction, moves the start to its nearer end. For example, ends at
                            // 0.3 and 0.8 give the end at 0.3.
                            if (pipesOn0.Count == 3)
                            {
                                foreach (var elP in pipesOn0)
                                {
                                    var pCurve = LocationUtils.GetLocationCurveCurve(elP);
                                    var pCurveV = VectorUtils.GetVectorOfCurve(pCurve);
                                    var ap = pCurveV.AngleTo(newSV);
                                    if (Math.Abs(ap) < 0.001 || Math.Abs(Math.PI - ap) < 0.001)//drop asvesrsal branch
                                    {
                                        var sp = CurveUtils.GetEndPoint(pCurve, 0);
                                        var ep = CurveUtils.GetEndPoint(pCurve, 1);
                                        var s2sp = VectorUtils.GetDistanceByVector(zDirectionPoint, sp, sDirection);
                                        var s2ep = VectorUtils.GetDistanceByVector(zDirectionPoint, ep, sDirection);
                                        if (s2sp > 0.001 && s2ep > 0.001)
                                        {
                                            projectedPoint = sp;
                                            if (s2sp > s2ep)
                                                projectedPoint = ep;
                                            branchFound = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Without such a branch, a single fitting at the riser end is removed
                            // through DeleteFitting when it has two connectors that each join
                            // exactly one element, and those elements are two pipes. No new riser
                            // is then added.
                            var fittingDeleted = false;
                            if (!branchFound)
                            {
                                var pipesONZ = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(DocH.Doc, zDirectionPoint).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsNotElementType().ToList();
                                if (pipesONZ.Count == 1)
                                {
                                    var fitting = pipesONZ[0];
                                    var mConnectors = ConnectorUtils.GetConnectors(fitting);
                                    if (mConnectors.Count == 2)
                                    {
                                        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
                                        List<Pipe> pipesF = new List<Pipe>();
                                        foreach (var conn in mConnectors)
                                        {
                                            var list = ConnectorUtils.GetConnectedElements(conn, null);
                                            if (list != null && list.Count == 1)
                                            {

                                                SprinklerManager.QualifyElement(list[0], ref familyInstances, ref pipesF);
                                            }
                                        }
                                        if (pipesF.Count == 2)
                                        {
                                            DeleteFitting(fitting, pipesF);
                                            fittingDeleted = true;
                                        }
                                    }

                                }
                            }
                            if (!fittingDeleted)
                            {
                                // Otherwise the riser is drawn from the projected point to the
                                // riser end, in the route's pipe type and the range diameter, and
                                // its end is recorded.
                                AddPipe(projectedPoint, zDirectionPoint, ps, pipeType, insPipeType);

                                AddItemPointData(zDirectionPoint, insPipeType);
                            }
                        }
                    }
                    else if (pipesOn00.Count == 1)
                    {
                        // A single existing pipe at the riser end is split there so the branch can
                        // join it.
                        SplitPipe1(pipesOn00[0] as Pipe, zDirectionPoint);
                    }
                }
            }


            //  3 ----------------------------------
            //Create a branch to the sprinklers pipe

            if (zDirectionPoint.DistanceTo(intPoint) < distance)
            {
                // Step 3: a horizontal branch shorter than the minimum length is dropped by
                // merging intPoint into the riser end.
                intPoint = zDirectionPoint;
            }
            else
            {
                // The search cube extends half a diameter plus tolerance around intPoint. The
                // branch is skipped when a found pipe is collinear with it and each lies on the
                // other within 0.001.
                var pipesOn02 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(DocH.Doc, intPoint, ps / 2 + 0.001).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
                var founded = false;
                if (pipesOn02.Count > 0)
                {

                    // check if the pipe lay the same line
                    var lineT = LineUtils.NewLineBound(zDirectionPoint, intPoint);
                    foreach (var el in pipesOn02)//here should be only one pipe.               
                    {
                        var p = el as Pipe;
                        if (p != null)
                        {
                            var crv = LocationUtils.GetLocationCurveCurve(p);

                            if (CurveUtils.IsCollinearCurves(lineT, crv))
                            {
                                if (CurveUtils.IsOnCurve(lineT, crv, 0.001)
                                    && CurveUtils.IsOnCurve(crv, lineT, 0.001))
                                {
                                    founded = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!founded)
                {
                    AddPipe(zDirectionPoint, intPoint, ps, pipeType, insPipeType);
                    AddItemPointData(intPoint, insPipeType);
                }
            }

            // The final drop, measured along the sprinkler direction, must reach the minimum
            // length. Otherwise both lengths are converted to millimetres for message011 and the
            // sprinkler is rejected. For example, 0.399 and 0.2 internal feet show as about 121.6
            // and 61.
            var pDinstance = VectorUtils.GetDistanceByVector(sprinklerPoint, intPoint, sDirection);
            if (pDinstance < distance)
            {
                var sDistance1 = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(distance, DocH.Doc, Lenght_Units.millimeters);
                var sDistance2 = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(pDinstance, DocH.Doc, Lenght_Units.millimeters);
                GlobalConstantsSS.AddWrongElement(sprinkler);

                UtilitiesSS.ShowMessage("message011", new string[] { sDistance1.ToString(), sDistance2.ToString(), sprinkler.Id.IntOrLong().ToString() }, true);

                GlobalConstantsSS.AddWrongElement(sprinkler);
                return false;
            }
            // When exactly one pipe lies within 0.005 of intPoint, one of its ends whose offset
            // along the sprinkler direction is below 0.001 replaces intPoint, so the drop starts
            // exactly at that end. The start end wins when both ends qualify.
            List<Element> pipesOn03 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(DocH.Doc, intPoint, 0.005).OfClass(typeof(Pipe)).WhereElementIsNotElementType().ToList();
            if (pipesOn03.Count != 0)
            {
                if (pipesOn03.Count == 1)
                {
                    var pd = LocationUtils.GetLocationCurveCurve(pipesOn03[0]);
                    var pStartPoint = CurveUtils.GetEndPoint(pd, 0);
                    var pEndPoint = CurveUtils.GetEndPoint(pd, 1);
                    var spinklerDistanceS = VectorUtils.GetDistanceByVector(intPoint, pStartPoint, sDirection);
                    var spinklerDistanceE = VectorUtils.GetDistanceByVector(intPoint, pEndPoint, sDirection);
                    if (spinklerDistanceS < 0.001)
                    {
                        intPoint = pStartPoint;
                    }
                    else if (spinklerDistanceE < 0.001)
                    {
                        intPoint = pEndPoint;
                    }
                }
            }
            // The drop ends at the connector origin, or at the location point when there is none,
            // and that point is recorded last.
            AddPipe(intPoint, sprinklerPoint, ps, pipeType, insPipeType);
            AddItemPointData(sprinklerPoint, insPipeType);
            return true;
        }
        /// <summary>
        /// Returns false only when a sprinkler connector lies closer than minDistance to p1,
        /// measured along that connector's own Z axis, and the user refuses to continue, or when
        /// the collector throws. The first close connector decides the result. Errors on a single
        /// element or connector are ignored and the search moves on.
        /// </summary>
        private bool Check4Sprinkler(XYZ p0, XYZ p1, double minDistance, FamilyInstance sprinkler)
        {
            try
            {

                // The candidates are sprinkler family instances inside the box spanned by p0 and
                // p1.
                var fi = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(DocH.Doc, p1, p0)
                                                    .OfClass(typeof(FamilyInstance))
                                                    .OfCategory(BuiltInCategory.OST_Sprinklers)
                                                    .WhereElementIsNotElementType()
                                                    .ToList();
                if (fi.Count > 0)
                {



                    foreach (var el in fi)
                    {
                        try
                        {
                            // Elements without an MEP model or connector manager throw here and
                            // are skipped by the matching catch.
                            var connectors = ConnectorUtils.GetConnectors((el as FamilyInstance).MEPModel.ConnectorManager.Connectors);
                            foreach (var connector in connectors)
                            {
                                try
                                {
                                    var cOrigin = connector.Origin;
                                    var cPlane = connector.CoordinateSystem.BasisZ;
                                    if (cOrigin != null)
                                    {
                                        var distance = VectorUtils.GetDistanceByVector(cOrigin, p1, cPlane);

                                        if (distance < minDistance)
                                        {
                                            if (UtilitiesSS.ShowMessageWithContinue("message021", new Element[] { sprinkler, el }, new string[] { sprinkler.Id.IntOrLong().ToString(), el.Id.IntOrLong().ToString() }))
                                            {
                                                return true;
                                            }
                                            else
                                            {
                                                GlobalConstantsSS.AddWrongElement(sprinkler);
                                                GlobalConstantsSS.AddWrongElement(el);
                                                return false;
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                        catch
                        { }
                    }

                }
                return true;

            }

            catch (Exception)
            {

            }

            return false;

        }

    }
}
