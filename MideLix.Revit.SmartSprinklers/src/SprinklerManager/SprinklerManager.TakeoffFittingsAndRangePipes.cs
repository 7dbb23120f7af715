/*
 * Connects sprinkler heads to range pipes inside one Revit transaction, and places takeoff
 * fittings where branch pipes meet a main pipe. ConnectSprinklers2RangePipes gathers target lines
 * in one of two ways: from a single chosen pipe, or by walking the pipe system from its end
 * connector and merging the pipe lines. It then connects each sprinkler and rolls back on the
 * first failure. The takeoff helpers pick a main pipe, either from the pipes meeting at a point or
 * from a perpendicular spud fitting. They check each pipe type's preferred junction type and
 * create fittings through FittingUtils. Most helpers catch every exception and report false or
 * null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ac.AppApi.Files;
using Ac.Mui;
using Ac.Mui.Settings.Data;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.MEP;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Utilities;
using Document = Autodesk.Revit.DB.Document;



namespace MideLix.Revit.SmartSprinklers.SprinklerManager {
    public partial class SprinklerManager : IMulticonfigurationController {

        private static bool TryAddTakeoffFitting(Document document, ref FamilyInstance fi, List<Connector> conns) {
            try {
                // Flattens each connector into one record: its owning pipe (null for non-pipe
                // owners), that pipe's UniqueId ("" when absent), the preferred junction type (Tap
                // when there is no pipe), the connected pipe-system connectors, and their count
                // (-1 when none are returned).
                var aux1 = conns.Select(item => new {
                    item,
                    owner = item.Owner as Pipe
                }).Select(b => new {
                    b,
                    ownerUid = b?.owner==null?"":b.owner.UniqueId
                }).Select(b=>new{
                    b,
                    jt = b.b.owner == null ? JunctionType.Tap : MepCurveUtils.GetPreferredJunctionType(b.b.owner.PipeType)
                }).Select(b=> new {
                    b,
                    cc = ConnectorUtils.GetConnectedConnector(b.b.b.item,typeof(PipeSystemType))
                }).Select(b => new {
                    b,
                    ccCount = b.cc==null?-1:b.cc.Count
                }).Select(b => new {
                    jt = b.b.b.jt,
                    cc = b.b.cc,
                    ccCount = b.ccCount,
                    owner = b.b.b.b.b.owner,
                    ownerUid = b.b.b.b.ownerUid,
                    item = b.b.b.b.b.item
                })
                    .ToList();

                // Keeps only tap-junction connectors that have nothing connected to them.
                var aux2 = aux1
                    .Where(item => item.jt == JunctionType.Tap && item.ccCount == 0).ToList();

                if (aux2.Count == 1) {
                    var conn = aux2[0].item;

                    var l = aux1.Where(item => item.jt == JunctionType.Tee).Select(item => new { item, uid = item.ownerUid }).Select(b => b.uid).Distinct().ToList();
                }
            } catch (Exception e) {

            }
            return false;
        }

        private static bool NewTakeoffFitting(Document document, ref FamilyInstance fi, List<Connector> conns) {
            // Only the first connector is used. This overload has no catch, so an empty list
            // throws here.
            return NewTakeoffFitting(document, ref fi, conns[0]);
        }

        /// <summary>
        /// Takes the main pipe to be the other pipe whose geometry contains the connector origin.
        /// The result reports whether fi is non-null afterwards, so a value already held in fi also
        /// counts. If the connector's owner is not a pipe, the exception is swallowed.
        /// </summary>
        private static bool NewTakeoffFitting(Document document, ref FamilyInstance fi, Connector conn) {
            try {
                List<Element> elements = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(document, conn.Origin).OfClass(typeof(Pipe)).ToList();
                // Exactly two pipes must meet at the origin: the branch that owns conn and one
                // candidate main pipe.
                if (elements.Count == 2) {
                    
                    Pipe c = conn.Owner as Pipe;
                    Pipe mainPipe = null;
                    foreach (Element el in elements) {
                        if (el.UniqueId != c.UniqueId) {
                            mainPipe = el as Pipe;
                            break;
                        }
                    }

                    if (mainPipe != null) {
                        fi = FittingUtils.NewTakeoffFitting(conn, mainPipe);
                    }
                }
            } catch (Exception e) {

            }
            return fi != null;
        }

        /// <summary>
        /// Creates a takeoff on the main pipe for every connector found at the point. Returns an
        /// empty list when no Tee-preferring main pipe is found, and null if anything throws, for
        /// example when no connector lies at the point.
        /// </summary>
        private static List<FamilyInstance> NewTakeoffFittings(Document document, XYZ point, ref Pipe mainPipe) {
            try {
                List<FamilyInstance> retLs = new List<FamilyInstance>();


                List<Connector> conns = ConnectorUtils.GetConnectorsAtPoint(document, point);
                List<Element> elements = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(document, conns[0].Origin).OfClass(typeof(Pipe)).ToList();
                foreach (Element el in elements) {
                    // A pipe that owns none of the connectors at the point runs through it and
                    // becomes the main pipe. If several qualify, the last one wins. If none
                    // qualify, mainPipe keeps the value passed in.
                    var conns4 = conns.Select(item => new { item, uid = item.Owner == null ? "" : item.Owner.UniqueId }).Where(b=> b.uid == el.UniqueId)
                        .Select(item => item.item).ToList();
                    if(conns4.Count == 0) mainPipe = el as Pipe;
                }
                
                if (mainPipe != null && MepCurveUtils.GetPreferredJunctionType(mainPipe.PipeType) == JunctionType.Tee) {
                    foreach (Connector con in conns) {
                        FamilyInstance  fi =   FittingUtils.NewTakeoffFitting(con, mainPipe);
                        if(fi != null) retLs.Add(fi);
                    }
                }

                return retLs;
                
            } catch (Exception e) {

            }
            return null;
        }

        /// <summary>
        /// Decides which pipe is the main pipe by looking for a perpendicular spud fitting attached
        /// to one of the connectors. It then adds takeoffs from the remaining connectors onto that
        /// pipe.
        /// </summary>
        private static bool ProceedTap(ref FamilyInstance familyInstance, List<Connector> conns, Pipe pMain = null, bool checkSecondPipeForTap = true) {
            try {
                var pipes2 = new List<Connector>();


                foreach (Connector conn in conns) {
                    Pipe p = conn.Owner as Pipe;
                    // Any connector not owned by a pipe aborts the whole operation.
                    if (p == null)
                        return false;
                    if (checkSecondPipeForTap && (MepCurveUtils.GetPreferredJunctionType(p.PipeType) != JunctionType.Tee))
                        return false;

                    bool isPipeMain = false;

                    foreach (Connector conAux in conn.AllRefs) {
                        try {
                            FamilyInstance familyInstnce = conAux.Owner as FamilyInstance;
                            if (familyInstnce != null) {
                                MechanicalFitting mf = familyInstnce.MEPModel as MechanicalFitting;
                                // A spud attached to this connector marks its pipe as the main
                                // pipe. A spud on a second, different pipe makes the layout
                                // ambiguous, so the method gives up.
                                if (mf != null && mf.PartType == PartType.SpudPerpendicular) {
                                    if (pMain == null) {
                                        pMain = p;
                                        // isPipeMain is set only when pMain was found here. If
                                        // pMain was passed in and matches p, the connector still
                                        // goes to pipes2.
                                        isPipeMain = true;
                                    }
                                    else if (p.UniqueId != pMain.UniqueId)
                                        return false;

                                    continue;
                                }
                            }
                        } catch {
                        }
                    }

                    if (!isPipeMain)
                        pipes2.Add(conn);
                }

                if (pMain == null) return false;
                // The main pipe must prefer tap junctions before takeoffs are added to it.
                if (MepCurveUtils.GetPreferredJunctionType(pMain.PipeType) != JunctionType.Tap) return false;

                if (pipes2.Count > 0) {
                    foreach (Connector conAux in pipes2) {
                        // familyInstance ends up holding the last fitting created. The method
                        // returns true once any connector remains, whether or not the calls
                        // produced fittings.
                        familyInstance = FittingUtils.NewTakeoffFitting(conAux, pMain);
                    }

                    return true;
                }
            }
            catch (Exception e) {
            }

            return false;
        }

        /// <summary>
        /// Sorts an element into the pipe list or the family instance list. A null element, or one
        /// of another type, is added to neither. Both lists must be non-null.
        /// </summary>
        public static void QualifyElement(Element element, ref List<FamilyInstance> fiList, ref List<Pipe> pipeList) {

            Pipe p = element as Pipe;
            if (p != null) {
                pipeList.Add(p);
            }

            FamilyInstance fi = element as FamilyInstance;
            if (fi != null) {
                fiList.Add(fi);
            }
        }

        public Autodesk.Revit.UI.Result ConnectSprinklers2RangePipes(string transactionGroupName, bool justSelected, bool defaultConfiguration) {
            // Without the stored schema, the user is told which menu command is needed and nothing
            // is changed.
            if (GetOrCreateSchema(_docH.Doc, false) == null) {
                UtilitiesSS.ShowMessage("message019", new[] { Ac.Mui.Localization.GetString("menuItemInsertPipes") }, true);
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            Pipe pMain = null;
            List<SpatialElement> selectedSprinklerRooms = null;

            // pMain may be filled here, but it is replaced by the pipe picked below.
            var alSelectedElements = GetSelectedSprinklerData(ref selectedSprinklerRooms, ref pMain, false);



            if (alSelectedElements == null) return Autodesk.Revit.UI.Result.Cancelled;

            Connector endPipeConnector = null;
            SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
            // Clears the selection first, then obtains the target pipe together with the connector
            // at its end.
            pMain = MepCurveUtils.GetPipe(_docH.Doc, ref endPipeConnector);
            if (pMain == null) return Autodesk.Revit.UI.Result.Cancelled;

            // Unless only the picked pipe is used, it must carry the range-pipe flag.
            if (!justSelected && !IsRangePipe(pMain)) {
                UtilitiesSS.ShowMessage("message014", true);
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            var lines = new List<Line>();
            if (justSelected) {
                Line line = LocationUtils.GetLocationCurveCurve(pMain) as Line;
                // The line is cloned, so later work uses its own copy of the pipe's location.
                if (line != null) lines.Add(line.Clone() as Line);
            } else {
                if (endPipeConnector == null) return Autodesk.Revit.UI.Result.Cancelled;
                var pt = endPipeConnector.Origin;
                SystemManager balancer = new SystemManager();
                balancer.ElementValidationHandler += balancer_ValidationEventHandler;

                // Walks the system tree from the end connector, then gathers every element in it.
                // Only pipes with straight location lines are kept for connecting sprinklers.
                SystemTreeElement systemElements = balancer.BuildLineTree(pMain, endPipeConnector, false, false);
                List<ElementInfoCS> elements = new List<ElementInfoCS>();
                systemElements.CollectElements(ref elements);

                var plineLs = elements.Select(ei => new {ei, pipe1 = ei.Element as Pipe})
                    .Select(b=> new {b, line = b.pipe1 == null? null : LocationUtils.GetLocationCurveCurve(b.pipe1) as Line})
                    .Where(b=> b.b.pipe1!=null && b.line!=null).Select(b=> new {b.b.pipe1, b.line}).ToList();
                
                if (plineLs.Count == 0) return Autodesk.Revit.UI.Result.Cancelled;
                for (int i = 0; i < plineLs.Count; i++) {
                    lines.Add(plineLs[i].line);
                }

                // Merges the collected segments. A null result cancels before any transaction
                // starts.
                lines = CurveArrayUtils.ConsolidateLines(_docH.Doc.Application, lines);

                if (lines == null) return Autodesk.Revit.UI.Result.Cancelled;
            }

            Transaction transaction = new Transaction(_docH.Doc);
            transaction.Start(transactionGroupName);

            // With nothing preselected, the user picks sprinklers one at a time. The loop stops
            // when picking returns null or when a connection fails.
            if (alSelectedElements == null || alSelectedElements.Count == 0) {
                FamilyInstance sprinkler;
                do {
                    sprinkler = GetSprinklerFromRvt();
                    if (sprinkler == null) break;
                } while (ConnectSprinkler(sprinkler, lines, true, null, defaultConfiguration));

                // A non-null sprinkler here means the loop ended on a failed connection, so every
                // change is rolled back.
                if (sprinkler != null) {
                    transaction.RollBack();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }

            foreach (Element sprinklerElement in alSelectedElements) {
                FamilyInstance sprinkler = sprinklerElement as FamilyInstance;
                // The first element that is not a family instance stops processing. Sprinklers
                // already connected are kept and committed.
                if (sprinkler == null) break;
                // One failed connection rolls back the whole transaction, including earlier
                // successes.
                if (!ConnectSprinkler(sprinkler, lines, true, null, defaultConfiguration)) {
                    transaction.RollBack();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }

            transaction.Commit();

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Reads the range-pipe boolean parameter. A null pipe, or any exception while reading it,
        /// gives false.
        /// </summary>
        public static bool IsRangePipe(Pipe pipe) {
            try {
                if (pipe == null) return false;
                return pipe.GetParameterValueAsBooleanNotNullable( GlobalConstantsSS.RangePipe_ParameterName);
            }
            catch (Exception e) {
            }

            return false;
        }
    }
}
