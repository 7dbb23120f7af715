/*
 * Places a pipe fitting where connectors meet at a given point, picking the fitting kind from how
 * many connectors are found there and how the owning elements relate. The document overload tries
 * a tap via ProceedTap first, then branches on count: a tee for three, a cross for four, a
 * transition, elbow or takeoff for two, and a takeoff or junction rebuild for one.
 * AddCrossFittingForJunction, AnalyseJunctionForFittingChange and the sprinkler-adaptor helper
 * serve that overload. The pipe overload repeats most of the branching with the pipe type's
 * preferred junction and regenerates after each fitting. Both overloads swallow every exception,
 * so the caller learns the outcome only through fi.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common;
using MideLix.MepUtils.StorageClasses;
using MideLix.ElementUtils;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using MideLix.Revit.Extentions.Common.Interfaces;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {        
        /// <summary>
        /// Places a fitting at pdPoint and returns it in fi. When
        /// collectInfoForRoutingPreferenceChange is true, a sprinkler-to-pipe joint that needs the
        /// adaptor is not built here; its pipe and connectors go into
        /// infoForRoutingPreferenceChange for later handling. When regenarate is false, the caller
        /// must regenerate the document itself.
        /// </summary>
        public static void AddFittings(Document document, XYZ pdPoint, ref FamilyInstance fi, ref ConnectorsAndPipeForPipeTypeRoutingPreferenceChange infoForRoutingPreferenceChange,
            JunctionType? preferedJunctionType = null, bool secondarySprinklers = false, bool collectInfoForRoutingPreferenceChange = false, bool regenarate = true)
        {
            // Any exception is caught and dropped, so fi may hold a fitting created before the
            // failure, or null.
            try
            {
                // Resetting fi first means the caller gets null on every path that creates
                // nothing, including an early exception.
                fi = null;

                List<Connector> conns = ConnectorUtils.GetConnectorsAtPoint(document, pdPoint);

                if (conns != null)
                {
                    //if one is TAP
                    if (ProceedTap(ref fi, conns, null))
                    {
                        // Tap handling ends the method here, so none of the count-based branches
                        // below run once ProceedTap reports success.
                        if(regenarate)
                        	DocumentRefreshUtils.RegenerateDocument(document);

                        return;
                    }
                    if (conns.Count == 3)
                    {
                        fi = FittingUtils.NewTeeFitting(document, conns [0], conns [1], conns [2]);
                    }
                    else if (conns.Count == 4)
                    {
                        // Four connectors become a cross, or null plus a logged message if no two
                        // pairs of owners are collinear.
                        fi = AddCrossFittingForJunction(document, preferedJunctionType, conns);
                    }
                    else if (conns.Count == 2)
                    {
                        var families = new List<FamilyInstance>();
                        var pipes = new List<Pipe>();
                        // Each connector's owner is sorted into the family or pipe list; the
                        // branches below depend on the resulting counts, such as one of each or
                        // two pipes.
                        QualifyElement(conns [0].Owner, ref families, ref pipes);
                        QualifyElement(conns [1].Owner, ref families, ref pipes);
                        if (families.Count == 1 && pipes.Count == 1)
                        {
                            bool isDifferent = false;
                            var transitionSymbol = pipes [0].GetTransition4RoundPipe(ref isDifferent);

                            // A null transition symbol together with isDifferent joins the two
                            // connectors directly and returns without a fitting and without
                            // regenerating.
                            if ((transitionSymbol == null) && isDifferent)
                            {
                                conns [0].ConnectTo(conns [1]);
                                return;
                            }

                            // The adaptor path is taken only for a sprinkler family, when the
                            // adaptor symbol is configured and the pipe type's transition symbol
                            // is not already that adaptor; otherwise an ordinary transition is
                            // created.
                            if ((families [0].Category.Id.IntOrLong() == (int)BuiltInCategory.OST_Sprinklers)
                                && (GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol != null)
                                && (transitionSymbol.UniqueId != GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol.UniqueId))
                            {
                                if (collectInfoForRoutingPreferenceChange)
                                {
                                    // In collect mode fi stays null, so the regeneration at the
                                    // end is skipped as well.
                                    infoForRoutingPreferenceChange = new ConnectorsAndPipeForPipeTypeRoutingPreferenceChange(pipes[0], conns);
                                }
                                else
                                {
                                    // Creates the adaptor as a transition by briefly changing the
                                    // pipe type's routing preferences; see the helper below.
                                    fi = AddSprinklerHeadAdapterByTemporaryChangingPipeTypeRoutingPreference(document, conns, pipes[0]);
                                }
                            }
                            else
                            {
                                fi = FittingUtils.NewTransitionFitting(document, conns [0], conns [1]);
                            }
                        }
                        else if (pipes.Count == 2)
                        {
                            var c1 = pipes[0].GetLocationCurveCurve();
                            var c2 = pipes[1].GetLocationCurveCurve();
                            var v1 = c1.GetVectorOfCurve();
                            var v2 = c2.GetVectorOfCurve();
                            // AngleTo yields an angle between 0 and π. A value within 0.01 rad of
                            // π/2 counts as perpendicular; for example, 1.565 is 0.0058 away and
                            // takes the elbow branch.
                            var radian = v1.AngleTo(v2);
                            if ((Math.Abs(Math.PI / 2 - radian) < 0.01))
                            {
                                // For a right-angle joint a takeoff is tried first; an elbow is
                                // created only if that attempt reports failure.
                                if (!TryAddTakeoffFitting(document, ref fi, conns))
                                    fi = FittingUtils.NewElbowFitting(document, conns [0], conns [1]);
                            }
                            else
                            {                                
                                var value1 = pipes[0].GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                var value2 = pipes[1].GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);

                                // A transition is built only for pipes whose directions are within
                                // 0.001 rad and whose diameters differ by more than 0.001; any
                                // other angle leaves fi null.
                                if ((Math.Abs(radian) < 0.001) && (Math.Abs(value1 - value2) > 0.001))
                                {
                                    bool isDifferent = false;
                                    // Each pipe is checked in turn. The first whose transition
                                    // lookup is null while isDifferent is set gets its connector
                                    // joined straight to the other, and the method returns without
                                    // a fitting.
                                    if (((conns[0].Owner as Pipe).GetTransition4RoundPipe(ref isDifferent) == null) && isDifferent)
                                    {
                                        conns[0].ConnectTo(conns[1]);
                                        return;
                                    }
                                    isDifferent = false;
                                    if (((conns[1].Owner as Pipe).GetTransition4RoundPipe(ref isDifferent) == null) && isDifferent)
                                    {
                                        conns[1].ConnectTo(conns[0]);
                                        return;
                                    }

                                    fi = FittingUtils.NewTransitionFitting(document, conns[0], conns[1]);
                                }
                            }
                        }
                    }
                    else if (conns.Count == 1)
                    {
                        // With a single connector a takeoff comes first. The surrounding fitting
                        // is rebuilt only in secondary-sprinkler mode and only while this
                        // connector is still unconnected.
                        if (!NewTakeoffFitting(document, ref fi, conns) && secondarySprinklers && !conns[0].IsConnected)
                        {
                            fi = AnalyseJunctionForFittingChange(document, conns[0], preferedJunctionType);
                        }
                    }

                    // Regeneration runs only when a fitting was actually created, so direct
                    // connector joins and collect mode skip it.
                    if((fi != null) && regenarate)
                        DocumentRefreshUtils.RegenerateDocument(document);
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Returns a cross for four connectors only if the owners split into two collinear pairs;
        /// the pairings 0-1/2-3, 0-2/1-3 and 0-3/1-2 are tried in that order. Otherwise it logs the
        /// owners' ids and returns null.
        /// </summary>
        private static FamilyInstance AddCrossFittingForJunction(Document document, JunctionType? preferedJunctionType, List<Connector> conns)
        {
            FamilyInstance fi = null;
            bool isOk = false;

            if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[1].Owner) && conns[2].Owner.IsCollinearLocationCurveCurves(conns[3].Owner))
                isOk = true;
            else if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[2].Owner) && conns[1].Owner.IsCollinearLocationCurveCurves(conns[3].Owner))
                isOk = true;
            else if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[3].Owner) && conns[1].Owner.IsCollinearLocationCurveCurves(conns[2].Owner))
                isOk = true;

            if (isOk)
            {
                if (preferedJunctionType != null)
                {
                    // A caller-supplied junction type is passed through; without one, the overload
                    // without a type is used.
                    fi = FittingUtils.NewCrossFitting(document, conns [0], conns [1], conns [2], conns [3], preferedJunctionType.Value);
                }
                else
                    fi = FittingUtils.NewCrossFitting(document, conns [0], conns [1], conns [2], conns [3]);
            }
            else
            {
                // Owners are collected defensively, each under its own try, so a bad connector
                // leaves the others in the list.
                var elemsIstring = new List<Element>();
                try
                {
                    for (int i = 0; i < conns.Count; i++)
                    {
                        try
                        {
                            if(conns[i] != null && conns[i].Owner != null)
                                elemsIstring.Add(conns[i].Owner);
                        }
                        catch { }                    
                    }
                }
                catch{}

                // Builds the id list for the message, with a leading space before each id and
                // commas between them; ids 12, 34 and 56 give " 12, 34, 56".
                var strIDs = string.Empty;
                for (int i = 0; i < elemsIstring.Count; i++)
                {
                    if(elemsIstring[i] != null && elemsIstring[i].Id != null)
                        if(i != (elemsIstring.Count - 1))
                            strIDs += $" {elemsIstring[i].Id.IntOrLong()},";
                        else
                            strIDs += $" {elemsIstring[i].Id.IntOrLong()}";
                }
                
                // The elements are passed along with the localized text so the log entry can refer
                // to them.
                LoggerByDataTable.WriteLine(String.Format(Ac.Mui.Localization.GetString("messageApropriateFittingDoesNotExist"), strIDs), elemsIstring);
            }

            return fi;
        }

        /// <summary>
        /// Rebuilds the fitting at con's origin so that con becomes an extra branch: a single
        /// existing pipe fitting there is deleted and replaced by a tee or a cross that includes
        /// con. Returns null when nothing is rebuilt.
        /// </summary>
        private static FamilyInstance AnalyseJunctionForFittingChange(Document document, Connector con, JunctionType? preferedJunctionType)
        {
            FamilyInstance fi = null;
            
            var elemsAtPoint = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(document, con.Origin).ToList();

            if (!CollectionUtils.IsNullOrEmptyIList(elemsAtPoint))
            {
                var pipeFittingAtPoint = elemsAtPoint.FindAll(x => (x != null) && x.Category != null 
                        && x.Category.Id.IntOrLong() == (int)BuiltInCategory.OST_PipeFitting);
                // Proceeds only when exactly one pipe-fitting element is found at the point; zero
                // or several leave everything unchanged.
                if (pipeFittingAtPoint != null && pipeFittingAtPoint.Count == 1)
                {
                    if (pipeFittingAtPoint[0] is FamilyInstance)
                    {
                        var fittingInstance = (FamilyInstance)pipeFittingAtPoint[0];
                        var connectedMepCurvesOrCap = FittingUtils.GetConnectedMepCurvesOrCap(fittingInstance);
                        // Up to three connected curves or caps are accepted. With exactly one, the
                        // fitting is deleted below but no replacement is made, and fi stays null.
                        if (!CollectionUtils.IsNullOrEmptyIList(connectedMepCurvesOrCap) && connectedMepCurvesOrCap.Count <= 3)
                        {
                            //delete
                            fittingInstance.DeleteElement();
                            // Connected components that are family instances, such as caps, are
                            // deleted too, so that only the curves' end connectors are left to
                            // join.
                            foreach (var connectorsAndElement in connectedMepCurvesOrCap)
                            {
                                if(connectorsAndElement.Component is FamilyInstance)
                                    connectorsAndElement.Component.DeleteElement();
                            }

                            if (connectedMepCurvesOrCap.Count == 2)
                            {
                                // Two remaining curves plus con make three connectors, hence a
                                // tee.
                                fi = FittingUtils.NewTeeFitting(document, con, connectedMepCurvesOrCap[0].GetEndElementsConnector(), connectedMepCurvesOrCap[1].GetEndElementsConnector());
                            }
                            else if (connectedMepCurvesOrCap.Count == 3)
                            {
                                // Three curves plus con go through the cross helper, which may log
                                // and return null if the four do not form two collinear pairs.
                                fi = AddCrossFittingForJunction(document, preferedJunctionType, new List<Connector> {con, connectedMepCurvesOrCap[0].GetEndElementsConnector(), connectedMepCurvesOrCap[1].GetEndElementsConnector(), connectedMepCurvesOrCap[2].GetEndElementsConnector()});
                            }

                        }
                    }
                }
            }

            return fi;
        }

        /// <summary>
        /// Creates the sprinkler-head adaptor as a transition fitting by putting a rule for the
        /// adaptor symbol first in the pipe type's transition rules and restoring the earlier rule
        /// afterwards. The code relies on rule 0 of the transitions group existing.
        /// </summary>
        private static FamilyInstance AddSprinklerHeadAdapterByTemporaryChangingPipeTypeRoutingPreference(Document document, List<Connector> conns, Pipe pipe)
        {
            var currentRule = pipe.PipeType.RoutingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Transitions, 0);
            string currentDescr = currentRule.Description;
            // Criteria are copied out now because rule 0 is removed from the manager further down.
            List<RoutingCriterionBase> currentRoutingCriterion = null;
            if (currentRule.NumberOfCriteria > 0)
            {
                currentRoutingCriterion = new List<RoutingCriterionBase>();
                for (var i = 0; i < currentRule.NumberOfCriteria; i++)
                {
                    currentRoutingCriterion.Add(currentRule.GetCriterion(i));
                }
            }

            // The new rule keeps the old description and points to the adaptor symbol.
            var routingPreferenceRule = new RoutingPreferenceRule(GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol.Id, currentDescr);

            // Copying the old criteria means the adaptor rule applies under the same conditions
            // the replaced rule had.
            if (!currentRoutingCriterion.IsNullOrEmptyIList())
            {
                currentRoutingCriterion.ForEach(x =>
                {
                    routingPreferenceRule.AddCriterion(x);
                });
            }

            // Removing and then inserting at index 0 puts the adaptor rule in the first position
            // of the transitions group.
            pipe.PipeType.RoutingPreferenceManager.RemoveRule(RoutingPreferenceRuleGroupType.Transitions, 0);
            pipe.PipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Transitions, routingPreferenceRule, 0);
            FamilyInstance fi;
            // The finally block puts the original rule back at index 0 even when creating the
            // transition throws, so the pipe type is left with its earlier first rule either way.
            try
            {
                fi = FittingUtils.NewTransitionFitting(document, conns[0], conns[1]);
            }
            finally
            {
                pipe.PipeType.RoutingPreferenceManager.RemoveRule(RoutingPreferenceRuleGroupType.Transitions, 0);
                pipe.PipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Transitions, currentRule, 0);
            }

            return fi;
        }

        /// <summary>
        /// Does the same placement using the pipe's document and its type's preferred junction,
        /// with no collect mode, no sprinkler-adaptor branch and no cross type argument. Every
        /// created fitting is followed by an immediate regeneration.
        /// </summary>
        public static void AddFittings(Pipe pipe, XYZ pdPoint, ref FamilyInstance fi)
        {
            try
            {
                var document = pipe.Document;
                var preferedJunctionType = pipe.PipeType.GetPreferredJunctionType();
                fi = null;

                List<Connector> conns = ConnectorUtils.GetConnectorsAtPoint(document, pdPoint);

                if (conns != null)
                {
                    if (conns.Count == 0)
                        return;

                    // With a tap preference, every connector for which the PipingSystem lookup
                    // finds nothing gets a takeoff on pipe. fi keeps the last one created, and the
                    // method returns before any count-based branch.
                    if (preferedJunctionType == JunctionType.Tap)
                    {                    
                        foreach (var conn in conns)
                        {
                            var allConnectedByPipe = ConnectorUtils.GetConnectedConnector(conn, typeof(PipingSystem));
                            if(allConnectedByPipe == null || allConnectedByPipe.Count == 0)
                                fi = FittingUtils.NewTakeoffFitting(conn, pipe);
                        }
                        return;
                    }
                    if (conns.Count == 3)
                    {
                        fi = FittingUtils.NewTeeFitting(document, conns [0], conns [1], conns [2]);
                        DocumentRefreshUtils.RegenerateDocument(document);
                    }
                    else if (conns.Count == 4)
                    {

                        bool isOk = false;

                        // The same three collinear pairings as in AddCrossFittingForJunction; if
                        // none match, nothing is logged and fi stays null.
                        if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[1].Owner) && conns[2].Owner.IsCollinearLocationCurveCurves(conns[3].Owner))
                            isOk = true;
                        else if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[2].Owner) && conns[1].Owner.IsCollinearLocationCurveCurves(conns[3].Owner))
                            isOk = true;
                        else if (conns[0].Owner.IsCollinearLocationCurveCurves(conns[3].Owner) && conns[1].Owner.IsCollinearLocationCurveCurves(conns[2].Owner))
                            isOk = true;

                        if (isOk)
                        {
                            fi = FittingUtils.NewCrossFitting(document, conns [0], conns [1], conns [2], conns [3]);
                            DocumentRefreshUtils.RegenerateDocument(document);
                        }
                    }
                    else if (conns.Count == 2)
                    {
                        var families = new List<FamilyInstance>();
                        var pipes = new List<Pipe>();
                        QualifyElement(conns [0].Owner, ref families, ref pipes);
                        QualifyElement(conns [1].Owner, ref families, ref pipes);
                        if (families.Count == 1 && pipes.Count == 1)
                        {
                            bool isDifferent = false;
                            var transitionSymbol = pipes[0].GetTransition4RoundPipe(ref isDifferent);

                            // As in the other overload, the connectors are joined directly and the
                            // method returns without regenerating.
                            if ((transitionSymbol == null) && isDifferent)
                            {
                                conns [0].ConnectTo(conns [1]);
                                return;
                            }

                            fi = FittingUtils.NewTransitionFitting(document, conns [0], conns [1]);
                            DocumentRefreshUtils.RegenerateDocument(document);
                        }
                        else if (pipes.Count == 2)
                        {
                            Curve c1 = pipes[0].GetLocationCurveCurve();
                            Curve c2 = pipes[1].GetLocationCurveCurve();
                            var v1 = c1.GetVectorOfCurve();
                            var v2 = c2.GetVectorOfCurve();
                            var radian = v1.AngleTo(v2);
                            // Perpendicular within 0.01 rad: try a takeoff first, and build and
                            // regenerate an elbow only if that fails.
                            if ((Math.Abs(Math.PI / 2 - radian) < 0.01))
                            {
                                if (!TryAddTakeoffFitting(document, ref fi, conns))
                                {
                                    fi = FittingUtils.NewElbowFitting(document, conns [0], conns [1]);
                                    DocumentRefreshUtils.RegenerateDocument(document);
                                }
                            }
                            else
                            {                                
                                var value1 = pipes[0].GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                var value2 = pipes[1].GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);

                                // Only same-direction pipes of different diameter get a
                                // transition; opposite directions, where the angle is near π,
                                // create nothing.
                                if ((Math.Abs(radian) < 0.001) && (Math.Abs(value1 - value2) > 0.001))
                                {
                                    bool isDifferent = false;
                                    if (((conns[0].Owner as Pipe).GetTransition4RoundPipe(ref isDifferent) == null) && isDifferent)
                                    {
                                        conns[0].ConnectTo(conns[1]);
                                        return;
                                    }
                                    isDifferent = false;
                                    if (((conns[1].Owner as Pipe).GetTransition4RoundPipe(ref isDifferent) == null) && isDifferent)
                                    {
                                        conns[1].ConnectTo(conns[0]);
                                        return;
                                    }

                                    fi = FittingUtils.NewTransitionFitting(document, conns[0], conns[1]);
                                    DocumentRefreshUtils.RegenerateDocument(document);
                                }
                            }
                        }
                    }
                    else if (conns.Count == 1 && preferedJunctionType == JunctionType.Tap)
                    {
                        NewTakeoffFitting(document, ref fi, conns);
                    }
                }
            }
            catch (Exception) {}
        }
    }
}
