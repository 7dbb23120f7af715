/*
 * Finds the piping system type for a contour of sprinklers and rebuilds the connection at a
 * recorded riser point. DefineContourSprinklersPipingSystemType takes the most common system type
 * among the sprinklers, falls back to a given curve's type, and stores the result in
 * ContourPipingSystemType. AddRiserData stores a riser in the shared Riser field. ProceedRiser
 * later reads that field, collects the pipes at its first point, deletes the fitting found there,
 * passes the pipes to ProceedFoundPipes1 and then has SprinklerManager.AddFittings place fittings
 * at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertDataItemRange
    {
        public PipingSystemType? DefineContourSprinklersPipingSystemType(MEPCurve? mepCurve = null)
        {
            try
            {
                List<PipingSystemType> pipingSystemTypes = new();

                // Sprinklers that are null, or whose system type parameter is not a
                // PipingSystemType, add nothing to the vote.
                foreach (InsertDataItemSprinkler insertDataItemSprinkler in ItemSprinklers)
                {
                    if (insertDataItemSprinkler?.Sprinkler != null)
                    {
                        PipingSystemType? systemType = insertDataItemSprinkler.Sprinkler
                                .GetParameterValueAsElement(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM)
                            as PipingSystemType;

                        if (systemType != null)
                            pipingSystemTypes.Add(systemType);
                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(pipingSystemTypes))
                {
                    // This is a majority vote: the types A, A, B give A. On a tie, the type seen
                    // first wins, because GroupBy keeps the order in which keys first appear and
                    // OrderByDescending is a stable sort.
                    ContourPipingSystemType = pipingSystemTypes
                        .GroupBy(x => x)
                        .OrderByDescending(x => x.Count())
                        .First().Key;
                }
                else if (mepCurve != null)
                {
                    // The curve is read only when no sprinkler gives a type.
                    PipingSystemType? typeOfCurve = mepCurve.GetParameterValueAsElement(
                        BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM) as PipingSystemType;

                    if (typeOfCurve != null)
                        ContourPipingSystemType = typeOfCurve;
                }
            }
            catch
            {
                // ignored
            }

            // When nothing is found or an exception is swallowed, the value from an earlier call
            // is returned unchanged, and it may be null.
            return ContourPipingSystemType;
        }

        public void RemoveItemPointData(XYZ pp)
        {
            // Points count as matches when they lie within 0.001 of pp, in the document's internal
            // length units.
            List<(double dist, PointData item)> pointCouples = ItemPointData
                .Select(item => ( item: item, dist: pp.DistanceTo(item.Point) ) )
                .OrderBy(b => b.dist).Where(b => b.dist < 0.001)
                .Select(b => ( b.dist, b.item )).ToList();

            // An entry is removed only when exactly one point matches, so nothing is removed when
            // none match or the match is ambiguous.
            if (pointCouples.Count() == 1)
                ItemPointData.Remove(pointCouples[0].item);
        }

        private void AddRiserData(RuleParameterSet rpsCommon, XYZ point1, XYZ point2, double diameter, PipeType pipeType, FamilyInstance? fitter = null)
        {
            RiserData riserData = new();
            riserData.ParameterSet = rpsCommon;
            riserData.Point1 = point1;
            riserData.Point2 = point2;
            riserData.Diameter = diameter;
            riserData.PipeType = pipeType;
            riserData.Fitter = fitter;

            // Only one riser is held, so each call replaces the one stored before.
            Riser = riserData;
        }

        internal void ProceedRiser()
        {
            try
            {
                if (Riser == null)
                    return;

                List<Pipe> pipes = new();

                FilteredElementCollector collector = DocH.Doc.GetFilteredElementCollectorByPointContains(Riser.Point1);
                collector.OfClass(typeof(Pipe));

                // Pipes found at Riser.Point1 are collected directly.
                foreach (Element element in collector)
                {
                    Pipe? pipe = element as Pipe;

                    if (pipe != null)
                        pipes.Add(pipe);
                }

                FilteredElementCollector collector2 = DocH.Doc.GetFilteredElementCollectorByPointContains(Riser.Point1);
                collector2.OfCategory(BuiltInCategory.OST_PipeFitting);

                foreach (Element element2 in collector2)
                {
                    FamilyInstance? fitting = element2 as FamilyInstance;

                    if (fitting != null)
                    {
                        // When several fittings are found, Fitter ends up as the last one, while
                        // pipes are collected from all of them.
                        Riser.Fitter = fitting;

                        List<Connector> connectors = fitting.GetConnectors();

                        foreach (Connector connector in connectors)
                        {
                            List<Element> connectedElements = connector.GetConnectedElements();

                            // Only connectors joined to exactly one element add a pipe.
                            if (connectedElements != null && connectedElements.Count == 1)
                            {
                                Pipe? pipe = connectedElements[0] as Pipe;

                                if (pipe != null)
                                    pipes.Add(pipe);
                            }
                        }
                    }
                }

                if (Riser.Fitter != null)
                {
                    // The pipes joined to the fitting are read from its connectors before it is
                    // deleted, because those connectors are gone once the fitting is removed.
                    DeleteFitting(Riser.Fitter);
                }

                ProceedFoundPipes1(Riser.ParameterSet, Riser.Point1, pipes);

                FamilyInstance? finalFitting = null;

                // After ProceedFoundPipes1 has handled the pipes, fittings are placed again at the
                // same riser point.
                SprinklerManager.AddFittings(DocH.Doc, Riser.Point1, ref finalFitting, null, false, false, true);
            }
            catch (Exception e)
            {
            }
        }
    }
}
