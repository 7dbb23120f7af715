/*
 * Rebuilds the pipe-holder set of each top-level item inside one Revit transaction. Pipes from the
 * item's ranges whose lines match are added as pairs with the larger diameter first, and pipes
 * left unmatched are added alone. Each sub-contour pipe then becomes a holder, replaces a holder
 * it covers, or has its unique id queued for deletion. DeleteOldPipeholders runs before the commit
 * and ConnectPipeholders after it, and an exception rolls back and returns false.
 */
using System;
using System.Linq;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        /// <summary>
        /// Returns true only when the item loop, DeleteOldPipeholders, Commit and
        /// ConnectPipeholders all finish without throwing.
        /// </summary>
        private bool ConsolidatePipeholders()
        {
            var t = new Transaction(_docH.Doc);
            t.Start("ConsolidatePipeholders");
            try
            {
                foreach (var item in Items)
                {
                    // Only items without a super item are rebuilt, and each gets a fresh holder
                    // container that replaces any previous one.
                    if (!item.HaveSuperItem())
                    {
                        item.InsertPipeHolders = new InsertDataPipeHoldersData();
                        // Flattens every pipe of every range into one list; the location curve is
                        // cast to Line, so endpoints, vector and diameter are read from a straight
                        // segment.
                        var lineVectors = (
                            from itemContoure in item.ItemsRanges
                            from itemPipeholder in itemContoure.ItemsPipeholders
                            let line = itemPipeholder.ItemPipe.GetLocationCurveCurve() as Line
                            let point0 = CurveUtils.GetEndPoint(line, 0)
                            let point1 = CurveUtils.GetEndPoint(line, 1)
                            let lineVector = line.GetVectorOfCurve()
                            let diameter = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(itemPipeholder.ItemPipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
                            select new
                            {
                                line,
                                lineVector,
                                diameter,
                                itemContoure,
                                itemPipeholder,
                                point0,
                                point1
                            }).ToList();

                        foreach (var ld in lineVectors)
                        {
                            var itemLine = ld.line;
                            var finded = false;
                            // Compares this line against the whole list, itself included; the
                            // UniqueId check below skips the self match.
                            var p = from pd in lineVectors where pd.line.AreLinesEqual(itemLine) select pd;

                            if (p.Count() > 0)
                            {
                                foreach (var pd in p)
                                {
                                    if (ld.itemPipeholder.ItemPipe.UniqueId != pd.itemPipeholder.ItemPipe.UniqueId)
                                    {
                                        // Diameters within 0.001 count as equal and keep the
                                        // current pipe first; otherwise the larger goes first,
                                        // e.g. 0.5 against 0.25 passes ld first, 0.25 against 0.5
                                        // passes pd first.
                                        if (Math.Abs(ld.diameter - pd.diameter) < 0.001 || ld.diameter > pd.diameter)
                                            finded = item.InsertPipeHolders.AddPipeHolder(ld.itemPipeholder.ItemPipe, pd.itemPipeholder.ItemPipe);
                                        else
                                            finded = item.InsertPipeHolders.AddPipeHolder(pd.itemPipeholder.ItemPipe, ld.itemPipeholder.ItemPipe);
                                    }
                                }
                            }
                            // finded keeps only the result of the last AddPipeHolder call, so the
                            // pipe is added alone when no pair was made or the last pairing
                            // returned false.
                            if (!finded)
                                item.InsertPipeHolders.AddPipeHolder(ld.itemPipeholder.ItemPipe);
                        }

                        if (item.SubContoures4Pipes != null)
                            foreach (var range in item.SubContoures4Pipes)
                                foreach (var pipeholder in range.ItemsPipeholders)
                                {
                                    var curve = pipeholder.ItemPipe.GetLocationCurveCurve();
                                    // Tests whether any new holder's curve satisfies IsOnCurve
                                    // against this sub-contour pipe's curve within 0.001; if one
                                    // does, the pipe is not added and its unique id is queued for
                                    // deletion.
                                    if (item.InsertPipeHolders.NewPipeHolders
                                        .Select(item => new { item, curv = item.GetLocationCurveCurve() })
                                        .Select(b => new { b, b1 = curve.IsOnCurve(b.curv, 0.001) })
                                        .Where(b => b.b1)
                                        .Select(b => b.b.item).Count() == 0)
                                    {
                                        // Reverse test, finding holders whose curve this pipe lies
                                        // on; the query is deferred, so Count and the loop each
                                        // evaluate it again.
                                        var t1 = item.InsertPipeHolders.NewPipeHolders
                                            .Select(item => new { item, curv = item.GetLocationCurveCurve() })
                                            .Select(b => new { b, b1 = b.curv.IsOnCurve(curve, 0.001) })
                                            .Where(b => b.b1)
                                            .Select(b => b.b.item);
                                        if (t1.Count() > 0)
                                        {
                                            foreach (var item1 in t1)
                                            {
                                                item.InsertPipeHolders.RemovePipeHolder(item1);
                                                item1.DeleteElement();
                                                // Only the first matching holder is removed from the
                                                // container and deleted from the model.
                                                break;
                                            }
                                            // Regenerates after the deletion, before the
                                            // sub-contour pipe is added in its place.
                                            _docH.UiApp.RegenerateWithRefreshActiveView();
                                            item.InsertPipeHolders.AddPipeHolder(pipeholder.ItemPipe);
                                        }
                                        else
                                            item.InsertPipeHolders.AddPipeHolder(pipeholder.ItemPipe);
                                    }
                                    else
                                        item.InsertPipeHolders.AddPipeholders2DeleteUid(pipeholder.ItemPipe.UniqueId);
                                }
                    }
                }
                // Called while the transaction is still open, so its document changes commit or
                // roll back together with the rebuild.
                DeleteOldPipeholders();
                t.Commit();
                // Runs after Commit, outside this transaction.
                ConnectPipeholders();
                return true;
            }
            catch (Exception)
            {
            }
            // Reached only through the catch, since the try block returns on success.
            t.RollBack();
            return false;
        }
    }
}
