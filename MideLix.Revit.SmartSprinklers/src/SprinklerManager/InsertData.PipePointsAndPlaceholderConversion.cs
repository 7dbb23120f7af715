/*
 * Splits a line of sprinklers into sized pipe segments, then turns pipe placeholders into real
 * pipes in the Revit document. The two point builders drop near-duplicate sprinklers and extend
 * the run past the first sprinkler to find a far end. They then emit InsertDataItemPipeData
 * segments from that end to the line's ItemPoint, with a diameter that steps up as more sprinklers
 * are passed. GetPipePoints2_121002 takes the steps from a caller dictionary and GetPipePoints
 * from a fixed millimetre table. The two conversion methods walk Items: the first transaction
 * converts placeholders, and the second registers the new elements, sets their level and deletes
 * the old placeholders. Exceptions are swallowed, and the point builders then return null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Ac.Mui;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.FailurePreprocessors;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
  public partial class InsertData
  {
    #region Methods: private

    /// <summary>
    /// Builds segments from sizing steps in range, taken in dictionary order, where each entry is
    /// read as "a count of sprinklers, then the diameter that applies". With range null, one
    /// segment of the given diameter spans the whole run. Returns null when the sprinkler list is
    /// empty, when no size in sizes reaches diameter, or on any exception.
    /// </summary>
    private List<InsertDataItemPipeData> GetPipePoints2_121002(
      InsertDataItemLine itemLine, List<InsertDataItemSprinkler> sprinklers,
      ref InsertDataItemRange contoure, double lengthen,
      bool middlePoint, List<MEPSize> sizes, double diameter,
      Dictionary<int, double> range)
    {
      try
      {
        List<InsertDataItemSprinkler> insertSprinklers = new List<InsertDataItemSprinkler>();
        InsertDataItemSprinkler preSprinkler = null;

        List<InsertDataItemSprinkler> allSprinklers = new List<InsertDataItemSprinkler>();
        foreach (InsertDataItemSprinkler s in sprinklers)
        {
          allSprinklers.Add(s);
          if (preSprinkler == null)
          {
            preSprinkler = s;
          }
          else
          {
            // A sprinkler is skipped only if it lies within 0.001 of the last kept one, so only
            // consecutive duplicates are dropped. allSprinklers still keeps every sprinkler, so
            // duplicates count toward the step thresholds later on.
            if (s.PointProjected.DistanceTo(preSprinkler.PointProjected) < 0.001) continue;
            else preSprinkler = s;
          }

          insertSprinklers.Add(s);


        }

        List<InsertDataItemPipeData> points = new List<InsertDataItemPipeData>();

        // The direction points from ItemPoint toward the first kept sprinkler, so adding it moves
        // the end point outward, away from ItemPoint.
        XYZ preDirection = (insertSprinklers[0].PointProjected -
                       itemLine.ItemPoint).Normalize();

        XYZ endPoint = insertSprinklers[0].PointProjected +
                           preDirection * lengthen;

        // Sub-items add their own extension through GetLengthen2. Their sprinklers join
        // allSprinklers, so they count toward the sizes, but they are not in insertSprinklers.
        if (contoure.SubItems != null)
        {
          double lengthen2 = contoure.GetLengthen2();
          if (Math.Abs(lengthen2) > 0.001)
            endPoint += preDirection * lengthen2;

          foreach (var item in contoure.SubItems)
          {
            foreach (InsertDataItemSprinkler ispr in item.ItemSprinklers)
            {
              allSprinklers.Add(ispr);
            }

          }

        }

          // 5. Получить исходный размер и значения для его замены
          double tmpDiameter = diameter - 0.001;
          var index = -1;
          for (int i = 0; i < sizes.Count; i++)
          {
            if (sizes[i].NominalDiameter >= tmpDiameter)
            {
              index = i;
              break;
            }
          }
          // The lookup only acts as a gate: if no size has a nominal diameter of at least diameter
          // minus 0.001, nothing is built.
          if (index < 0) return null;

          Line line = LineUtils.NewLineBound(endPoint, itemLine.ItemPoint);
          XYZ v2 = line.GetVectorOfCurve();

          int lastPipePartIndex = -1;

          var rangeIndex = 0;
          // Distances are rounded to 5 decimals and then made distinct, so sprinklers that project
          // to the same spot give a single break value.
          var newRanges = (from b in allSprinklers
                           let p = ProjectionUtils.GetPointProjected(line, b.PointProjected)
                           let dist = Convert.ToDecimal(Math.Round(p.DistanceTo(endPoint), 5))
                           orderby dist
                           select dist)
                            .Distinct().ToList();
          decimal prevDist2 = 0;
          List<decimal> distances=new List<decimal>();
          // Thresholds are built as midpoints, starting from 0. The loop stops one short, and the
          // last threshold is the midpoint between the second-to-last distance and the full line
          // length. For distances 1, 3, 5 on a 10-long line, the thresholds are 0.5, 2 and 6.5.
          for (int i=0; i < newRanges.Count-1; i++)
          {
            var middleDist= prevDist2+(newRanges[i]-prevDist2)/2;
            distances.Add(middleDist);
            prevDist2 = newRanges[i];
          }
          var  middleDistEnd= prevDist2 + (Convert.ToDecimal(endPoint.DistanceTo(itemLine.ItemPoint)) - prevDist2) / 2;
          distances.Add(middleDistEnd);

            // Index stays -1 here, because no step was counted.
            if (range == null)
          {
            var newPipeRange = new InsertDataItemPipeData()
              {
                Diameter= diameter, Index= lastPipePartIndex,
                Point1 = endPoint, Point2= itemLine.ItemPoint
              };
            points.Add(newPipeRange);
            return points;
          }
          var prevRange = range.ElementAt(rangeIndex);
          var prevPoint = endPoint;
          XYZ nextPoint = null;

          foreach (decimal distance in distances)
          {
            // Distances here are not rounded. The query takes every sprinkler, duplicates
            // included, whose projection lies no farther than the threshold from the end point.
            // The farthest of these becomes the candidate break point.
            var crunchedRange = from b in allSprinklers
                                let p = ProjectionUtils.GetPointProjected(line, b.PointProjected)
                                let sprinkler = new InsertDataItemSprinkler()
                                {
                                  Sprinkler = b.Sprinkler,
                                  PointProjected = p
                                }
                                let dist = Convert.ToDecimal(p.DistanceTo(endPoint))
                                orderby dist
                                where dist <= distance
                                select new { dist, sprinkler, p };
            var countOfPipeSprinklers = crunchedRange.Count();
            if (countOfPipeSprinklers > 0)
            {
              bool newRange = false;



              nextPoint = crunchedRange.Last().p;
              int localRangeIndex = rangeIndex;
              // Moves past every step whose key is at most the count. If every key is passed,
              // ElementAt runs past the end and throws, and the outer catch returns null.
              while (true)
              {
                var nextRange = range.ElementAt(rangeIndex);
                if (nextRange.Key > countOfPipeSprinklers) break;
                newRange = true;

                rangeIndex++;
              }
              // When more than one step is crossed at once, the segment takes the diameter of the
              // last step crossed. Example: steps {2:25, 3:32, 99:50} and counts 0, 1, 3 at the
              // thresholds above. Only the third threshold crosses keys 2 and 3, giving segment 0
              // at diameter 32 from the end point to the sprinkler at 5.
              if (rangeIndex - localRangeIndex > 1)
                prevRange = range.ElementAt(rangeIndex-1);
              if (newRange)
              {
                lastPipePartIndex += 1;
                // The segment ends at the farthest covered sprinkler. The next one starts there
                // with the diameter of the step that has not yet been reached, which is 50 in the
                // example.
                var newPipeRange = new InsertDataItemPipeData()
                {
                  Diameter = prevRange.Value,
                  Index = lastPipePartIndex,
                  Point1 = prevPoint,
                  Point2 = nextPoint
                };
                points.Add(newPipeRange);
                prevRange = range.ElementAt(rangeIndex);
                prevPoint = nextPoint;
              }
            }
          }

          lastPipePartIndex += 1;
          // The final segment always closes the run at ItemPoint, using the current step's
          // diameter.
          var lastPipeRange = new InsertDataItemPipeData()
          {
            Diameter = prevRange.Value,
            Index = lastPipePartIndex,
            Point1 = prevPoint,
            Point2 = itemLine.ItemPoint
          };
          points.Add(lastPipeRange);
        return points;

      }
      catch (Exception ex)
      {


      }
      // Reached only after an exception was caught.
      return null;

    }

    /// <summary>
    /// Simpler variant with a fixed table. The key-th kept sprinkler ends the segment for that key.
    /// Returns null for an empty sprinkler list or on any exception.
    /// </summary>
    private List<InsertDataItemPipeData> GetPipePoints(
      InsertDataItemLine itemLine, List<InsertDataItemSprinkler> sprinklers,
      ref InsertDataItemRange contoure, double lengthen, bool middlePoint = true)
    {
      try
      {
        List<InsertDataItemSprinkler> insertSprinklers = new List<InsertDataItemSprinkler>();
        InsertDataItemSprinkler preSprinkler = null;

        foreach (InsertDataItemSprinkler s in sprinklers)
        {

          if (preSprinkler == null)
          {
            preSprinkler = s;
          }
          else
          {
            if (s.PointProjected.DistanceTo(preSprinkler.PointProjected) < 0.001) continue;
            else preSprinkler = s;
          }

          insertSprinklers.Add(s);

        }

        List<InsertDataItemPipeData> points = new List<InsertDataItemPipeData>();

        XYZ preDirection = (insertSprinklers[0].PointProjected -
                       itemLine.ItemPoint).Normalize();

        XYZ endPoint = insertSprinklers[0].PointProjected +
                           preDirection * lengthen;

        if (contoure.SubItems != null)
        {
          // Uses GetLengthen, while the dictionary variant uses GetLengthen2. Sub-item sprinklers
          // are not counted here.
          double contoureLengthen = contoure.GetLengthen();
          if (Math.Abs(contoureLengthen) > 0.001)
            endPoint += preDirection * contoureLengthen;

        }


        // Keys are sprinkler counts and values are 25, 32, 40 and 50 mm, converted to API units.
        // Each entry is read in the order it was added.
        var oldDiameterData = new Dictionary<int, double>();
        {
          oldDiameterData.Add(2, UnitsToApiConversionExtensionMethods
            .DUT_MILLIMETERS_ToApi(25.0));
          oldDiameterData.Add(3, UnitsToApiConversionExtensionMethods
            .DUT_MILLIMETERS_ToApi(32.0));
          oldDiameterData.Add(4, UnitsToApiConversionExtensionMethods
            .DUT_MILLIMETERS_ToApi(40.0));
          oldDiameterData.Add(99, UnitsToApiConversionExtensionMethods
            .DUT_MILLIMETERS_ToApi(50.0));
        }

        // обходим
        int countOfInsertSprinklers = insertSprinklers.Count;
        int end = countOfInsertSprinklers;
        int sort = -1;


        int successfullySorted = -1;
        foreach (var item in oldDiameterData)
        {
          // Once no more sprinklers remain past this key, the current diameter runs from the
          // current end point to ItemPoint and the walk stops.
          if (countOfInsertSprinklers - item.Key <= 0)
          {
            successfullySorted++;
            var lastPipeData = new InsertDataItemPipeData()
            {
              Diameter = item.Value,
              Index = successfullySorted,
              Point1 = endPoint,
              Point2 = itemLine.ItemPoint
            };
            points.Add(lastPipeData);
            break;
          }
          else
          {
            // Example with 5 kept sprinklers and middlePoint true: 25 mm runs to the midpoint of
            // sprinklers 2 and 3 (one-based), 32 mm to that of 3 and 4, 40 mm to that of 4 and 5,
            // and 50 mm to ItemPoint. The indexes are 0 to 3.
            successfullySorted++;
            sort = item.Key - 1;
            var isp1 = insertSprinklers[sort];
            var isp2 = insertSprinklers[sort + 1];
            var p2 = isp1.PointProjected;
            // When middlePoint is false, the break sits on the key-th sprinkler itself, not midway
            // to the next one.
            if (middlePoint)
            {
              p2 = PointUtils.GetMiddlePoint(
                isp1.PointProjected, isp2.PointProjected);
            }
            var pipeData = new InsertDataItemPipeData()
            {
              Diameter = item.Value,
              Index = successfullySorted,
              Point1 = endPoint,
              Point2 = p2
            };
            points.Add(pipeData);
            // Each segment starts where the previous one ended, so the segments form one unbroken
            // chain.
            endPoint = p2;
          }
        }
        if (points.Count == 0) return null;
        return points;

      }
      catch (Exception ex)
      {


      }
      return null;

    }

    /// <summary>
    /// Works per range and skips ranges that have a SuperItem. Progress advances once per line, not
    /// once per range.
    /// </summary>
    private void ConvertPlaceholders2Pipes()
    {
      try
      {
        // Every converted pipe gets the start level of _pipe.
        var pipeLevelId = _pipe.GetParameterValueAsElementId(
          BuiltInParameter.RBS_START_LEVEL_PARAM);
        Progress.SetStatus(Localization.GetString("messageInsertingPipes"));
        Progress.ProgressInit(Items.Count);
        foreach (InsertDataItemLine line in Items)
        {
          foreach (InsertDataItemRange range in line.ItemsRanges)
          {
            if (range.SuperItem == null)
            {
              List<ElementId> ids = new List<ElementId>();
              foreach (InsertDataItemPipe p in range.ItemsPipeholders)
              {
                ids.Add(p.ItemPipe.Id);
              }

              ICollection<ElementId> convertedIds = null;

              // конвертируем за первую транзакцию 

              Transaction t1 = new Transaction(_docH.Doc);
              // The failure preprocessor is attached before Start, so it handles the failures
              // raised by the conversion.
              FailureHandlingUtilities.SetFailureHandling(ref t1, 
                new SprinklerFailuresPreprocessor());
              t1.Start(Localization.GetString("menuItemInsertPipes"));

              try
              {
                convertedIds = PlumbingUtils.ConvertPipePlaceholders(_docH.Doc, ids);

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(
                                                 _docH.UiApp.ActiveUIDocument);
                t1.Commit();
              }
              catch (Exception ex)
              {
                MessageBoxHelper.Show(ex.Message);
                t1.RollBack();
              }

              // The second transaction is always started. If the first one rolled back,
              // convertedIds is still null, the loop throws, and this transaction is rolled back
              // with a message.
              Transaction t2 = new Transaction(_docH.Doc);
              t2.Start(Localization.GetString("menuItemInsertPipes"));

              try
              {

                // If one element fails, only a message is shown, and the remaining elements are
                // still processed.
                foreach (var convertedId in convertedIds)
                {
                  try
                  {
                    // Используем id-элементы, не забываем добавлять
                    // значение из первой транзакции преобразования
                    var e = CollectorUtils.GetElement(_docH.Doc, convertedId);
                    range.AddConverted(e);

                    // устанавливаем 
                    var pLevel = e.GetParameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
                    pLevel?.Set(pipeLevelId);

                  }
                  catch (Exception ex)
                  {
                    MessageBoxHelper.Show(ex.Message);
                  }
                }

                // The placeholders are deleted and the list cleared in the same transaction as the
                // registration, so a rollback leaves them in place.
                foreach (InsertDataItemPipe p in range.ItemsPipeholders)
                {
                  p.ItemPipe.DeleteElement();
                }
                range.ItemsPipeholders.Clear();


                t2.Commit();
              }
              catch (Exception ex)
              {
                MessageBoxHelper.Show(ex.Message);
                t2.RollBack();
              }
            }
          }
          Progress.ProgressNext();
        }




        // Once all lines are done, the status changes and the bar is switched with ProgressMargue.
        // Any exception in this method is swallowed.
        Progress.SetStatus(MideLix.Revit.Extentions
                                  .Utilities.TranslationUtilities.GetMessageText(
          "globalCaptionProceedingData"));
        Progress.ProgressMargue();
      }
      catch { }
    }

    /// <summary>
    /// Per-line variant: placeholders come from InsertPipeHolders. AddConverted receives the level,
    /// and OldPipeHolders are the elements deleted. Failures roll back with no message.
    /// </summary>
    private void ConvertPlaceholders2Pipes1()
    {
      try
      {
        var pipeLevelId = _pipe.GetParameterValueAsElementId(
          BuiltInParameter.RBS_START_LEVEL_PARAM);
        Progress.SetStatus(Localization.GetString("messageInsertingPipes"));
        Progress.ProgressInit(Items.Count);
        foreach (InsertDataItemLine line in Items)
        {
          // Lines with a SuperItem are skipped before ProgressNext, so the bar does not advance
          // for them.
          if (line.HaveSuperItem()) continue;
              List<ElementId> ids = new List<ElementId>();
            foreach (Pipe p in line.InsertPipeHolders.NewPipeHolders)
            {
              // Reading UniqueId acts as a probe: any pipe whose read throws is left out of the
              // conversion.
              try
              {
                var uid = p.UniqueId;
                  ids.Add(p.Id);
              }
              catch(Exception ex)
              {
                continue;
              }
             
            }

              ICollection<ElementId> convertedIds = null;

              // конвертируем за первую транзакцию 

              Transaction t1 = new Transaction(_docH.Doc);
              FailureHandlingUtilities.SetFailureHandling(ref t1,
                new SprinklerFailuresPreprocessor());
              t1.Start(Localization.GetString("menuItemInsertPipes"));

              try
              {
                convertedIds = PlumbingUtils.ConvertPipePlaceholders(_docH.Doc, ids);

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(
                                                 _docH.UiApp.ActiveUIDocument);
                t1.Commit();
              }
              catch (Exception ex)
              {
                t1.RollBack();
              }

              // As in the range variant, a failed conversion leaves convertedIds null, and this
              // transaction then rolls back silently.
              Transaction t2 = new Transaction(_docH.Doc);
              t2.Start(Localization.GetString("menuItemInsertPipes"));

              try
              {
                foreach (ElementId convertedId in convertedIds)
                {
                  try
                  {
                    Element e = CollectorUtils.GetElement(_docH.Doc, convertedId);
                    // The helper receives the level id and sets it, where the range variant writes
                    // RBS_START_LEVEL_PARAM directly.
                    line.InsertPipeHolders.AddConverted(e, pipeLevelId);
                    var ie1 = e as Pipe;
                    if (ie1 != null)
                    {
                      var a = ie1.IsPlaceholder;
                    }
                  }
                  catch (Exception ex)
                  {
                  }
                }

                // Deletes the elements listed in OldPipeHolders, not the ids sent for conversion.
                foreach (Pipe p in line.InsertPipeHolders.OldPipeHolders)
                {

                  p.DeleteElement();
                }


                t2.Commit();
              }
              catch (Exception ex)
              {
                t2.RollBack();
              }
          Progress.ProgressNext();
        }




        Progress.SetStatus(MideLix.Revit.Extentions
                                  .Utilities.TranslationUtilities.GetMessageText(
          "globalCaptionProceedingData"));
        Progress.ProgressMargue();
      }
      catch { }
    }
    #endregion
  }
}
