/*
 * Implements ICutsPrecollector by ignoring both arguments and returning the Cuts list, which stays
 * empty unless a caller fills or replaces it.
 */
using System.Collections.Generic;
using MideLix.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using MideLix.GeometryAnalyzer.Models;

namespace MideLix.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    public class CutsPrecollectorEmpty : ICutsPrecollector
    {
        public List<CutInfo> Cuts { get; set; } = new();
        public List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, List<FaceInfo> allFacesCur)
        {
            // The stored list itself is returned, so callers that modify the result also change
            // Cuts.
            return Cuts;
        }
    }
}
