/*
 * Creates and tracks pipe placeholders for one range of sprinklers in a Revit document, and keeps
 * the range's lines, sprinklers, created pipes and links to parent and child ranges.
 * CreatePlaceholder is the shared path for new pipes. It first deletes shorter collinear
 * overlapping pipes already recorded, then creates the pipe, sets its diameter and records it
 * through AddPipeholder. Both InsertSprinklerPipePlaceholder4MainLine variants work out a chain of
 * bend points between a sprinkler connector and ItemLine, and call CreatePlaceholder once per
 * segment. Any exception inside them ends in a false result.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Utilities.Extensions;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;

#endregion

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        /// <summary>
        /// Static, so a single value is shared by every range instance.
        /// </summary>
        public static bool AssignSameDiameterForAllRangeSprinklersDependentOnCount;

        public InsertDataItemLine ItemParent;
        /// <summary>
        /// Child ranges, created lazily by AddSubItem or InsertSubItemAt0; both clear the child's
        /// own SubItems, so links made through them are one level deep.
        /// </summary>
        public List<InsertDataItemRange> SubItems;
        /// <summary>
        /// Back-link set on a child when it is added to a parent.
        /// </summary>
        public InsertDataItemRange SuperItem;
        /// <summary>
        /// Pipes created for this range; CreatePlaceholder checks new pipes against them and
        /// DeletePipe removes from them.
        /// </summary>
        public List<InsertDataItemPipe> ItemsPipeholders;
        public List<InsertDataItemPipe> ItemsPipeholdersMain;
        public List<FamilyInstance> ItemsFittings;
        public List<FamilyInstance> ItemsCaps;
        public List<Element> ItemsConverted;
        /// <summary>
        /// Line that the insert methods project sprinkler connector points onto.
        /// </summary>
        public Line ItemLine;
        public Line ItemSprinklersHorizontalLine;
        public XYZ RangeVector;
        public List<InsertDataItemSprinkler> ItemSprinklers;
        public List<PointData> ItemPointData;

        public List<XYZ> ItemPoint2Connect;

        public DocumentContainer DocH;
        public int Index;
        public string GUID;
        public string SpatialElementId;
        public RiserData Riser;

        public void CreatePlaceholder(PipeType pipeType, ElementId pipeSystemTypeId, FamilyInstance Sprinkler,
            XYZ point0, XYZ point1, InserPipeType inserPipeType = InserPipeType.MainPipe, double diameter = .0)
        {
            // A diameter below 0.001, including the default 0, falls back to the global sprinkler
            // diameter.
            if (diameter < 0.001) diameter = GlobalConstantsSS.Diameter;
            var l = LineUtils.NewLineBound(point0, point1);


            // Recorded pipes whose curve overlaps the new segment and runs collinear with it; the
            // query is lazy, so it is evaluated again at Count and at the foreach.
            var ls = from pipeData in ItemsPipeholders
                let pipe = pipeData.ItemPipe
                let lc = LocationUtils.GetLocationCurveCurve(pipe)
                let vc = VectorUtils.GetVectorOfCurve(lc)
                let ir = l.Intersect(lc)
                where ir == SetComparisonResult.Overlap && vc.IsCollinearVectors(l.Direction)
                select new {intersect = ir, vector = vc, curve = lc, Length = lc.Length, pipeData};

            if (ls.Count() > 0)
            {
                var l1 = new List<string>();
                // Only overlapping pipes shorter than the new segment are replaced; if any
                // replaced pipe was a main pipe, the new one becomes a main pipe too.
                foreach (var a in ls)
                    if (a.Length < l.Length)
                    {
                        if (a.pipeData.ItemPipeType == InserPipeType.MainPipe)
                            inserPipeType = InserPipeType.MainPipe;
                        l1.Add(a.pipeData.ItemPipe.UniqueId);
                    }

                // Overlaps exist but none is shorter, so an equal or longer pipe already covers
                // the segment and nothing is created; e.g. an existing 10 ft pipe blocks a new
                // collinear 6 ft one.
                if (l1.Count == 0)
                    return;
                // Ids are gathered first because DeletePipe removes entries from ItemsPipeholders,
                // the list the lazy query enumerates.
                foreach (var s in l1) DeletePipe(s);
            }

            // The placeholder goes on the sprinkler's level.
            var pipe1 = MepCurveUtils.CreatePlaceHolder(DocH.Doc, pipeSystemTypeId,
                pipeType.Id,
                Sprinkler.GetLevel().Id, point0, point1);
            if (pipe1 != null)
            {
                ParameterUtilsAc.SetParameterValue(pipe1, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameter);
                AddPipeholder(pipe1, inserPipeType);
            }
        }

        /// <summary>
        /// Deletes the element and its record for the first match only; the break is needed because
        /// the list changes inside the foreach.
        /// </summary>
        public void DeletePipe(string uid)
        {
            foreach (var pipeData in ItemsPipeholders)
                if (pipeData.ItemPipe.UniqueId == uid)
                {
                    DocumentUtils.DeleteElement(DocH.Doc, uid);
                    ItemsPipeholders.Remove(pipeData);
                    break;
                }

            // Runs whether or not a match was found, so later geometry queries see the document
            // after the delete.
            DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
        }

        /// <summary>
        /// Creates the list on first use, so callers need not initialise it.
        /// </summary>
        public void AddPipeholder(Pipe pipe, InserPipeType ItemPipeType)
        {
            if (ItemsPipeholders == null)
                ItemsPipeholders = new List<InsertDataItemPipe>();
            ItemsPipeholders.Add(new InsertDataItemPipe(pipe, ItemPipeType));
        }

        public void AddConverted(Element element)
        {
            if (ItemsConverted == null)
                ItemsConverted = new List<Element>();
            ItemsConverted.Add(element);
        }

        /// <summary>
        /// Links the child both ways and drops any children it had.
        /// </summary>
        public void AddSubItem(InsertDataItemRange childItemConture)
        {
            if (SubItems == null)
                SubItems = new List<InsertDataItemRange>();
            SubItems.Add(childItemConture);
            childItemConture.SuperItem = this;
            childItemConture.SubItems = null;
        }

        /// <summary>
        /// Same as AddSubItem but puts the child first in the list.
        /// </summary>
        public void InsertSubItemAt0(InsertDataItemRange childItemConture)
        {
            if (SubItems == null)
                SubItems = new List<InsertDataItemRange>();
            SubItems.Insert(0, childItemConture);
            childItemConture.SuperItem = this;
            childItemConture.SubItems = null;
        }

        /// <summary>
        /// Gives an empty list instead of null so callers can chain LINQ on it.
        /// </summary>
        public List<Element> GetItemsConverted4Linq()
        {
            if (ItemsConverted == null)
                return new List<Element>();
            return ItemsConverted;
        }

        /// <summary>
        /// Returns how much the longest child horizontal line exceeds this range's own; e.g. own 10
        /// and children 12 and 11 give 2. A gain of 0.001 or less gives 0, and so does any
        /// exception, such as SubItems being null.
        /// </summary>
        public double GetLengthen()
        {
            try
            {
                var maxL = ItemSprinklersHorizontalLine.Length;
                foreach (var itemRange in SubItems)
                    if (itemRange.ItemSprinklersHorizontalLine.Length > maxL)
                        maxL = itemRange.ItemSprinklersHorizontalLine.Length;
                if (maxL > ItemSprinklersHorizontalLine.Length + 0.001)
                    return maxL - ItemSprinklersHorizontalLine.Length;
            }
            catch (Exception e)
            {
            }

            return 0;
        }

        /// <summary>
        /// Computes exactly the same value as GetLengthen.
        /// </summary>
        public double GetLengthen2()
        {
            try
            {
                var maxL = ItemSprinklersHorizontalLine.Length;
                foreach (var itemRange in SubItems)
                    if (itemRange.ItemSprinklersHorizontalLine.Length > maxL)
                        maxL = itemRange.ItemSprinklersHorizontalLine.Length;
                if (maxL > ItemSprinklersHorizontalLine.Length + 0.001)
                    return maxL - ItemSprinklersHorizontalLine.Length;
            }
            catch (Exception e)
            {

            }

            return 0;
        }

        public bool InsertSprinklerPipePlaceholder4MainLine(FamilyInstance Sprinkler, PipeType pipeType,
            ElementId pipeSystemTypeId,
            XYZ LocationPoint,
            XYZ PointProjected,
            XYZ vectorHorizontal)
        {
            //return true pipe placeholder has been created
            try
            {
                Pipe pipe = null;

                // Direction of the sprinkler connector, falling back to world Z when no connector
                // coordinate system is found.
                var svector = XYZ.BasisZ;
                var cs = ConnectorUtils.GetConnectorCoordinateSystem(Sprinkler);
                if (cs != null)
                    svector = cs.BasisZ;

                // Without a horizontal vector a single straight pipe is drawn, so the connector
                // must point straight at ItemLine.
                if (vectorHorizontal == null)
                {
                    var p = ConnectorUtils.GetConnectorOrigin(Sprinkler);
                    if (BoundingBoxUtils.GetBoundingBox(Sprinkler, null) != null)
                    {
                        var pp = ProjectionUtils.GetPointProjected(ItemLine, p);
                        var vp = VectorUtils.GetVector(p, pp);
                        // An angle over 0.01 radians between connector direction and the way to
                        // the projected point means a straight pipe cannot leave the connector, so
                        // the sprinkler is flagged and reported.
                        if (Math.Abs(svector.AngleTo(vp)) > 0.01)
                        {
                            GlobalConstantsSS.AddWrongElement(Sprinkler);
                            UtilitiesSS.ShowMessage("message006", new[] {Sprinkler.Id.IntOrLong().ToString()}, true);
                            return false;
                        }

                        // A sprinkler closer to ItemLine than the minimum offset is rejected the
                        // same way.
                        if (p.DistanceTo(pp) < GlobalConstantsSS.MinHorizontalAndVerticalOffset)
                        {
                            GlobalConstantsSS.AddWrongElement(Sprinkler);
                            UtilitiesSS.ShowMessage("message006", new[] {Sprinkler.Id.IntOrLong().ToString()}, true);
                            return false;
                        }
                    }

                    // Starts the pipe at the connector origin when there is one, otherwise at the
                    // given location point.
                    var locationPointFirst = LocationPoint;
                    if (p != null)
                        locationPointFirst = p;

                    //add pipe from sprinkler connector to projected point
                    pipe = MepCurveUtils.CreatePlaceHolder(DocH.Doc, pipeSystemTypeId, pipeType.Id, Sprinkler.GetLevel().Id,
                        locationPointFirst, PointProjected);
                    if (pipe != null)
                    {
                        ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM,
                            GlobalConstantsSS.Diameter);
                        AddPipeholder(pipe, InserPipeType.MainPipe);
                    }
                }
                else
                {
                    // With a horizontal vector the route is built from two sides, the range side
                    // pp to pp2 and the contour side s2 to pp4, and then joined.
                    var pos = ConnectorUtils.GetConnectorOrigin(Sprinkler);
                    var s2 = LocationPoint;
                    if (pos != null)
                        s2 = pos;
                    var dir = SprinklerManager.GetSprinklerDirection(Sprinkler);
                    var pp = ProjectionUtils.GetPointProjected(ItemLine, s2);
                    XYZ pp1 = null; //vertical delta
                    XYZ pp2 = null;
                    XYZ pp3 = null; //contour
                    XYZ pp4 = null;
                    // Each leg is drawn only when its offset is at least the minimum offset less
                    // 0.001; otherwise its end point falls back to the previous point. E.g. with
                    // DeltaRangeVerticalUp 0.5 and a minimum of 0.3, pp1 is pp raised by 0.5.
                    if (dir == SprinklerDirectionEnum.Up)
                    {
                        if (Math.Abs(GlobalConstantsSS.DeltaRangeVerticalUp) >
                            GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                            pp1 = pp + XYZ.BasisZ * GlobalConstantsSS.DeltaRangeVerticalUp;
                            CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp, pp1);
                        }

                        if (pp1 == null)
                            pp1 = pp;
                        if (Math.Abs(GlobalConstantsSS.DeltaRangeHorizontalUp) >
                            GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                            // The range-side horizontal leg runs against vectorHorizontal, while
                            // the contour-side leg below runs along it.
                            pp2 = pp1 + vectorHorizontal * GlobalConstantsSS.DeltaRangeHorizontalUp * -1;
                            CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp2, pp1);
                        }

                        if (pp2 == null)
                            pp2 = pp1;
                    }
                    else if (dir == SprinklerDirectionEnum.Down)
                    {
                        if (Math.Abs(GlobalConstantsSS.DeltaRangeVerticalDown) >
                            GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                            pp1 = pp + XYZ.BasisZ * GlobalConstantsSS.DeltaRangeVerticalDown;
                            CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp, pp1);
                        }

                        if (pp1 == null)
                            pp1 = pp;
                        if (Math.Abs(GlobalConstantsSS.DeltaRangeHorizontalDown) >
                            GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                        {
                            pp2 = pp1 + vectorHorizontal * GlobalConstantsSS.DeltaRangeHorizontalDown * -1;
                            CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp2, pp1);
                        }

                        if (pp2 == null)
                            pp2 = pp1;
                    }

                    //2. Add pipe from spclink to contour
                    if (Math.Abs(GlobalConstantsSS.DeltaContourVertical) >
                        GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                    {
                        // Contour leg leaves the connector along its own direction, not world Z.
                        pp3 = s2 + svector * GlobalConstantsSS.DeltaContourVertical;
                        CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, s2, pp3);
                    }

                    if (pp3 == null)
                        pp3 = s2;
                    if (Math.Abs(GlobalConstantsSS.DeltaContourHorizontal) >
                        GlobalConstantsSS.MinHorizontalAndVerticalOffset - 0.001)
                    {
                        pp4 = pp3 + vectorHorizontal * GlobalConstantsSS.DeltaContourHorizontal;
                        CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp3, pp4);
                    }

                    if (pp4 == null)
                        pp4 = pp3;
                    // Closing segment that joins the contour-side end to the range-side end.
                    CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp4, pp2);
                }

                return true;
            }
            catch (Exception e)
            {
            }

            return false;
        }

        public bool InsertSprinklerPipePlaceholder4MainLine1(FamilyInstance Sprinkler, PipeType pipeType,
            ElementId pipeSystemTypeId,
            XYZ LocationPoint,
            XYZ PointProjected,
            XYZ vectorHorizontal)
        {
            //return true pipe placeholder has been created
            try
            {
                var diameter = GlobalConstantsSS.Diameter;
                // Shortest segment length allowed, four diameters less 0.001; e.g. a diameter of
                // 0.1 gives 0.399.
                var msz = diameter * 4 - 0.001;
                var svector = XYZ.BasisZ;
                var cs = ConnectorUtils.GetConnectorCoordinateSystem(Sprinkler);
                if (cs != null)
                    svector = cs.BasisZ;

                XYZ pp1 = null;
                XYZ pp2 = null;
                XYZ pp3 = null; //contour

                //Up
                var pos = ConnectorUtils.GetConnectorOrigin(Sprinkler);
                // Route is built from the range line toward the sprinkler: up, then horizontal,
                // then down into the connector.
                pp1 = ProjectionUtils.GetPointProjected(ItemLine, pos);
                var rv = SprinklerManager.GetRangeDelta1(Sprinkler, "v");
                pp2 = pp1 + XYZ.BasisZ * rv;
                // A vertical leg shorter than msz is skipped and pp2 stays at pp1.
                if (pp1.DistanceTo(pp2) < msz)
                    pp2 = pp1;
                else
                    CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp1, pp2);

                //Horizontal
                Line line1 = null;
                // Without a horizontal vector the connector is projected back onto ItemLine
                // itself.
                if (vectorHorizontal == null)
                    line1 = ItemLine;
                else
                    line1 = LineUtils.NewLineUnbound(pp2, vectorHorizontal);
                pp3 = ProjectionUtils.GetPointProjected(line1, pos);
                // Horizontal leg skipped when it is shorter than 0.001.
                if (pp2.DistanceTo(pp3) < 0.001)
                    pp3 = pp2;
                else
                    CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp2, pp3);


                // When the distance GetDistanceByVector returns for pos, pp3 and the connector
                // direction is below msz, the last leg would be under the minimum length, so the
                // sprinkler is flagged and reported and no drop is drawn.
                if (VectorUtils.GetDistanceByVector(pos, pp3, svector, -100.0) < msz)
                {
                    GlobalConstantsSS.AddWrongElement(Sprinkler);
                    UtilitiesSS.ShowMessage("message006",
                        new[] {Sprinkler.Id.IntOrLong().ToString()}, true);
                    return false;
                }

                //Down
                CreatePlaceholder(pipeType, pipeSystemTypeId, Sprinkler, pp3, pos);
                return true;
            }
            catch (Exception e)
            {
            }

            return false;
        }
    }
}
