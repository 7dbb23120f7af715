/*
 * Gathers the pipes, fittings, end cap and attachment points of one sprinkler range, the run of
 * range pipes that sprinklers or branch pipes feed from. Input arrives either by walking a tree of
 * SystemTreeElement nodes (ProceedFittings, ProceedPoints) or from insertion data (the
 * ProceedPoints overload taking InsertDataItemLine). Each attachment is projected onto a line,
 * either RangeLine or the nearest ancestor's unbound line, and joins an existing PointsData entry
 * if within 0.001 of it, else becomes a new entry. DistributionPointsData holds fixture locations
 * with their SK values, which AddPointsData copies onto new points that coincide with them. After
 * collection, CheckLast, SortPointsDataByDistance and ArrangePointsData check and reorder the
 * point list for later use.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.StorageClasses;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class RangeUpdateData
    {
        #region Fields
        /// <summary>
        /// Pipes that make up the range itself; AddRangePipe keeps them unique by UniqueId, and the
        /// public ProceedFitting matches connected elements against this list.
        /// </summary>
        public List<Pipe> RangePipes;
        public List<FamilyInstance> RangeFittings;
        /// <summary>
        /// Set whenever a cap is met; CheckLast accepts the range end only if this is set or the
        /// last entry of RangeFittings is an elbow.
        /// </summary>
        public FamilyInstance RangeCap;

        public List<FamilyInstance> Fittings4Sprinkler;

        public List<PointAndElements> PointsData; // used as the list of intersection points
        /// <summary>
        /// Locations of invisible points and of fittings lying on RangeLine, each carrying an SK
        /// value; SetAdditionalData reads it when new PointsData entries are made.
        /// </summary>
        public List<PointAndElements> DistributionPointsData;
        public List<PointAndElements> AdditionalElementsData;

        /// <summary>
        /// Unbound line of the range: taken from the first range pipe seen by
        /// ProceedPoints(SystemTreeElement), or from the item line in the other ProceedPoints
        /// overload; the RangeLine-based projections and the on-line tests use it.
        /// </summary>
        public Line RangeLine;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// All lists start empty; RangeCap and RangeLine stay null until the walking methods set
        /// them.
        /// </summary>
        public RangeUpdateData()
        {
            RangePipes = new List<Pipe>();
            RangeFittings = new List<FamilyInstance>();
            Fittings4Sprinkler = new List<FamilyInstance>();
            PointsData = new List<PointAndElements>();
            DistributionPointsData = new List<PointAndElements>();
            AdditionalElementsData = new List<PointAndElements>();
        }

        /// <summary>
        /// Follows a chain of fittings joined one-to-one, starting at the given fitting, and
        /// records which known RangePipes the chain touches and which other pipes branch off it.
        /// The chain's end decides what is kept: a branch point projected onto the given line, or
        /// only the fitting. RangePipes should be filled first, since range pipes are recognised
        /// only by membership in that list.
        /// </summary>
        public void ProceedFitting(SystemTreeElement systemTreeElement, Line line)
        {
            var fitting = (systemTreeElement.Element as FamilyInstance);

            if(fitting == null) { return; }
            try
            {
                // The cap already taken for this range is ignored; caps are matched by UniqueId,
                // so a different object for the same element still matches.
                if(RangeCap != null && RangeCap.UniqueId == fitting.UniqueId)
                {
                    return;
                }
                else if(fitting.Symbol.Family.GetParameterValueAsInteger((BuiltInParameter)(-1114206), -1) == 9)
                {
                    RangeCap = fitting;
                    return;
                }
            }
            catch
            {

            }

            List<Pipe> rangePipes = new List<Pipe>();
            List<Connector> newConnectors = new List<Connector>();
            List<FamilyInstance> newFittings = new List<FamilyInstance>();

            FamilyInstance currFitting = fitting;
            FamilyInstance prevFitting = fitting;
            // Each pass scans every connector of currFitting. If exactly one new neighbouring
            // fitting (other than the one just left) is found, the walk steps into it and repeats;
            // with zero or several it stops. rangePipes and newConnectors keep growing across
            // passes, so they describe the whole chain, not just its last fitting.
            while(true)
            {
                foreach(var connectorBase in currFitting.GetConnectors())
                {
                    bool pipeConnected = false;
                    foreach(var conn2Pair in connectorBase.GetConnectedElementsConnectorsPairs())
                    {
                        var conn2Element = conn2Pair.Connector2.Owner;
                        // Linear search by UniqueId; a connector reaching a range pipe counts that
                        // pipe and stops looking at the connector's other pairs.
                        foreach(var rP in RangePipes)
                        {
                            if(conn2Element.UniqueId == rP.UniqueId)
                            {
                                rangePipes.Add(rP);
                                pipeConnected = true;
                                break;
                            }
                        }
                        if(pipeConnected) { break; }
                        // A pipe that is not a range pipe is a branch; its far-side connector is
                        // kept for projection later.
                        if(conn2Element is Pipe p) { newConnectors.Add(conn2Pair.Connector2); }
                        else if(conn2Element is FamilyInstance otherFitting && otherFitting.UniqueId != prevFitting.UniqueId)
                        {
                            // The starting fitting, not the neighbour, is recorded here, once per
                            // neighbouring fitting found, so it can appear several times in
                            // RangeFittings.
                            RangeFittings.Add(fitting);
                            newFittings.Add(otherFitting);
                        }
                    }
                }
                // On exit newFittings still holds the zero or several neighbours that ended the
                // walk; it is cleared only when a step is taken.
                if(newFittings.Count == 1)
                {
                    prevFitting = currFitting;
                    currFitting = newFittings[0];
                    RangeFittings.Add(currFitting);
                    newFittings = new List<FamilyInstance>();
                }
                else
                {
                    break;
                }
            }

            // The chain sits inside the range (touches two range pipes) or at an end with one
            // branch. Example: a tee between two range pipes with one branch pipe gives rangePipes
            // 2 and newConnectors 1, so the branch connector becomes a point.
            if(rangePipes.Count == 2 || (rangePipes.Count == 1 && newConnectors.Count == 1))
            {
                // An inline fitting with no branch adds only itself.
                if(newConnectors.Count == 0)
                {
                    RangeFittings.Add(currFitting);
                    return;
                }
                foreach(var conn in newConnectors)
                {
                    // The branch connector's origin is dropped onto the given line; a projected
                    // point within 0.001 of an existing entry only adds the branch pipe to that
                    // entry.
                    XYZ pp = ProjectionUtils.GetPointProjected(line, conn.Origin);
                    bool exists = false;
                    foreach(var point in PointsData)
                    {
                        if(point.Point.DistanceTo(pp) < 0.001)
                        {
                            point.Elements.Add(conn.Owner);
                            exists = true;
                            break;
                        }
                    }
                    // The new entry carries the SK of the starting tree node; it is built every
                    // time but stored only when no nearby entry exists, while currFitting is
                    // recorded once per connector either way.
                    PointAndElements pe = new PointAndElements(pp, true);
                    pe.Elements.Add(conn.Owner);
                    pe.AdditionalData = systemTreeElement.PipeFixtureInformation.SK;
                    if(!exists) { PointsData.Add(pe); }
                    RangeFittings.Add(currFitting);
                }
            }
            else if(rangePipes.Count == 1 && newConnectors.Count == 0)
            {
                RangeFittings.Add(currFitting);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Recursive depth-first walk. SprinklersRangePipe nodes are accepted without descending.
        /// Range pipes go to RangePipes and their children are walked; any other pipe ends that
        /// branch through ProceedSprinklerRangeElement(Element), which projects onto RangeLine.
        /// Invisible points and family instances go to the private ProceedFitting. The first false
        /// from any node stops the whole walk, and an exception also yields false.
        /// </summary>
        public bool ProceedFittings(SystemTreeElement systemTreeElement)
        {
            try
            {
                if(systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.SprinklersRangePipe){ return true; }

                if(systemTreeElement.Element is Pipe pipe)
                {
                    if(systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.RangePipe)
                    {
                        AddRangePipe(systemTreeElement);
                    }
                    else
                    {
                        return ProceedSprinklerRangeElement(pipe);
                    }
                }
                // A range pipe also reaches this test but is neither kind, so only its children
                // are processed.
                if(systemTreeElement.InvisiblePoint || systemTreeElement.Element is FamilyInstance)
                {
                    if(!ProceedFitting(systemTreeElement)) { return false; }
                }

                foreach(var child in systemTreeElement.Childs)
                {
                    if(!ProceedFittings(child)) { return false; }
                }
                return true;
            }
            catch(Exception ex) { }
            return false;
        }

        /// <summary>
        /// Appends the node's pipe only if no pipe with the same UniqueId is present, so walking
        /// the same tree twice adds nothing new; the list is recreated if it was set to null.
        /// </summary>
        private void AddRangePipe(SystemTreeElement systemTreeElement)
        {
            try
            {
                if(RangePipes == null) { RangePipes = new List<Pipe>(); }
                if(systemTreeElement.Element is Pipe pP)
                {
                    string auid = pP.UniqueId;
                    if((from item in (from item in RangePipes
                                      select new { item, uid = item.UniqueId })
                        where
                    item.uid == auid
                        select item.item).Count() == 0)
                    {
                        RangePipes.Add(pP);
                    }
                }
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Same uniqueness rule as AddRangePipe, applied to fittings and RangeFittings.
        /// </summary>
        private void AddRangeFitting(SystemTreeElement systemTreeElement)
        {
            try
            {
                if(RangeFittings == null) { RangeFittings = new List<FamilyInstance>(); }
                if(systemTreeElement.Element is FamilyInstance pP)
                {
                    string auid = pP.UniqueId;
                    if((from item in
                         (from item in RangeFittings
                          select new { item, uid = item.UniqueId })
                        where item.uid == auid
                        select item.item).Count() == 0)
                    {
                        RangeFittings.Add(pP);
                    }
                }
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Handles one fitting or invisible-point node. A cap becomes RangeCap and, with exactly
        /// one connector, that connector's origin is stored unprojected with the node's SK. An
        /// invisible point has its spud children handled and its location stored as a distribution
        /// point. A pipe fitting is recorded and each child is handled against the fitting's
        /// location. Nodes of other categories change nothing and still return true.
        /// </summary>
        private bool ProceedFitting(SystemTreeElement systemTreeElement)
        {
            try
            {

                var fitting = systemTreeElement.Element as FamilyInstance;
                var invisiblePoint = systemTreeElement.InvisiblePoint;

                if(CapUtils.IsCap(fitting))
                {
                    this.RangeCap = fitting;
                    List<Connector> connectors = fitting.GetConnectors();
                    if(connectors != null && connectors.Count == 1)
                    {
                        AddPointsData(connectors[0], connectors[0].Origin).AdditionalData
                            = systemTreeElement.PipeFixtureInformation.SK;
                    }
                    return true;
                }
                else if(systemTreeElement.InvisiblePoint)
                {
                    ProceedInvisiblePointSpud(systemTreeElement);
                    AddDistributionPointsData(systemTreeElement);
                }
                else if(fitting.Category.Id.IntOrLong() == GlobalConstantsCategories.PipeFitting)
                {
                    AddRangeFitting(systemTreeElement);
                    XYZ point = GetLocationPointPoint(systemTreeElement);
                    foreach(var child in systemTreeElement.Childs)
                    {
                        // When the fitting joins two range pipes (parent and child) that are not
                        // collinear, it is a bend in the range: its own location becomes a point
                        // and the remaining children are skipped. Example: an elbow turning the
                        // range 90 degrees yields one point at the elbow's location point.
                        if(systemTreeElement.Parent != null && systemTreeElement.Parent.Element != null &&
                            systemTreeElement.Parent.SystemTreeElementAdditionalInfo != null &&
                            systemTreeElement.Parent.SystemTreeElementAdditionalInfo.PipeAssignedType
                            == PipeAssignedType.RangePipe && child != null && child.Element != null
                            && child.SystemTreeElementAdditionalInfo != null &&
                            child.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.RangePipe)
                        {
                            var parentCurve = (systemTreeElement.Parent.Element).GetLocationCurveCurve();
                            var childCurve = child.Element.GetLocationCurveCurve();
                            if(!parentCurve.IsCollinearCurves(childCurve))
                            {
                                AddPointsData(point).AdditionalData = systemTreeElement.PipeFixtureInformation.SK;
                                return true;
                            }
                        }

                        ProceedSprinklerRangeElement(child, point, systemTreeElement);
                    }
                }

                return true;
            }
            catch(Exception ex) { }
            return false;
        }

        /// <summary>
        /// Wraps AddDistributionPointsData so it can be used where a bool result is expected; it
        /// always reports true.
        /// </summary>
        private bool ProceedDistributionPointsData(SystemTreeElement systemTreeElement)
        {
            AddDistributionPointsData(systemTreeElement);
            return true;
        }

        /// <summary>
        /// For every family-instance child of an invisible point, records that child as a range
        /// fitting and handles its own children as possible sprinklers. The reference point is the
        /// invisible point's location, and the invisible point is passed as parent so its SK is
        /// used.
        /// </summary>
        private void ProceedInvisiblePointSpud(SystemTreeElement systemTreeElement)
        {
            try
            {
                foreach(var child in systemTreeElement.Childs)
                {
                    if(child.Element is FamilyInstance fi)
                    {
                        AddRangeFitting(child);
                        XYZ point = GetLocationPointPoint(systemTreeElement);
                        foreach(var grandChild in child.Childs)
                        {
                            ProceedSprinklerRangeElement(grandChild, point, systemTreeElement);
                        }
                    }
                }
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Handles one element hanging off a range fitting. Unless the node is a
        /// SprinklersRangePipe, anything that is not in the sprinkler category is skipped with
        /// true, so non-sprinkler children never fail the walk. Sprinklers, and fittings attached
        /// only to sprinklers, go to the tree overload. Transitions and perpendicular spuds with
        /// one child pass that child on, and are recorded as fittings when their parent is an
        /// elbow.
        /// </summary>
        private bool ProceedSprinklerRangeElement(SystemTreeElement systemTreeElement, XYZ point, SystemTreeElement parent)
        {
            if(systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType != PipeAssignedType.SprinklersRangePipe)
            {
                if(systemTreeElement.Element == null || systemTreeElement.Element.Category == null ||
                    systemTreeElement.Element.Category.Id.IntOrLong() != GlobalConstantsCategories.Sprinklers){ return true; }
            }
            if(systemTreeElement.Element is FamilyInstance fi)
            {
                if(fi.Category.Id.IntOrLong() == GlobalConstantsCategories.Sprinklers) { return ProceedSprinklerRangeElement(systemTreeElement); }
                else if(IsSprinklerConnected2Fitting(fi)) { return ProceedSprinklerRangeElement(systemTreeElement); }
                else
                {
                    try
                    {

                        var familySymbol = (systemTreeElement.Element as FamilyInstance).Symbol;
                        var partType = familySymbol.GetPartType();
                        if(partType == PartType.Transition || partType == PartType.SpudPerpendicular)
                        {
                            if(systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1)
                            {
                                if(systemTreeElement.Parent.SystemTreeElementAdditionalInfo.FittingType == FittingType.Elbow)
                                {
                                    RangeFittings.Add(fi);
                                }
                                return ProceedSprinklerRangeElement(systemTreeElement.Childs[0]);
                            }
                        }
                    }
                    catch { }
                }
            }
            // Any other element picks the connector whose origin lies nearest the reference point;
            // negative distances are discarded before ordering, and with no usable connector the
            // result is false.
            var connector = systemTreeElement.Element.GetConnectors().Select(item => new { item, con2 = item.GetConnectorOrigin() })
                                                                     .Select(b => new { aln = b, dist = PointUtils.GetDistance(b.con2, point, -100) })
                                                                     .Where(b => b.dist >= 0).OrderBy(b => b.dist).Select(b => b.aln.item)
                                                                     .FirstOrDefault();

            if(connector == null) { return false; }

            Line parentLine = null;
            // The projection line comes from the nearest ancestor that has a location curve;
            // without one the element cannot be placed and false is returned.
            GetParentLine(systemTreeElement, ref parentLine);

            if(parentLine == null)
            {
                return false;
            }
            // The connector origin is projected and merged with an entry within 0.001 if there is
            // one; otherwise a new entry gets the SK of the given parent, replacing any value
            // SetAdditionalData copied.
            XYZ pp1 = ProjectionUtils.GetPointProjected(parentLine, connector.Origin);
            bool exists = false;
            foreach(var item in this.PointsData)
            {
                if(item.Point.DistanceTo(pp1) < 0.001)
                {
                    item.Elements.Add(connector.Owner);
                    exists = true;
                    break;
                }
            }

            if(!exists)
            {
                AddPointsData(connector, pp1).AdditionalData = parent.PipeFixtureInformation.SK;
            }

            return true;
        }

        /// <summary>
        /// Starts at the node's parent and climbs ancestors until one gives an unbound line from
        /// its location curve. If no ancestor has one, or a lookup throws, parentLine is left as it
        /// was (null for every caller here).
        /// </summary>
        private void GetParentLine(SystemTreeElement systemTreeElement, ref Line parentLine)
        {
            try
            {
                var parent = systemTreeElement.Parent;

                if(parent == null) { return; }

                parentLine = parent.Element.GetLocationCurveCurveAsLineUnbound();
                if(parentLine == null)
                {
                    GetParentLine(parent, ref parentLine);
                }

            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Invisible points have no element location, so their stored location is used; anything
        /// that throws yields null.
        /// </summary>
        private XYZ GetLocationPointPoint(SystemTreeElement systemTreeElement)
        {
            try
            {
                if(systemTreeElement.InvisiblePoint)
                {
                    return systemTreeElement.InvisiblePointLocation;
                }
                return systemTreeElement.Element.GetLocationPointPoint();

            }
            catch(Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// True when any connector of the fitting faces along RangeLine, meaning its BasisZ is
        /// collinear with the line direction within 0.001. It relies on RangeLine being set; any
        /// exception gives false.
        /// </summary>
        private bool ProceedSpudPerpendicular(FamilyInstance fitting)
        {
            try
            {
                XYZ vc = RangeLine.Direction;
                foreach(var connector in fitting.GetConnectors())
                {
                    if(vc.IsCollinearVectors(connector.CoordinateSystem.BasisZ, 0.001))
                    {
                        return true;
                    }
                }
            }
            catch(Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// The first distribution point stored at a location wins: a later node within 0.001 of an
        /// existing entry is ignored, so its SK is not kept.
        /// </summary>
        private void AddDistributionPointsData(SystemTreeElement systemTreeElement)
        {
            try
            {
                XYZ pp = GetLocationPointPoint(systemTreeElement);
                if(this.DistributionPointsData.Where(item => item.Point.DistanceTo(pp) < 0.001).ToList().Count == 0)
                {
                    var pe = new PointAndElements(pp, true);
                    pe.AdditionalData = systemTreeElement.PipeFixtureInformation.SK;
                    this.DistributionPointsData.Add(pe);
                }
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// A fitting counts as carrying a sprinkler only when nothing connected to it is a pipe and
        /// at least one connected element is a sprinkler. Example: a fitting joined to a sprinkler
        /// and a pipe returns false.
        /// </summary>
        private bool IsSprinklerConnected2Fitting(FamilyInstance fitting)
        {
            try
            {
                var allElements = fitting.GetConnectedElements();
                if((from item in (from item in allElements
                                  select new { item, catid = item.GetCategoryId() })
                    where item.catid == GlobalConstantsCategories.PipeCurves
                    select item.item).Count() > 0) { return false; }

                if((from item in (from item in allElements
                                  select new { item, catid = item.GetCategoryId() })
                    where item.catid == GlobalConstantsCategories.Sprinklers
                    select item.item).Count() > 0) { return true; }
            }
            catch(Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Picks the element's connector closest to its own projection on RangeLine, the end
        /// nearest the range. Example: a branch pipe whose ends lie 0.5 and 3.0 from the line
        /// yields the 0.5 end. That connector's projection is merged or added; AdditionalData comes
        /// only from SetAdditionalData.
        /// </summary>
        private bool ProceedSprinklerRangeElement(Element p)
        {
            var connector = p.GetConnectors().Select(item => new { item, con2 = item.GetConnectorOrigin() })
                                             .Select(b => new { aln = b, pp = ProjectionUtils.GetPointProjected(RangeLine, b.con2) })
                                             .Select(b => new { aln = b, dist = PointUtils.GetDistance(b.aln.con2, b.pp, -100) })
                                             .Where(b => b.dist >= 0).OrderBy(b => b.dist).Select(b => b.aln)
                                             .FirstOrDefault()?.aln?.item;

            if(connector == null){ return false; }

            XYZ pp1 = ProjectionUtils.GetPointProjected(RangeLine, connector.Origin);
            bool exists = false;
            foreach(var item in this.PointsData)
            {
                if(item.Point.DistanceTo(pp1) < 0.001)
                {
                    item.Elements.Add(connector.Owner);
                    exists = true;
                    break;
                }
            }

            if(!exists)
            {
                AddPointsData(connector, pp1);
            }

            return true;
        }

        /// <summary>
        /// Like the Element overload, but it projects onto the nearest ancestor's line instead of
        /// RangeLine, and new entries get their SK from GetSprinklersCount.
        /// </summary>
        private bool ProceedSprinklerRangeElement(SystemTreeElement systemTreeElement)
        {
            try
            {
                var connectors = systemTreeElement.Element.GetConnectors();
                Line parentLine = null;
                GetParentLine(systemTreeElement, ref parentLine);
                if(parentLine == null)
                {
                    return false;
                }
                // Unlike the other selections, negative distances are not filtered out here, so
                // they sort first.
                var connector = connectors.Select(item => new { item, con2 = item.GetConnectorOrigin() })
                                          .Select(b => new { aln = b, pp = ProjectionUtils.GetPointProjected(parentLine, b.con2) })
                                          .Select(b => new { aln = b, dist = PointUtils.GetDistance(b.aln.con2, b.pp, -100)})
                                          .OrderBy(b => b.dist).Select(b => new{ dist = b.dist, b.aln.aln.item })
                                          .FirstOrDefault()?.item;

                if(connector == null) { return false; }

                XYZ pp1 = ProjectionUtils.GetPointProjected(parentLine, connector.Origin);
                bool exists = false;
                foreach(var p in this.PointsData)
                {
                    if(p.Point.DistanceTo(pp1) < 0.001)
                    {
                        p.Elements.Add(connector.Owner);
                        exists = true;
                        break;
                    }
                }

                if(!exists)
                {
                    AddPointsData(connector, pp1).AdditionalData = GetSprinklersCount(systemTreeElement);
                }

                return true;
            }
            catch(Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// When the parent is a perpendicular spud, the count comes from the node above it, since
        /// the spud sits between the sprinkler and the fitting that holds the SK. Any other
        /// family-instance parent supplies its own SK; other parents give 0. A missing parent
        /// throws, which the caller catches and turns into false.
        /// </summary>
        private int GetSprinklersCount(SystemTreeElement systemTreeElement)
        {
            if(systemTreeElement.Parent.Element is FamilyInstance fi)
            {
                if(fi.Symbol.GetPartType() == PartType.SpudPerpendicular)
                {
                    return systemTreeElement.Parent.Parent.PipeFixtureInformation.SK;
                }
                return systemTreeElement.Parent.PipeFixtureInformation.SK;
            }
            return 0;

        }

        /// <summary>
        /// Always appends a new entry; callers merge with nearby points before calling. The entry
        /// lists the connector's owner and takes AdditionalData from a matching distribution point,
        /// and it is returned so callers can overwrite that value.
        /// </summary>
        public PointAndElements AddPointsData(Connector c, XYZ pp1)
        {
            var pe = new PointAndElements(pp1, true);
            pe.Elements.Add(c.Owner);
            SetAdditionalData(ref pe);
            this.PointsData.Add(pe);
            return pe;
        }

        /// <summary>
        /// Same append without the distribution-point lookup and without returning the entry.
        /// </summary>
        public void AddPointsData(Element element, XYZ pp1)
        {
            var pe = new PointAndElements(pp1, true);
            pe.Elements.Add(element);
            PointsData.Add(pe);
        }

        /// <summary>
        /// Appends a point with no elements; callers use the returned entry to set its SK.
        /// </summary>
        public PointAndElements AddPointsData(XYZ pp1)
        {
            var pe = new PointAndElements(pp1, true);
            this.PointsData.Add(pe);
            return pe;
        }

        /// <summary>
        /// Copies AdditionalData only when exactly one distribution point lies within 0.001; none
        /// or several leave it unchanged.
        /// </summary>
        private void SetAdditionalData(ref PointAndElements pointAndElements)
        {
            try
            {
                var pe = pointAndElements;
                var dData = this.DistributionPointsData.Where(item => (PointUtils.GetDistance(item.Point, pe.Point, -100) < 0.001)).ToList();
                if(dData.Count == 1)
                {
                    pointAndElements.AdditionalData = dData[0].AdditionalData;
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Checks that the range ends in the cap or an elbow, then tidies its far end. If the two
        /// points farthest from point are closer together than half the bounding-box diagonal of
        /// the single family instance containing the second one, the farthest point is removed. It
        /// then takes the farthest range-pipe connector origin as pathStart. It returns pathStart
        /// as a new point only if it lies away from the farthest fitting's direction and is not
        /// already present; otherwise it returns null.
        /// </summary>
        public PointAndElements CheckLast(Document document, XYZ point, ref string errorMessage)
        {
            try
            {
                // With no cap and an empty RangeFittings, the index throws and the outer catch
                // returns null.
                if(this.RangeCap == null && !this.RangeFittings[this.RangeFittings.Count - 1].IsElbow())
                {
                    errorMessage = "No cap or elbow found on range end.";
                    return null;
                }
                try
                {
                    List<Tuple<XYZ, PointAndElements>> pde = (from item in (from item in this.PointsData
                                                                            select new { item, dist = point.DistanceTo(item.Point) })
                                                              orderby item.dist descending
                                                              select new Tuple<XYZ, PointAndElements>(item.item.Point, item.item)).ToList();

                    if(pde.Count >= 2)
                    {
                        double dist = pde[0].Item1.DistanceTo(pde[1].Item1);
                        var elements = (document.GetFilteredElementCollectorByPointContains(pde[1].Item1).OfClass(typeof(FamilyInstance))).ToList();
                        if(elements.Count == 1)
                        {
                            var boundingBox = elements[0].get_BoundingBox(null);
                            // Example: a box from (0,0,0) to (1,1,0) has half diagonal about
                            // 0.707, so two farthest points 0.5 apart drop the farthest one.
                            if(boundingBox != null && (boundingBox.Min.DistanceTo(boundingBox.Max) / 2) >= dist)
                            {

                                this.PointsData.Remove(pde[0].Item2);
                            }
                        }
                    }
                }
                catch
                {

                }
                // Fittings without a location point get -100 and are filtered out; First throws if
                // none remain, which also ends in null.
                var nearestFitting = (from item in
                                          (from fitt in this.RangeFittings
                                           select new { fitt, lp = fitt.GetLocationPointPoint() })
                                      select new { item, dist = item.lp == null ? -100 : point.DistanceTo(item.lp) })
                                      .Where(b => b.dist >= 0).OrderByDescending(b => b.dist)
                                      .Select(b => new { dist = b.dist, lp = b.item.lp, fitt = b.item.fitt })
                                      .First()?.lp;

                // Every connector origin of every range pipe, ordered farthest to nearest from
                // point, so the first is the far end of the range and the last is the near end.
                var pp = (from pipe in this.RangePipes
                          select new
                          {
                              pipe,
                              conns = pipe.GetConnectors()
                          }).SelectMany(b => b.conns, (b, c) => new { b, c })
                                         .Select(b => new { b, origin = b.c.GetConnectorOrigin() })
                                         .Select(b => new { b, dist = b.origin == null ? -100 : point.DistanceTo(b.origin) })
                                         .Where(b => b.dist >= 0).OrderByDescending(b => b.dist)
                                         .Select(b => new { dist = b.dist, origin = b.b.origin, c = b.b.b.c, pipe = b.b.b.b.pipe });

                var pathStart = pp.First().origin;
                var pathEnd = pp.Last().origin;

                var direction = pathStart.GetVector(pathEnd);
                // AngleTo gives radians, so the farthest fitting is treated as lying beyond
                // pathStart when the vector from it to pathStart is within 1 radian of the range
                // direction; then no end point is added.
                if(nearestFitting.GetVector(pathStart).AngleTo(direction) < 1) { return null; }
                bool exists = false;

                foreach(var item in this.PointsData)
                {
                    if(item.Point.DistanceTo(pathStart) < 0.001)
                    {
                        exists = true;
                        break;
                    }
                }
                if(!exists)
                {
                    var pe = new PointAndElements(pathStart, true);
                    PointsData.Add(pe);
                    return pe;
                }
            }
            catch(Exception e)
            {

            }
            return null;
        }
        /// <summary>
        /// Handles one tree node for ranges built from RangeLine. The first range pipe defines
        /// RangeLine as an unbound line from its start point along its direction. Every range pipe
        /// must have all its tessellated points on that line, else false, so a bent range is
        /// rejected. Any other pipe is placed by its connector nearest RangeLine, and the node's
        /// children are not visited. Children of other nodes go through ProceedFittings, not this
        /// method.
        /// </summary>
        public bool ProceedPoints(SystemTreeElement systemTreeElement)
        {
            try
            {
                if(systemTreeElement.Element is Pipe p)
                {
                    if(systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.RangePipe)
                    {
                        var curve = (systemTreeElement.Element).GetLocationCurveCurve();
                        if(this.RangeLine == null)
                        {
                            var v = curve.GetVectorOfCurve();
                            if(v == null) { return false; }
                            this.RangeLine = LineUtils.NewLineUnbound(curve.GetEndPoint(0), v);
                        }
                        if(!this.RangeLine.ArePointsOnCurve(curve.GetPointsTessellated()))
                        {
                            return false;
                        }
                        // Added without the UniqueId check AddRangePipe makes.
                        this.RangePipes.Add(systemTreeElement.Element as Pipe);
                    }
                    else
                    {
                        var connector = p.GetConnectors().Select(item => new { item, con2 = item.GetConnectorOrigin() })
                                                         .Select(b => new { aln = b, pp = ProjectionUtils.GetPointProjected(this.RangeLine, b.con2) })
                                                         .Select(b => new { aln = b, dist = PointUtils.GetDistance(b.aln.con2, b.pp, -100) })
                                                         .Where(b => b.dist >= 0).OrderBy(b => b.dist).Select(b => b.aln.aln.item)
                                                         .FirstOrDefault();
                        if(connector == null) { return false; }

                        XYZ pp1 = ProjectionUtils.GetPointProjected(this.RangeLine, connector.Origin);
                        bool exists = false;
                        foreach(var item in this.PointsData)
                        {
                            if(item.Point.DistanceTo(pp1) < 0.001)
                            {
                                item.Elements.Add(connector.Owner);
                                exists = true;
                                break;
                            }
                        }
                        if(!exists)
                        {
                            AddPointsData(connector, pp1);
                        }
                        return true;
                    }
                }
                var fitting = systemTreeElement.Element as FamilyInstance;
                if(fitting != null)
                {
                    var location = fitting.GetLocationPointPoint();
                    if(location != null)
                    {
                        // A fitting on the range line also becomes a distribution point with its
                        // SK; no duplicate check is made here.
                        if(this.RangeLine.IsPointOnCurve(location))
                        {
                            var pe = new PointAndElements(location, true);
                            pe.AdditionalData = systemTreeElement.PipeFixtureInformation.SK;
                            this.DistributionPointsData.Add(pe);
                        }
                    }
                    // A cap's single connector origin is stored as a point without projection, and
                    // its children are not walked.
                    if(CapUtils.IsCap(fitting))
                    {
                        this.RangeCap = fitting;
                        List<Connector> connectors = fitting.GetConnectors();
                        if(connectors != null && connectors.Count == 1)
                        {
                            AddPointsData(connectors[0], connectors[0].Origin);
                        }
                        return true;
                    }
                    else
                    {
                        this.RangeFittings.Add(fitting);
                    }
                }

                foreach(var child in systemTreeElement.Childs)
                {
                    if(!ProceedFittings(child)) { return false; }
                }
                return true;
            }
            catch(Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Builds points from insertion data rather than model connections: each sprinkler location
        /// is projected onto RangeLine, taken from the item line when unset, then merged or added.
        /// Sub-ranges are handled recursively against the same line, and the first failure returns
        /// false.
        /// </summary>
        public bool ProceedPoints(InsertDataItemLine itemLine, InsertDataItemRange range)
        {
            try
            {
                if(this.RangeLine == null)
                {
                    this.RangeLine = itemLine.ItemLine;
                }
                foreach(var item in range.ItemSprinklers)
                {
                    XYZ pp1 = ProjectionUtils.GetPointProjected(this.RangeLine, item.LocationPoint);
                    bool exists = false;
                    foreach(var p in this.PointsData)
                    {
                        if(p.Point.DistanceTo(pp1) < 0.001)
                        {
                            p.Elements.Add(item.Sprinkler);
                            exists = true;
                            break;
                        }
                    }
                    if(!exists)
                    {
                        AddPointsData(item.Sprinkler, pp1);
                    }
                }

                if(range.SubItems != null && range.SubItems.Count > 0)
                {
                    foreach(var item in range.SubItems)
                    {
                        if(!ProceedPoints(itemLine, item)) { return false; }
                    }
                }

                return true;
            }
            catch(Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Copies the points in the current list order; call after sorting or arranging to get that
        /// order.
        /// </summary>
        public List<XYZ> GetPoints()
        {
            try
            {
                List<XYZ> points = new List<XYZ>();
                foreach(var item in this.PointsData)
                {
                    points.Add(item.Point);

                }
                return points;
            }
            catch(Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Replaces PointsData with a copy ordered by distance from startPoint; if the sort throws,
        /// the original list stays in place.
        /// </summary>
        public void SortPointsDataByDistance(XYZ startPoint, bool descending)
        {
            List<PointAndElements> pointsData = this.PointsData;
            try
            {
                if(descending)
                {
                    pointsData = (from item in (from item in this.PointsData
                                                select new { item, dist = startPoint.DistanceTo(item.Point) })
                                  orderby item.dist descending
                                  select item.item).ToList();
                }
                else
                {
                    pointsData = (from item in (from item in PointsData
                                                select new { item, dist = startPoint.DistanceTo(item.Point) })
                                  orderby item.dist
                                  select item.item).ToList();
                }
            }
            catch
            {

            }
            this.PointsData = pointsData;
        }

        /// <summary>
        /// Requires every point at the Z of the first within 0.001; otherwise returns false with
        /// the order unchanged, though earlier AdditionalData edits remain. An empty list throws,
        /// since nothing here catches. Walking consecutive segments, a point where the direction
        /// turns takes the AdditionalData that the point before it had; at index 1 that value is
        /// still null, because index 0 never stores it. The list is then reversed.
        /// </summary>
        public bool ArrangePointsData()
        {
            double z = PointsData[0].Point.Z;
            XYZ newDirection = null;
            object newAdditionalData = null;
            for(int i = 0; i < PointsData.Count; i++)
            {
                if(Math.Abs(PointsData[i].Point.Z - z) > 0.001)
                {
                    return false;
                }

                if(i < PointsData.Count - 1)
                {
                    // Example: A(0,0), B(5,0), C(5,3), D(5,6). At B the direction turns from AB to
                    // BC, so B gets null; CD is collinear with BC, so C keeps its data. The result
                    // is D, C, B, A.
                    if(newDirection == null)
                    {
                        newDirection = PointsData[i].Point.GetVector(PointsData[i + 1].Point);
                    }
                    else
                    {
                        XYZ direction = PointsData[i].Point.GetVector(PointsData[i + 1].Point);
                        if(!direction.IsCollinearVectors(newDirection, 0.001))
                        {
                            PointsData[i].AdditionalData = newAdditionalData;
                            newDirection = direction;
                        }

                        newAdditionalData = PointsData[i].AdditionalData;
                    }

                }
            }

            List<PointAndElements> pde = new List<PointAndElements>();

            for(int i = PointsData.Count - 1; i >= 0; i--)
            {
                pde.Add(PointsData[i]);
            }

            PointsData = pde;

            return true;
        }
        #endregion Methods
    }
}
