/*
 * Reworks a pipe distribution so that branch pipes tapping a main pipe from both sides join it
 * through takeoff fittings. ProceedDistribution walks the system tree depth first. At a pipe whose
 * matching subtree entries pass HaveChildsDf, it checks where the branches lie along the pipe's
 * axis relative to the parent point. If they lie on both sides, it disconnects the pipe's end
 * elements, stretches the perpendicular branch pipes onto the axis and adds a takeoff at each
 * meeting point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.StorageClasses;
using MideLix.Revit.Extentions.MEP;
using MideLix.Revit.Extentions.UI;
using MideLix.Revit.SmartSprinklers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
 
namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Returns true only when this element and every descendant finished without an exception;
        /// a false result is passed straight up through all callers.
        /// </summary>
        private bool ProceedDistribution(ref CompleteSystemElementsWalker.SystemTreeElement systemTreeElement, ref List<CompleteSystemElementsWalker.SystemTreeElement> fullRoot)
        {
            try
            {
                if (systemTreeElement.Element is Pipe p)
                {
                    var childTree = new List<CompleteSystemElementsWalker.SystemTreeElement>();
                    systemTreeElement.CollectElements(ref childTree);
                    var rootUid = systemTreeElement.Element.GetElementUniqueId();
                    // Only the unique-id match with this pipe and HaveChildsDf decide which
                    // subtree entries are kept.
                    var fittings = (from item in childTree
                                    let uid = item.Element.GetElementUniqueId()
                                    let ai = item.SystemTreeElementAdditionalInfo
                                    let ao = ai?.AdditionalObject
                                    let df = ai != null && ai.FittingType == CompleteSystemElementsWalker.FittingType.ECKE
                                    let cdf = HaveChildsDf(item)
                                    where uid == rootUid && cdf
                                    select new { uid, cdf, df, ao, ai, item })
                        .ToList();
                    if (fittings.Count > 0)
                    {
                        var c = p.GetLocationCurveCurve();
                        // An unbound copy of the location line lets points beyond the pipe's ends
                        // still be projected onto its axis.
                        var c1 = c.Clone() as Line;
                        c1.MakeUnbound();
                        // p0p, the parent's position projected onto the axis, is the origin for
                        // the direction test below.
                        XYZ p0 = GetPoint(systemTreeElement.Parent);
                        XYZ p0p = c1.GetPointProjected(p0);
                        // Collects every occurrence of this pipe in the whole tree, each with its
                        // first child's point projected onto the axis; the first and last entries
                        // give the outermost branch positions.
                        var fittingOri = (from item in fullRoot
                                          let uid = item.Element.GetElementUniqueId()
                                          let child = item.Childs == null || item.Childs.Count == 0 ? null : item.Childs[0]
                                          let sk = child == null ? -1 : child.PipeFixtureInformation.SK
                                          let point0 = GetPoint(child)
                                          let point = c1.GetPointProjected(point0)
                                          let ai = item.SystemTreeElementAdditionalInfo
                                          let ao = ai?.AdditionalObject
                                          where uid == rootUid
                                          select new { sk, point, child, ai, item })
                            .ToList();
                        var direct1 = VectorUtils.GetVector(p0p, c1.GetPointProjected(fittingOri[0].point));
                        var direct2 = VectorUtils.GetVector(p0p, c1.GetPointProjected(fittingOri[fittingOri.Count - 1].point));

                        // The angle is in radians. With p0p at x=0, a first branch at x=-2 and a
                        // last one at x=+3, the vectors are opposite (about π), so the pipe is
                        // split. With both branches at positive x the angle is 0 and nothing
                        // changes.
                        if (direct1.AngleTo(direct2) > 0.1) {
                            List<PointAndElements> connectedSk = new();
                            foreach (var item in p.DisconnectElements(CurveUtils.GetEndPoint(c, 0), CurveUtils.GetEndPoint(c, 1)))
                            {
                                // A failure on one disconnected element is caught here, so the
                                // remaining elements are still processed.
                                try
                                {
                                    if (item.IsCap()) continue;
                                    foreach (var conn in item.GetConnectedElements())
                                    {
                                        Pipe d = conn as Pipe;
                                        if (IsRangePipe(d))
                                            if (d.GetPointsTessellatedOfLocationLine() is List<XYZ> f && f.Count == 2)
                                            {
                                                XYZ g = c1.GetPointProjected(f[0]);
                                                // Both ends of a branch project to the same axis
                                                // point within 0.001 only when it runs perpendicular
                                                // to the main pipe, so g is where it meets the axis.
                                                if (g.DistanceTo(c1.GetPointProjected(f[1])) < 0.001)
                                                {
                                                    // The old fitting is removed and the model
                                                    // regenerated before stretching, so the branch end
                                                    // can move to g; regenerating again keeps the
                                                    // geometry current for the next element.
                                                    DocumentUtils.DeleteElement(item);
                                                    _docH.Doc.RegenerateDocument();
                                                    d.StrechPipe(g);
                                                    _docH.Doc.RegenerateDocument();

                                                    connectedSk.Add(new PointAndElements(g, d));
                                                }
                                            }
                                    }
                                }
                                catch(Exception ex) { }
                            }

                            // Takeoffs are created only after all disconnects are done, one at
                            // each recorded meeting point.
                            foreach (var item in connectedSk)
                            {
                                Pipe out1 = null;
                                NewTakeoffFittings(_docH.Doc, item.Point, ref out1);
                            }
                        }
                    }
                }
                // Children are processed after any changes at this level, whether or not this
                // element is a pipe.
                foreach (var child in systemTreeElement.Childs)
                {
                    // A foreach variable can't be passed by ref, so a local copy is used.
                    var d = child;
                    if (!ProceedDistribution(ref d, ref fullRoot))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {

            }
            // Reached only when an exception was thrown during this call.
            return false;
        }
    }
}
