/*
 * Finds invisible points and adjustable spud fittings in a sprinkler system tree, checks whether a
 * pipe has enough spud or invisible pipes at each end, and gathers and reports the elements that
 * cause common connection errors. The two tree searches go depth-first through Childs and return
 * the first node whose nearest parent distribution pipe has the given id. AddCommonErrorElements
 * uses the document held in _docH and passes offending owners to AddCommonErrorElement.
 * ShowCommonErrorMessage later reads _commonErrorMessage and _commonErrorElements to inform the
 * user and select those elements. The class also exposes its library location, serialization name,
 * document container and default configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System.Windows.Forms;
using MideLix.ElementExtentions;
using MideLix.Geometry;
using MideLix.MepUtils;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using Ac.Mui;
using System.Drawing;
using System.Xml.Serialization;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.Extentions.MEP;
using MideLix.Revit.Extentions.Common.Interfaces;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using MideLix.ElementUtils;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        public static System.Drawing.Color Error_Color = System.Drawing.Color.Red;

        public static System.Drawing.Color Good_Color = System.Drawing.Color.White;

        /// <summary>
        /// Pre-order search: a node is tested before its children, and the first child subtree that
        /// yields a match ends the loop. A null parent pipe makes the id comparison false rather
        /// than throwing. An exception in one call is swallowed and gives null, so a failing child
        /// subtree is skipped and its siblings are still searched.
        /// </summary>
        internal static SystemTreeElement FindNearestInvisiblePoint(SystemTreeElement systemTreeElement, int mainPipeId)
        {
            try
            {
                if (systemTreeElement.InvisiblePoint)
                {
                    if (FindNearestParentDistributionPipe(systemTreeElement)?.Id.IntOrLong() == mainPipeId)
                    {
                        return systemTreeElement;
                    }
                }

                if (!systemTreeElement.Childs.IsNullOrEmptyIList())
                {
                    foreach (SystemTreeElement item in systemTreeElement.Childs)
                    {
                        SystemTreeElement matchedElement = FindNearestInvisiblePoint(item, mainPipeId);
                        if (matchedElement != null) return matchedElement;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Same depth-first search as FindNearestInvisiblePoint, but a node also matches when it is
        /// an adjustable spud. The invisible-point test runs first, then the spud test. Both use
        /// the same main pipe id rule.
        /// </summary>
        internal static SystemTreeElement FindNearestSpudOrInvisiblePoint(SystemTreeElement systemTreeElement, int mainPipeId)
        {
            try
            {
                if (systemTreeElement.InvisiblePoint)
                {
                    if (FindNearestParentDistributionPipe(systemTreeElement)?.Id.IntOrLong() == mainPipeId)
                    {
                        return systemTreeElement;
                    }
                }


                if (MideLix.ElementUtils.PartTypeUtils.GetPartType(systemTreeElement.Element) == PartType.SpudAdjustable)
                {
                    if (FindNearestParentDistributionPipe(systemTreeElement)?.Id.IntOrLong() == mainPipeId)
                    {
                        return systemTreeElement;
                    }
                }

                if (!systemTreeElement.Childs.IsNullOrEmptyIList())
                {
                    foreach (SystemTreeElement item in systemTreeElement.Childs)
                    {
                        SystemTreeElement matchedElement = FindNearestSpudOrInvisiblePoint(item, mainPipeId);
                        if (matchedElement != null) return matchedElement;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Returns true only when the start end and the end end of the pipe each lead, through
        /// ProceedConnectedElements, to at least two spud-or-invisible pipes.
        /// </summary>
        bool IsRangePipesOnBothEnds(Pipe pipe)
        {
            Line line = LocationUtils.GetLocationCurveCurve(pipe) as Line;
            List<Element> connectedElements = ConnectorUtils.GetConnectedElements(pipe);
            // Piping systems also appear among connected elements, so they are removed to leave
            // only physical neighbours.
            connectedElements.RemoveAll(x => x is PipingSystem);
            // A pipe with fewer than two neighbours cannot have pipes at both ends. Example: a
            // dead-end pipe with one fitting returns false here.
            if (connectedElements.Count < 2)
            {
                return false;
            }

            // Picks the connector on the neighbours that lies closest to the pipe's start point.
            // This is the entry for walking the start side.
            Connector connector = ConnectorUtils.GetConnectorNearest(connectedElements, CurveUtils.GetEndPoint(line, 0));
            List<Pipe> pipeInonnectors = new List<Pipe>();
            List<Pipe> spudOrInvisiblePipes = new List<Pipe>();
            bool haveSpudPipes = false;
            bool haveInvisiblePipes = false;
            ProceedConnectedElements(connector, ref pipeInonnectors, ref haveSpudPipes, ref spudOrInvisiblePipes, ref haveInvisiblePipes);

            // Same walk for the other end, collected into separate lists so the two sides are
            // counted independently.
            Connector connector1 = ConnectorUtils.GetConnectorNearest(connectedElements, CurveUtils.GetEndPoint(line, 1));
            List<Pipe> pipeInonnectors1 = new List<Pipe>();
            List<Pipe> spudOrInvisiblePipes1 = new List<Pipe>();
            bool haveSpudPipes1 = false;
            bool haveInvisiblePipes1 = false;
            ProceedConnectedElements(connector1, ref pipeInonnectors1, ref haveSpudPipes1, ref spudOrInvisiblePipes1, ref haveInvisiblePipes1);
            // Example: two spud-or-invisible pipes at the start and only one at the end gives
            // false.
            if (spudOrInvisiblePipes.Count < 2 || spudOrInvisiblePipes1.Count < 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each suspect point, looks up the connectors at that point in _docH.Doc. If any of
        /// them has no connected connector of the given kind, every owner at that point is reported
        /// through AddCommonErrorElement, and the point is added to qualifyedPoints.
        /// qualifyedPoints is created when null, and ref passes the new list back to the caller. An
        /// exception stops the loop silently but keeps whatever was already added.
        /// </summary>
        private void AddCommonErrorElements(ref List<XYZ> wrongPoints, ref List<XYZ> qualifyedPoints)
        {
            try
            {
                if (qualifyedPoints == null) qualifyedPoints = new List<XYZ>();
                foreach (XYZ item in wrongPoints)
                {
                    List<Connector> connectorsAtPoint = ConnectorUtils.GetConnectorsAtPoint(_docH.Doc, item);
                    if (connectorsAtPoint != null && connectorsAtPoint.Count > 0)
                    {
                        bool hasUnconnectedConnector = false;
                        foreach (Connector item2 in connectorsAtPoint)
                        {
                            List<Connector> list = ConnectorUtils.GetConnectedConnector(item2, typeof(PipingSystem));
                            if (list == null || list.Count == 0)
                            {
                                hasUnconnectedConnector = true;
                                break;
                            }
                        }

                        if (hasUnconnectedConnector)
                        {
                            foreach (Connector item3 in connectorsAtPoint)
                            {
                                AddCommonErrorElement(item3.Owner);
                            }

                            // The point is added through PointUtils.CloneXYZ and not as the
                            // original item reference.
                            qualifyedPoints.Add(PointUtils.CloneXYZ(item));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pairs connectors of the two elements whose origins are less than 0.001 internal units
        /// apart, then asks FittingUtils for a transition fitting between them. Any exception
        /// yields null.
        /// </summary>
        public static FamilyInstance ConnectElements(Element element1, Element element2)
        {
            try
            {
                Connector connector = null;
                Connector connector2 = null;
                List<Connector> list = ConnectorUtils.GetConnectors(element1);
                foreach (Connector item in ConnectorUtils.GetConnectors(element2))
                {
                    List<Connector> list2 = (from item1 in list
                                             where item.Origin.DistanceTo(item1.Origin) < 0.001
                                             select item1).ToList();
                    // Later matches overwrite earlier ones. The pair used is the last connector of
                    // element2 that has a match, with the first element1 connector near it.
                    if (list2.Count > 0)
                    {
                        connector = list2[0];
                        connector2 = item;
                    }
                }

                return FittingUtils.NewTransitionFitting(element1.Document, connector, connector2);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Unless onlyShowElements is set, shows _commonErrorMessage when it is non-empty, and
        /// otherwise the localized default text. Afterwards it shows and selects any collected
        /// error elements. Exceptions are swallowed, so failing to display never stops the caller.
        /// </summary>
        private void ShowCommonErrorMessage(bool onlyShowElements = false, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Hand)
        {
            try
            {
                if (!onlyShowElements)
                {
                    string text = Localization.GetString("messageErrorChangingDiameter", "Error changing diameter.");
                    if (!string.IsNullOrEmpty(_commonErrorMessage))
                    {
                        text = _commonErrorMessage;
                    }
                    MessageBoxUtilities.ShowMessage1(text, messageBoxIcon, true, false);
                }
                if (_commonErrorElements != null && _commonErrorElements.Count > 0)
                {
                    ViewUtils.ShowAndSelectElements(_commonErrorElements);
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetLibraryLocation()
        {
            return _libraryLocation;
        }

        public string GetSerializationName()
        {
            return _serializationName;
        }

        /// <summary>
        /// AddCommonErrorElements reads its document from this container, so it must be set before
        /// errors are collected.
        /// </summary>
        public DocumentContainer DocH { get => _docH; set => _docH = value; }
        public IDefaultConfigurationControler DefaultConfiguration { get => _defaultConfigurationControler; set => _defaultConfigurationControler = value; }
    }
}
