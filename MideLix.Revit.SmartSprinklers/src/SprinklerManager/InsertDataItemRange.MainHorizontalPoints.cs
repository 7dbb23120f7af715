/*
 * Relates the range's sprinklers and main pipes to a given line. Sprinkler locations are projected
 * onto the line, a vertical outline search in DocH.Doc checks for sprinkler instances that belong
 * to ItemSprinklers, and the line is intersected with the location curves of main pipes from
 * ItemsPipeholders. The intersection results are either filtered by distance to a reference point
 * or reduced to the nearest one, and both intersection methods return null if the query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MideLix.Utilities;
using MideLix.MepUtils;
using MideLix.Revit.Extentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.Survey;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        public List<XYZ> GetPointsOnSubItemLine(Line l)
        {
            // The result has one projected point per sprinkler, in ItemSprinklers order.
            return ItemSprinklers.Select(item => new { item, p = ProjectionUtils.GetPointProjected(l, item.LocationPoint) }).Select(b => b.p).ToList();
        }

        
        private bool CheckMainSprinklerOnVertical(XYZ p0, XYZ p1)
        {
            // The collector is limited to the vertical outline between p0 and p1 and then narrowed
            // to sprinkler family instances.
            FilteredElementCollector fec = FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(DocH.Doc, p0, p1);
            fec.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Sprinklers).WhereElementIsNotElementType();
            // Every found instance is compared by UniqueId with every item sprinkler, stopping at
            // the first match.
            foreach (var elm in fec)
            {
                foreach (var sprinkler in ItemSprinklers)
                {
                    if (sprinkler.Sprinkler.UniqueId == elm.UniqueId) return true;
                }
            }
            return false;

        }

        private List<XYZ> GetPointsWithMainHorizontal(Line line, XYZ point)
        {

            try
            {
                List<XYZ> points = new List<XYZ>();
                // The query runs lazily inside the foreach, so failures in curve lookup or
                // intersection are caught by the surrounding try.
                var intersections = ItemsPipeholders.Select(item => new { item, curve = LocationUtils.GetLocationCurveCurve(item.ItemPipe) })
                       .Select(b => new
                       {
                           b.curve,
                           b.item,
                           p = IntersectionUtils.GetCurvesIntersectionPoint(b.curve, line)
                       })
                       .Where(b => b.item.ItemPipeType == InserPipeType.MainPipe && b.p != null)
                       .Select(b => new
                       {
                           p = b.p,
                           itemOut = b.item
                       });
                if(intersections != null)
                    foreach (var ai in intersections)
                    {
                        var dist = ai.p.DistanceTo(point);
                        // An intersection is kept only if it lies more than 0.001 from point and
                        // no farther than Tolerance + 0.001; with Tolerance 0.5, distances 0.3 are
                        // kept while 0.0005 and 0.6 are dropped.
                        if (dist > 0.001 && dist <= GlobalConstantsSS.Tolerance + 0.001)
                            points.Add(ai.p);

                    }
                return points;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception.
            return null;

        }


        private XYZ GetPointsWithMainHorizontal1(Line line, XYZ point)
        {

            try
            {
                // The -100 placeholder distance belongs to entries without an intersection, which
                // the Where removes before ordering.
                var intersections = ItemsPipeholders.Select(item => new { item, curve = LocationUtils.GetLocationCurveCurve(item.ItemPipe) })
                       .Select(b => new
                       {
                           b.curve,
                           b.item,
                           p = IntersectionUtils.GetCurvesIntersectionPoint(b.curve, line)
                       })
                       .Select(b => new
                       {
                           b.curve,
                           b.item,
                           b.p,
                           dist = b.p == null ? -100 : b.p.DistanceTo(point)
                       })
                       .Where(b => b.item.ItemPipeType == InserPipeType.MainPipe && b.p != null)
                       .OrderBy(b => b.dist)
                       .Select(b => new
                       {
                           p = b.p,
                           dist = b.dist,
                           itemOut = b.item
                       });

                if (intersections != null)
                    foreach (var ai in intersections)
                    {
                        // The first element after ascending ordering is the main-pipe intersection
                        // nearest to point.
                        return ai.p;
                    }
            }
            catch (Exception)
            {

            }
            // Null means no main pipe intersects the line or the query threw.
            return null;
        }

    }


}
