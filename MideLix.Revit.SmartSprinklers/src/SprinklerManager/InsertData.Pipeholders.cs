/*
 * Turns pipe placeholders that meet at sprinkler positions into fitted junctions, and cleans up
 * the placeholders they replace. For each top-level item line, ConnectPipeholders gathers
 * candidate points (range line ends and sprinkler projections) and keeps those where three
 * placeholders lie. SplitPipeholders then breaks horizontal placeholders at points with two
 * connectors, and the connecting pass adds tees or crosses. Split pieces are recorded in the
 * line's new and old placeholder lists, which DeleteOldPipeholders later compares by UniqueId.
 * SplitPipe and RemoveInsertPipeHolder merge two pipes into one main pipe through the range that
 * owns the removed one.
 */
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using static MideLix.Geometry.LocationUtils;
using static MideLix.Geometry.ProjectionUtils;
using MideLix.Geometry;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.ProgressBar;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
   public partial class InsertData
   {
      /// <summary>
      /// Works line by line: each top-level line gets its own search transaction, and only after it
      /// commits are the split and connect passes run on that line's points. A failure while
      /// collecting rolls back and skips just that line; any other exception silently ends the
      /// whole loop.
      /// </summary>
      private void ConnectPipeholders()
      {
         try
         {
            foreach (var itemLine in this.Items)
            {
               if (!itemLine.HaveSuperItem())
               {
                  Transaction tr1 = new Transaction(_docH.Doc);
                  tr1.Start("ConnectPipeholders");

                  var points4Connect = new List<XYZ>();
                  try
                  {
                     var pts = new List<XYZ>();
                     // The processed-placeholder list is reset per line, so Proceeded only reports
                     // pipes recorded for the current line.
                     _proceededPapeholders = new List<Pipe>();

                     foreach (var itemRange in itemLine.ItemsRanges)
                     {
                        var itemL = itemRange.ItemLine;
                        // Both ends of each range line are candidates, plus every sprinkler of the
                        // range and of its sub-items projected onto that line. Projections that
                        // return null are dropped, and duplicates are filtered later in AddPoint.
                        pts.Add(CurveUtils.GetEndPoint(itemL, 0));
                        pts.Add(CurveUtils.GetEndPoint(itemL, 1));
                        foreach (var itemSprinkler in itemRange.ItemSprinklers)
                        {
                           var projP = itemL.GetPointProjected(itemSprinkler.LocationPoint);
                           if (projP != null)
                              pts.Add(projP);
                        }
                        if (itemRange.SubItems != null)
                           foreach (var itemSub in itemRange.SubItems)
                              foreach (var itemSprinkler in itemSub.ItemSprinklers)
                              {
                                 var projP = itemL.GetPointProjected(itemSprinkler.LocationPoint);
                                 if (projP != null)
                                    pts.Add(projP);
                              }
                     }

                     foreach (var pt in pts)
                     {
                        var pipes = new List<Pipe>();
                        // Collects non-type Pipe elements found by a cubic search of size 0.1
                        // around the point, keeping only placeholders.
                        var els = _docH.Doc.GetFilteredElementCollectorByPointCubic(pt, 0.1).OfClass(typeof(Pipe)).WhereElementIsNotElementType();
                        foreach (var el in els)
                           if (el is Pipe pipe && pipe.IsPlaceholder)
                              pipes.Add(pipe);
                        // Exactly three placeholders marks a junction candidate; a point with two,
                        // four or more is skipped here.
                        if (pipes.Count == 3)
                           AddPoint(ref points4Connect, pt);
                     }
                  }
                  catch
                  {
                     tr1.RollBack();
                     continue;
                  }


                  tr1.Commit();
                  // Splitting runs first so that the connect pass, which regathers placeholders
                  // after a regeneration, sees the pieces the split created.
                  SplitPipeholders(itemLine, points4Connect);
                  ConnectPipeholders(points4Connect);
               }
            }
         }
         catch (Exception ex) { }
      }

      /// <summary>
      /// All points share one transaction, so an exception at any point rolls back every tee and
      /// cross made for this line.
      /// </summary>
      private void ConnectPipeholders(List<XYZ> points4Connect)
      {
         Transaction tr1 = new Transaction(_docH.Doc);
         tr1.Start("ConnectPipeholders");
         try
         {
            foreach (var pt in points4Connect)
            {
               // Regenerating before each lookup lets the collector see the fittings and pipes
               // changed at the previous point.
               _docH.UiApp.ActiveUIDocument.RegenerateWithRefreshActiveView();

               var pipes = new List<Pipe>();
               var els = _docH.Doc.GetFilteredElementCollectorByPointCubic(pt, 0.1).OfClass(typeof(Pipe)).WhereElementIsNotElementType();
               foreach (var el in els)
                  if (el is Pipe pipe && pipe.IsPlaceholder)
                     pipes.Add(pipe);
               var connectors = pipes.Cast<MEPCurve>().ToList().GetConnectorsAtPoint(pt);
               // The fitting is chosen by the connector count at the point: three gives a tee and
               // four a cross, using the first pipes in collector order. Any other count leaves
               // the point alone.
               if (connectors.Count == 3)
                  MepCurveUtils.ConnectPipePlaceholdersAtTee(pipes[0], pipes[1], pipes[2]);
               else if (connectors.Count == 4)
                  MepCurveUtils.ConnectPipePlaceholdersAtCross(pipes[0], pipes[1], pipes[2], pipes[3]);
            }

            tr1.Commit();
         }
         catch (Exception ex)
         {
            tr1.RollBack();
         }
      }

      /// <summary>
      /// Replaces each horizontal placeholder found at a two-connector point with two placeholders
      /// running from the point to each original end, then deletes the original. For example, a run
      /// from (0,0) to (10,0) with pt at (4,0) becomes (4,0)-(0,0) and (4,0)-(10,0). Non-line or
      /// non-horizontal placeholders are left as they are.
      /// </summary>
      private void SplitPipeholders(InsertDataItemLine itemLine, List<XYZ> points4Connect)
      {
         Transaction tr1 = new Transaction(_docH.Doc);
         tr1.Start("SplitPipeholders");
         try
         {
            foreach (var pt in points4Connect)
            {
               _docH.UiApp.ActiveUIDocument.RegenerateWithRefreshActiveView();

               var pipes = new List<Pipe>();
               var els = _docH.Doc.GetFilteredElementCollectorByPointCubic(pt, 0.1).OfClass(typeof(Pipe)).WhereElementIsNotElementType();
               foreach (var el in els)
                  if (el is Pipe pipe && pipe.IsPlaceholder)
                     pipes.Add(pipe);
               var connectors = pipes.Cast<MEPCurve>().ToList().GetConnectorsAtPoint(pt);
               if (connectors.Count == 2)
               {
                  foreach (var pipe in pipes)
                  {
                     if (pipe.GetLocationCurveCurve() is Autodesk.Revit.DB.Line line)
                        if (line.IsHorizontal())
                        {
                           var p1 = CurveUtils.GetEndPoint(line, 0);
                           var p2 = CurveUtils.GetEndPoint(line, 1);
                           var pipe1 = pipe.CreatePlaceHolder(pt, p1);
                           var pipe2 = pipe.CreatePlaceHolder(pt, p2);
                           itemLine.InsertPipeHolders.NewPipeHolders.Add(pipe1);
                           // Each new piece goes into both lists, so DeleteOldPipeholders finds it
                           // in the new list and keeps it.
                           itemLine.InsertPipeHolders.OldPipeHolders.Add(pipe1);
                           itemLine.InsertPipeHolders.NewPipeHolders.Add(pipe2);
                           itemLine.InsertPipeHolders.OldPipeHolders.Add(pipe2);
                           pipe.DeleteElement();
                        }
                  }
               }
            }
            _docH.UiApp.ActiveUIDocument.RegenerateWithRefreshActiveView();
            tr1.Commit();
         }
         catch (Exception ex)
         {
            tr1.RollBack();
         }
      }

      /// <summary>
      /// Keeps the list free of near-duplicates: a point is added only if no stored point lies
      /// within 0.001 of it. For example, (1,2,0) is skipped when (1,2,0.0005) is already present.
      /// Errors are swallowed.
      /// </summary>
      private void AddPoint(ref List<XYZ> points4Connect, XYZ point)
      {
         try
         {
            if (points4Connect.Select(p => new { p, dist = point.DistanceTo(p) }).Where(b => b.dist < 0.001).Select(b => b.p).Count() == 0)
               points4Connect.Add(point);
         }
         catch (Exception ex) { }
      }

      private void AddProceededPapeholder(Pipe pipe)
      {
         try
         {
            var uid = pipe.UniqueId;
            _proceededPapeholders.Add(pipe);
         }
         catch (Exception ex) { }
      }

      /// <summary>
      /// Matches by UniqueId, so two different Pipe objects for the same element still count as the
      /// same pipe.
      /// </summary>
      private bool Proceeded(Pipe pipe)
      {
         foreach (var p in _proceededPapeholders)
            if (p.UniqueId == pipe.UniqueId)
               return true;
         return false;
      }

      /// <summary>
      /// For each top-level line, deletes every old placeholder whose UniqueId is absent from the
      /// new list. It then deletes the elements listed by UniqueId in Pipeholders2DeleteUids, when
      /// that list exists.
      /// </summary>
      private void DeleteOldPipeholders()
      {
         _docH.UiApp.ActiveUIDocument.RegenerateWithRefreshActiveView();
         foreach (var item1 in this.Items)
            if (!item1.HaveSuperItem())
            {
               bool removed = true;
               while (removed)
               {
                  removed = false;
                  // A list cannot change while foreach enumerates it, so each pass removes one
                  // entry, breaks out, and restarts until a full pass removes nothing.
                  foreach (var oldPipe in item1.InsertPipeHolders.OldPipeHolders)
                     if (item1.InsertPipeHolders.NewPipeHolders.Find(b => b.UniqueId == oldPipe.UniqueId) == null)
                     {
                        item1.InsertPipeHolders.OldPipeHolders.Remove(oldPipe);
                        oldPipe.DeleteElement();
                        removed = true;
                        break;
                     }
               }
               if (item1.InsertPipeHolders.Pipeholders2DeleteUids != null)
                  foreach (var pipe2DeleteUids in item1.InsertPipeHolders.Pipeholders2DeleteUids)
                     _docH.Doc.DeleteElement(pipe2DeleteUids);
            }
         _docH.UiApp.ActiveUIDocument.RegenerateWithRefreshActiveView();
      }

      /// <summary>
      /// For each UniqueId, searches all ranges of all item lines for a pipeholder entry whose pipe
      /// has that id.
      /// </summary>
      private void DeleteElements(List<string> delete)
      {
         foreach (var uid in delete)
         {
            var pipes = this.Items
                  .SelectMany(itemLine => itemLine.ItemsRanges, (itemLine, itemContoure) => new { itemLine, itemContoure })
                  .SelectMany(b => b.itemContoure.ItemsPipeholders, (b, itemPipeholder) => new { b, itemPipeholder })
                  .Select(b => new { b, uidPipe = b.itemPipeholder.ItemPipe.UniqueId })
                  .Where(b => b.uidPipe == uid).Select(b => new { uidPipe = uid, itemContoure = b.b.b.itemContoure, itemPipeholder = b.b.itemPipeholder }).ToList();
            // Only an unambiguous match is deleted; zero or several matches leave the ranges
            // unchanged.
            if (pipes.Count == 1)
            {
               pipes[0].itemContoure.DeletePipe(uid);
            }
         }
      }

      /// <summary>
      /// Merges two pipes meeting near point into one main pipe spanning their far ends. Returns
      /// true only when a range owning pipe2Remove was found; any exception returns false without
      /// being reported.
      /// </summary>
      public bool SplitPipe(Pipe pipe2Remove, Pipe pipe, XYZ point)
      {
         try
         {
            var c1 = pipe2Remove.GetLocationCurveCurve();
            var c2 = pipe.GetLocationCurveCurve();
            var d1 = pipe2Remove.GetDiameter();
            var d2 = pipe.GetDiameter();
            var diameter = d1;
            // The larger diameter wins, and equal diameters keep d1. For example, 0.1 and 0.15
            // give 0.15.
            if (d2 > d1)
               diameter = d2;

            var s1 = CurveUtils.GetEndPoint(c1, 0);
            var s2 = CurveUtils.GetEndPoint(c1, 1);
            // The point is projected onto _line, not onto either pipe, so both far-end choices are
            // measured from the same point.
            var p = _line.GetPointProjected(point);

            var p1 = s1;
            // Picks the end of pipe2Remove farther from the projected point. With ends (0,0,0) and
            // (10,0,0) and p at (9,0,0), p1 is (0,0,0); the same rule picks p2 on pipe.
            if (p.DistanceTo(s2) > p.DistanceTo(s1))
               p1 = s2;

            var e1 = CurveUtils.GetEndPoint(c2, 0);
            var e2 = CurveUtils.GetEndPoint(c2, 1);

            var p2 = e1;
            if (p.DistanceTo(e2) > p.DistanceTo(e1))
               p2 = e2;

            var ipr = RemoveInsertPipeHolder(pipe2Remove);
            if (ipr != null)
            {
               // The new main pipe uses pipe2Remove's type. The kept pipe is resized so both carry
               // the same diameter before pipe2Remove is deleted.
               ipr.AddPipe(p2, p1, diameter, pipe2Remove.PipeType, InserPipeType.MainPipe);
               pipe.SetDiameter(diameter);
               pipe2Remove.DeleteElement();
               _docH.Doc.RegenerateWithRefreshActiveView();
            }

            return ipr != null;
         }
         catch (Exception ex) { }

         return false;
      }

      /// <summary>
      /// Asks each item line in order and returns the first range it reports for the pipe. Returns
      /// null when none does or when an exception occurs.
      /// </summary>
      private InsertDataItemRange RemoveInsertPipeHolder(Pipe pipe2Remove)
      {
         try
         {
            foreach (var item in Items)
            {
               var item1 = item.RemoveInsertPipeHolder(pipe2Remove);
               if (item1 != null)
                  return item1;
            }
         }
         catch (Exception ex) { }

         return null;
      }

   }
}
