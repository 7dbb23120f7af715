using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using SystemTreeElement = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager
    {
        /// <summary>
        /// Forwards to UpdateRange1. When no end point is given, the root connector nearest the
        /// parent's point is used instead.
        /// </summary>
        private Result UpdateRange2(Dictionary<int, double> standarRange, RuleParameterSet rpsCommon, double diameterP,
            PipeType rangePipeType, double diameter, XYZ endPoint, SystemTreeElement root, bool showProgress,
            bool byRootPipeType, UpdateRangeData updateRangeData, int missedPoints)
        {
            // Requires root.Parent to be set whenever endPoint is null.
            endPoint ??= root.Element.GetConnectorNearest(GetPoint(root.Parent)).Origin;
            return UpdateRange1(standarRange, rpsCommon, diameterP, rangePipeType, endPoint, root, showProgress, byRootPipeType);
        }

        /// <summary>
        /// Marks the element as a common error and also writes the message to the table log with
        /// that single element attached.
        /// </summary>
        private void AddUnprocessedArea(Element element, string message)
        {
            AddCommonErrorElement(element);
            LoggerByDataTable.WriteLine(message, new List<Element> { element });
        }
    }
}
