/*
 * Splits the pipe between a line's point and its first sprinkler into straight segments whose
 * diameters follow the sprinkler count. The run starts at p1, a point pushed past the first
 * sprinkler away from ItemPoint, and ends at ItemPoint. All sprinklers, including those of the
 * contour's sub-ranges, are projected onto it. Cut points halfway between successive projection
 * distances are visited in order, and at each one the number of sprinklers lying at or before it
 * goes to SprinklerManager.GetDiameter, with kvKey carried by reference from call to call. A
 * segment is closed whenever the returned diameter changes.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using MideLix.Geometry;
using MideLix.Revit.Extentions;
using MideLix.Utilities;
using MideLix.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using System.Security.AccessControl;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        /// <summary>
        /// Собирает точки трубопроводов, для указанной линии и спринклеров в указанном диапазоне
        /// </summary>
        private List<InsertDataItemPipeData> GetPipePoints2(InsertDataItemLine itemLine,
            List<InsertDataItemSprinkler> sprinklers, 
            ref InsertDataItemRange contoure, double lengthen, bool middlePoint, List<MEPSize> sizes, double diameter, Dictionary<int, double> range)
        {
            // An exception, such as res[0] on an empty sprinkler list, is swallowed and the method
            // returns null, so callers must treat null as no pipe data.
            try
            {
                List<InsertDataItemSprinkler> res = new List<InsertDataItemSprinkler>();
                List<InsertDataItemSprinkler> sprr = new List<InsertDataItemSprinkler>();
                InsertDataItemSprinkler p0 = null;
                // sprr keeps every sprinkler, while res skips one lying within 0.001 of the last
                // kept one; res[0] sets the pipe direction below.
                foreach (var item in sprinklers)
                {
                    sprr.Add(item);
                    if (p0 == null)
                    {
                        p0 = item;
                    }
                    else
                    {
                        if (item.PointProjected.DistanceTo(p0.PointProjected) < 0.001) continue;
                        p0 = item;
                    }
                    res.Add(item);
                }

                //Отрезок трубопровода, который выходит на первый спринклер
                List<InsertDataItemPipeData> res2 = new List<InsertDataItemPipeData>();

                //Получаем вектор трубопровода
                XYZ vvl = (res[0].PointProjected - itemLine.ItemPoint).Normalize();

                //Добавляем удлинение
                XYZ p1 = res[0].PointProjected + vvl * lengthen;

                // p1 lies lengthen beyond the first sprinkler on the side away from ItemPoint. A
                // contour with sub-ranges can push it further by GetLengthen2 and adds its
                // sprinklers to the projected set.
                if (contoure.SubItems != null)
                {
                    double lengthenedOnOffset = contoure.GetLengthen2();
                    if (Math.Abs(lengthenedOnOffset) > 0.001)
                        p1 = p1 + vvl * lengthenedOnOffset;

                    foreach (var itemR in contoure.SubItems)
                    {
                        foreach (var item in itemR.ItemSprinklers)
                        {
                            sprr.Add(item);
                        }
                    }
                }
                
                // Diameters are compared with a 0.001 tolerance; if no entry in sizes reaches the
                // requested diameter, null is returned before any geometry is built.
                double doubleMax = diameter - 0.001;
                int maxIndex = -1;
                for (int i = 0; i < sizes.Count; i++)
                {
                    if (sizes[i].NominalDiameter >= doubleMax)
                    {
                        maxIndex = i;
                        break;
                    }
                }

                if (maxIndex < 0) return null;

                //Одна Линия
                Line oneLine = LineUtils.NewLineBound(p1, itemLine.ItemPoint);

                oneLine.GetVectorOfCurve();

                int index = -1;

                int factoryLevel = 0;

                //Получаем спринклеры проекции на трубопровод
                var spr = (from item in sprr
                           select new { item, p = oneLine.GetPointProjected(item.PointProjected) });

                // Distances from p1 are rounded to five decimals as decimal, so sprinklers
                // projecting onto the same spot collapse to one value under Distinct.
                var spx = (from b in spr
                           select new { b, dist = Convert.ToDecimal(Math.Round(b.p.DistanceTo(p1), 5)) }).OrderBy(b => b.dist).Select(b => b.dist).Distinct();

                var spr2 = spx.ToList();

                decimal old = 0;
                //Добавляем координаты середин между проекциями спринклеров
                List<decimal> midle = new List<decimal>();
                
                // Each cut sits halfway between a distance and the previous one, starting from 0,
                // and a last cut sits halfway to ItemPoint. For distances 0, 3, 6 on a run of
                // length 10 the cuts are 0, 1.5, 4.5 and 8.
                for (int ii = 0; ii < spr2.Count; ii++)
                {
                    var decimal2 = old + (spr2[ii] - old) / 2;
                    midle.Add(decimal2);
                    old = spr2[ii];
                }

                decimal middlePointDecimal = old + (Convert.ToDecimal(p1.DistanceTo(itemLine.ItemPoint)) - old) / 2;
                midle.Add(middlePointDecimal);

                // Without a range table the whole run from p1 to ItemPoint is one segment with the
                // requested diameter and Index -1.
                if (range == null)
                {
                    InsertDataItemPipeData iidd = new InsertDataItemPipeData()
                    {
                        Diameter = diameter,
                        Index = index,
                        Point1 = p1, Point2 = itemLine.ItemPoint
                    };
                    res2.Add(iidd);
                    return res2;
                }


                var utItem = range.ElementAt(factoryLevel);

                XYZ startPoint = p1;
                XYZ endPoint = null;
                int kvKey = 0;

                bool split = true;
                // Splitting is turned off when the global split coefficient is effectively zero;
                // this flag and doubleMax go to every GetDiameter call.
                if (range == null || GlobalConstantsSS.RangePipeSplitCoefficient < 0.001) split = false;

                
                // The starting diameter is what GetDiameter gives for zero sprinklers.
                double factoryDiameter = SprinklerManager.GetDiameter(range, ref kvKey, 0,split, doubleMax);

                foreach (var midleItem in midle)
                {
                    // Sprinklers at or before the cut, nearest first, so Last() is the farthest
                    // one served and the count only grows as cuts advance. Exact distances are
                    // used here, but cuts lie halfway between projections, so rounding cannot move
                    // a sprinkler across a cut.
                    var spr3 = (from item in sprr
                                select new { item, p = oneLine.GetPointProjected(item.PointProjected) })
                        .Select(b => new { projected = b, o = new InsertDataItemSprinkler() { Sprinkler = b.item.Sprinkler, PointProjected = b.p } }
                        ).Select(b => new { withSprinkler = b, dist = Convert.ToDecimal(b.projected.p.DistanceTo(p1)) }
                        ).OrderBy(b => b.dist).Where(b => b.dist <= midleItem).Select(b => new { b.dist, b.withSprinkler.o, b.withSprinkler.projected.p });

                    int spr3Count = spr3.Count();
                    if (spr3Count > 0)
                    {
                        endPoint = spr3.Last().p;
                    }

                    double factoryDiameterAlter = SprinklerManager.GetDiameter(range, ref kvKey, spr3Count,split, doubleMax);

                    // On a diameter change the open segment closes at the farthest sprinkler
                    // within this cut, keeping the previous diameter, and the next segment starts
                    // there. If GetDiameter returns one value for two sprinklers and another for
                    // three, the first segment ends at the third sprinkler's projection.
                    if (Math.Abs(factoryDiameter - factoryDiameterAlter) > 0.001)
                    {
                        index++;
                        InsertDataItemPipeData iidd = new InsertDataItemPipeData()
                        {
                            Diameter = factoryDiameter,
                            Index = index,
                            Point1 = startPoint, Point2 = endPoint
                        };

                        res2.Add(iidd);
                        startPoint = endPoint;
                        factoryDiameter = factoryDiameterAlter;
                    }
                }
                // The final segment runs from the last split point to ItemPoint with the current
                // diameter, so the result holds at least one item.
                index++;
                InsertDataItemPipeData iidd2 = new InsertDataItemPipeData()
                {
                    Diameter = factoryDiameter,
                    Index = index,
                    Point1 = startPoint, Point2 = itemLine.ItemPoint
                };
                res2.Add(iidd2);


                return res2;
            }
            catch (Exception)
            {

            }

            return null;

        }
    }
}
