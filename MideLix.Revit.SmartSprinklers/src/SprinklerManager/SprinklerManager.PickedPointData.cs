/*
 * Lets the user pick a range pipe and works out a reference point on it, then walks a system tree
 * to group distribution fittings into pairs. GetPickedPointData_121030 prefers a free pipe end and
 * otherwise weighs what sits at each end, using ProceedConnectedElements, caps, elbows and
 * horizontal unknown pipes. CorrectPickedPoint moves a point to the root pipe's connectors, based
 * on the pipe type's preferred junction. ProceedDistribution recurses depth-first, closing and
 * opening DistributionPair entries at tees and caps. All methods share the document handle _docH,
 * and most of them swallow exceptions and return null, false or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.MEP;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.SelectionFilters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SystemTreeElement = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement;
using PipeAssignedType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.PipeAssignedType;
using FittingType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.FittingType;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Returns a point on the picked pipe, or null when no end qualifies. Through the ref
        /// parameters it also reports the picked pipe, whether the prompt was cancelled, and the
        /// free end when one exists.
        /// </summary>
        private XYZ GetPickedPointData_121030(ref Pipe p, ref bool canceled, ref XYZ emptyConnectionPoint)
        {
            try
            {
                RangePipeFilter rangeFilter = new RangePipeFilter(new[] { BuiltInCategory.OST_PipeCurves });

                Reference r = SelectionUtils.PromptUserToSelectInModelReference(_docH.UiApp, ObjectType.Element,
                    rangeFilter,
                    TranslationUtilities.GetMessageText("messageSelectPipeDuct"), ref canceled);

                // A null reference counts as a cancel, so the caller can tell "user backed out"
                // apart from "pipe rejected", which also returns null but leaves canceled
                // unchanged.
                if (r == null)
                {
                    canceled = true;
                    return null;
                }

                Element cpe = _docH.Doc.GetElement(r);

                p = cpe as Pipe;

                if (p == null)
                    return null;

                // Returning here still leaves p set to the selected pipe, so the caller cannot
                // rely on p being null when the result is null.
                if (!IsRangePipe(p))
                    return null;

                Line l = LocationUtils.GetLocationCurveCurve(p) as Line;

                if (l == null)
                    return null;

                // The projected click point is only checked for null; every point returned below
                // comes from the pipe's end points, not from where the user clicked.
                XYZ pickedPointOnPipe = l.GetPointProjected(r.GlobalPoint);

                if (pickedPointOnPipe == null)
                    return null;


                // Fewer than two non-system connectors at an end means nothing is attached there
                // besides the pipe itself, so that end counts as free.
                List<Connector> conns = GetConnectorAtPoint(l.GetEndPoint(0));

                if (conns == null || conns.Count < 2)
                {
                    XYZ v = VectorUtils.GetVector(l.GetEndPoint(0), l.GetEndPoint(1));
                    emptyConnectionPoint = l.GetEndPoint(0);
                    // The returned point is moved from the free end toward the other end by 0.1
                    // times the vector between them, so it lies inside the pipe rather than on the
                    // open connector, while emptyConnectionPoint keeps the exact end.
                    return l.GetEndPoint(0) + (v * 0.1);
                }

                // The second end is only tested once the start end has proved connected, so a pipe
                // with two free ends always reports its start end.
                conns = GetConnectorAtPoint(l.GetEndPoint(1));

                if (conns == null || conns.Count < 2)
                {
                    XYZ v = VectorUtils.GetVector(l.GetEndPoint(1), l.GetEndPoint(0));
                    emptyConnectionPoint = l.GetEndPoint(1);
                    return l.GetEndPoint(1) + (v * 0.1);
                }

                //pipe is min connected, nned to check what to do with his ends - inside diameter or center point
                List<Element> connectedElements = p.GetConnectedElements();

                // With a single connected element, the end closer to that element's location point
                // is chosen. If the element has no location point, the general end analysis below
                // runs instead.
                if (connectedElements.Count == 1)
                {
                    XYZ origin = LocationUtils.GetLocationPointPoint(connectedElements[0]);

                    if (origin != null)
                    {
                        if (l.GetEndPoint(1).DistanceTo(origin) < l.GetEndPoint(0).DistanceTo(origin))
                            return l.GetEndPoint(1);

                        return l.GetEndPoint(0);
                    }
                }

                // Each end is examined separately: the connector nearest the end is passed to
                // ProceedConnectedElements, which fills the lists of unknown and range pipes
                // reached from it and the found flags.
                Connector p0 = connectedElements.GetConnectorNearest(l.GetEndPoint(0));
                List<Pipe> unknownPipes0 = new List<Pipe>();
                List<Pipe> rangePipes0 = new List<Pipe>();
                bool foundfi0 = false;
                bool foundRange0 = false;
                ProceedConnectedElements(p0, ref unknownPipes0, ref foundfi0, ref rangePipes0, ref foundRange0);

                Connector p1 = connectedElements.GetConnectorNearest(l.GetEndPoint(1));
                List<Pipe> unknownPipes1 = new List<Pipe>();
                List<Pipe> rangePipes1 = new List<Pipe>();
                bool foundfi1 = false;
                bool foundRange1 = false;
                ProceedConnectedElements(p1, ref unknownPipes1, ref foundfi1, ref rangePipes1, ref foundRange1);


                // Caps and elbows are treated alike as a closed end. The owner is cast to
                // FamilyInstance, so any failure on a non-family owner falls to the catch and
                // yields null.
                bool Capinside0 = CapUtils.IsCap(p0.Owner) || (p0.Owner as FamilyInstance).IsElbow();
                bool Capinside1 = CapUtils.IsCap(p1.Owner) || (p1.Owner as FamilyInstance).IsElbow();

                bool Unkn0h = HaveHorizontalPipe(unknownPipes0);
                bool Unkn1h = HaveHorizontalPipe(unknownPipes1);

                // A single range pipe at a closed start end, combined with a horizontal unknown
                // pipe at the far end, selects the start end. The next test is the mirror case for
                // the other end.
                if (rangePipes0.Count == 1 && HaveHorizontalPipe(unknownPipes1) && Capinside0)
                    return l.GetEndPoint(0);

                if (rangePipes1.Count == 1 && HaveHorizontalPipe(unknownPipes0) && Capinside1)
                    return l.GetEndPoint(1);

                // A closed end with no horizontal unknown pipe beside it rejects the pick, unless
                // one of the two mirror cases above has already returned.
                if (((Capinside0 || Capinside1) && !(Capinside0 && Unkn0h) && !(Capinside1 && Unkn1h)))
                    return null;

                // With several range pipes at both ends, the end opposite the horizontal unknown
                // pipes is chosen. If both ends or neither end have such pipes, the pick is
                // ambiguous and null is returned.
                if(rangePipes0.Count>1 && rangePipes1.Count>1)
                {
                    if(Unkn0h && !Unkn1h)
                        return l.GetEndPoint(1);

                    if(!Unkn0h && Unkn1h)
                        return l.GetEndPoint(0);

                    return null;
                }


                // When only one end gathers more than one range pipe, that end is returned. The
                // start end is tested first.
                if(rangePipes0.Count>1)
                {
                    return l.GetEndPoint(0);
                }

                if(rangePipes1.Count>1)
                {
                    return l.GetEndPoint(1);
                }
            }
            catch (Exception exception)
            {
            }

            // Reached when no rule matched or an exception was swallowed.
            return null;
        }



        /// <summary>
        /// Returns the given point only when the connector nearest to it reaches more than one
        /// range pipe, and null otherwise or on any exception.
        /// </summary>
        private XYZ CheckPoint(List<Element> connectedElements, XYZ point)
        {
            try
            {
                Connector p = connectedElements.GetConnectorNearest(point);


                List<Pipe> unknownPipes = new List<Pipe>();
                List<Pipe> rangePipes = new List<Pipe>();
                bool foundfi = false;
                bool foundRange = false;
                ProceedConnectedElements(p, ref unknownPipes, ref foundfi, ref rangePipes, ref foundRange);

                if (rangePipes.Count > 1)
                    return point;
            }
            catch (Exception exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Works only when root is a pipe. The ref pickedPoint is overwritten with the connector
        /// nearest the chosen fitting, and the method returns the root connector farthest from it.
        /// </summary>
        private XYZ CorrectPickedPoint(ref XYZ pickedPoint, SystemTreeElement root)
        {
            try
            {
                Pipe pipe = root.Element as Pipe;

                if (pipe == null)
                    return null;
                

                JunctionType jt = pipe.PipeType.GetPreferredJunctionType();

                // The first child is read before any junction check, so a root with no children
                // throws here, and the catch turns that into null.
                SystemTreeElement root1 = root.Childs[0];

                List<Pipe> unknownPipes = new List<Pipe>();
                FamilyInstance fitting = null;

                bool foundFamilyInstance = false;
                bool foundRange = false;
                bool foundSprinklerPipe = false;

                XYZ fittingPoint = null;

                if (jt == JunctionType.Tee)
                {
                    Line l = LocationUtils.GetLocationCurveCurve(pipe) as Line;

                    foreach (SystemTreeElement child in root.Childs)
                    {
                        XYZ p = LocationUtils.GetLocationPointPoint(child.Element);

                        // Children for which a perpendicular projection onto the pipe line exists
                        // are skipped. Only the remaining children are searched for a range
                        // fitting.
                        if (l != null && p != null && l.GetPointProjectedPerpendicular(p) != null)
                            continue;

                        // ProceedChild only ever sets these flags to true and adds to the list, so
                        // they are reset for each child to keep earlier children from leaking into
                        // the result.
                        foundFamilyInstance = false;
                        foundRange = false;
                        foundSprinklerPipe = false;
                        unknownPipes.Clear();

                        List<SystemTreeElement> childsList1 = ProceedChild(ref unknownPipes, ref foundFamilyInstance, ref foundRange, ref foundSprinklerPipe, child);

                        if (foundRange)
                        {
                            // A fitting with three children, two or more of them unknown pipes, is
                            // rejected. Otherwise the child must itself be a family instance with
                            // a location point.
                            if (childsList1.Count == 3 && unknownPipes.Count >= 2)
                                return null;

                            fitting = child.Element as FamilyInstance;

                            if (fitting == null)
                                return null;

                            fittingPoint = LocationUtils.GetLocationPointPoint(fitting);

                            if (fittingPoint != null)
                                break;

                            return null;
                        }

                        List<SystemTreeElement> elements0 = new List<SystemTreeElement>();

                        root.CollectElements(ref elements0, null);

                        // When a child leads to no range pipe, the root subtree's sprinklers are
                        // counted. Five or fewer leaves pickedPoint unchanged, and this check
                        // repeats for each such child.
                        if ((from item in elements0
                             let r = new
                             {
                                 item,
                                 catId = item.Element.GetCategoryId()
                             }
                             where r.catId == GlobalConstantsCategories.Sprinklers
                             select r).Select(b => b.item).Count() <= 5)
                            return pickedPoint;
                    }
                }

                if (jt == JunctionType.Tap)
                {
                    // A tap root must have exactly one child, which must be a located family
                    // instance leading to a range pipe.
                    if (root.Childs.Count != 1)
                        return null;

                    fitting = root1.Element as FamilyInstance;

                    if (fitting == null)
                        return null;

                    fittingPoint = LocationUtils.GetLocationPointPoint(fitting);

                    if (fittingPoint == null)
                        return null;

                    foundFamilyInstance = false;
                    foundRange = false;
                    foundSprinklerPipe = false;

                    List<SystemTreeElement> childsList1 = ProceedChild(ref unknownPipes, ref foundFamilyInstance, ref foundRange, ref foundSprinklerPipe,
                        root1);

                    if (!foundRange)
                        return null;

                    // In the tap case the three-child rejection needs exactly two unknown pipes,
                    // not two or more as in the tee loop.
                    if (childsList1.Count == 3 && unknownPipes.Count == 2)
                        return null;
                }

                //at this point we have a fitting, and a pipe, need to find the fitting's point, which is on the pipe


                Connector connectorNearest = root.Element.GetConnectorNearest(fittingPoint);

                // Example: with root connectors at (0,0,0) and (10,0,0) and the fitting at
                // (10,0,0.2), pickedPoint becomes (10,0,0), and the farthest connector (0,0,0) is
                // returned.
                XYZ pickedPointLocal = pickedPoint = connectorNearest.Origin;

                return (from item in ConnectorUtils.GetConnectors(root.Element)
                        let orig = item.Origin
                        let dist = pickedPointLocal.DistanceTo(orig)
                        orderby dist descending
                        select new { dist, orig, item }).First().orig;
            }
            catch (Exception e)
            {
            }

            return null;
        }


        /// <summary>
        /// Connectors owned by a PipingSystem are removed, so callers count only connectors of
        /// physical elements at the point.
        /// </summary>
        private List<Connector> GetConnectorAtPoint(XYZ point)
        {
            var conns = _docH.Doc.GetConnectorsAtPoint(point);

            conns.RemoveAll(con => con.Owner is PipingSystem);

            return conns;
        }


        /// <summary>
        /// True when at least one pipe's location curve is horizontal. An empty list gives false.
        /// </summary>
        private static bool HaveHorizontalPipe(List<Pipe> unknownPipes)
        {
            bool any = false;

            foreach (var pipe in unknownPipes)
            {
                if (CurveUtils.IsHorizontal(LocationUtils.GetLocationCurveCurve(pipe)))
                    any = true;
            }

            return any;
        }


        /// <summary>
        /// Scans only the direct children of teFitting and returns that same Childs list.
        /// Family-instance children set foundFamilyInstance, and pipe children are sorted by their
        /// assigned type.
        /// </summary>
        private static List<SystemTreeElement> ProceedChild(ref List<Pipe> unknownPipes, ref bool foundFamilyInstance,
            ref bool foundRange, ref bool foundSprinklerPipe, SystemTreeElement teFitting)
        {
            List<SystemTreeElement> childsList = teFitting.Childs;

            if (childsList != null && childsList.Count > 0)
            {
                foreach (SystemTreeElement ch in childsList)
                {
                    if (ch.Element is FamilyInstance)
                    {
                        foreach (Connector con in ConnectorUtils.GetConnectors(ch.Element))
                        {
                            bool isVertical =
                                VectorUtils.IsCollinearVectors(XYZ.BasisZ, con.CoordinateSystem.BasisZ, 0.001);
                        }

                        foundFamilyInstance = true;
                    }
                    else if (ch.Element is Pipe p)
                    {
                        // Pipes of any other assigned type are ignored and leave the flags and the
                        // list untouched.
                        if (ch.SystemTreeElementAdditionalInfo.PipeAssignedType ==
                            PipeAssignedType.RangeSecondaryPipe)
                            foundRange = true;
                        else if (ch.SystemTreeElementAdditionalInfo.PipeAssignedType ==
                                 PipeAssignedType.SprinklerPipe)
                            foundSprinklerPipe = true;
                        else if (ch.SystemTreeElementAdditionalInfo.PipeAssignedType ==
                                 PipeAssignedType.Unknown)
                            unknownPipes.Add(ch.Element as Pipe);
                    }
                }
            }

            return childsList;
        }


        /// <summary>
        /// Counts the elements in the category GlobalConstantsCategories.Sprinklers, returning -1
        /// when an exception is caught, for example an element with a null Element.
        /// </summary>
        private int GetSprinklerCount(List<SystemTreeElement> tes)
        {
            try
            {
                return (from item in tes
                    let r = new
                    {
                        item,
                        catId = item.Element.GetCategoryId()
                    }
                    where r.catId == GlobalConstantsCategories.Sprinklers
                    select r).Select(b => b.item).Count();
            }
            catch (Exception e)
            {
            }
            return -1;
        }


        private XYZ GetStartPoint()
        {
            try
            {
                RangePipeFilter rng =
                    new RangePipeFilter(new[] { BuiltInCategory.OST_PipeCurves });

                XYZ p = null;

                // The point chosen in the prompt is written into p, but the method still returns
                // null in every path.
                SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, rng, "vz", ref p, true);
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Walks the tree depth-first from systemTreeElement. Each DistributionPair runs from one
        /// fitting (Fitting1) to the next tee or cap (Fitting2). A false result from any level
        /// aborts the whole walk.
        /// </summary>
        private bool ProceedDistribution(ref SystemTreeElement systemTreeElement,
            ref List<DistributionPair> distributionFittings, XYZ pickedPoint = null)
        {
            try
            {
                //1. if distributionFittings is null -we found the firt point - this is the start point - just normalise it in a way
                if (distributionFittings == null)
                {
                    // Only the top-level call passes a null list. InitFirstDistributionFitting
                    // must build it, and its failure ends the walk with false.
                    if (!InitFirstDistributionFitting(ref systemTreeElement, ref distributionFittings, pickedPoint))
                    {
                        return false;
                    }
                }
                //2. if the element is fitting - stop proceeding this point and initiate the creation of the new point, or exit if this point no longer valid
                else if (systemTreeElement.SystemTreeElementAdditionalInfo != null && systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.Tee)
                {
                    // The invisible point id is assigned once, so a tee reached again keeps its
                    // earlier id.
                    if (systemTreeElement.invisiblePointId == Guid.Empty)
                        systemTreeElement.invisiblePointId = Guid.NewGuid();

                    // A tee whose children are all range pipes ends the group: it closes the open
                    // pair and the walk does not descend past it. Its AdditionalObject must be a
                    // DistributionPointsDataItem.
                    if (HaveAllChildsRange(systemTreeElement))
                    {
                        (systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem)
                            .DistributionPointType = DistributionPointType.End;

                        distributionFittings.Last().Fitting2 = systemTreeElement;
                        return true;
                    }
                    else
                    {
                        // Any other tee closes the current pair and opens a new one starting at
                        // the same tee. The walk then continues into its children, which feed the
                        // new pair.
                        distributionFittings.Last().Fitting2 = systemTreeElement;

                        DistributionPair p1 = new DistributionPair();
                        p1.Fitting1 = systemTreeElement;
                        distributionFittings.Add(p1);
                    }
                }
                else
                {
                    //this element is cap which tells that this is the last sprinkler at this group, so mark it as end, and save its systemItem to secondarypipe element - later need to create the proper fitting within the sprink group
                    if (CapUtils.IsCap(systemTreeElement.Element))
                    {
                        // After AddItem, the cap's DistributionPointsDataItem is read back from
                        // AdditionalObject. It is marked End, and its DistributionPipe is a fresh
                        // tree element wrapping the cap's parent pipe.
                        DistributionPointsData d = new DistributionPointsData();
                        d.AddItem(systemTreeElement, null);
                        DistributionPointsDataItem di = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as DistributionPointsDataItem;
                        di.DistributionPointType = DistributionPointType.End;
                        di.DistributionPipe = new SystemTreeElement();
                        di.DistributionPipe.SetElement(systemTreeElement.Parent.Element);
                        // Closing the last pair assumes the list already holds a pair, which the
                        // first call's initialisation provides.
                        distributionFittings.Last().Fitting2 = systemTreeElement;
                        return true;
                    }

                    Result haveRange = HaveRangeConnected(systemTreeElement);
                    
                    // Succeeded from HaveRangeConnected stops descent into this branch but counts
                    // as success for the walk.
                    if (haveRange == Result.Succeeded)
                        return true;
                }


                foreach (SystemTreeElement childSystemTreeElement in systemTreeElement.Childs)
                {
                    SystemTreeElement e = childSystemTreeElement;

                    // Children are visited without pickedPoint, so only the top-level call uses
                    // it.
                    if (!ProceedDistribution(ref e, ref distributionFittings))
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
            }

            // Any exception during the walk makes the whole result false.
            return false;
        }
    }
}
