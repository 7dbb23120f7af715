/*
 * Rebuilds one main range of a sprinkler piping tree and refits its connections. Starting from a
 * root marked as main range, it collects the tree into the shared _treeElements field. It takes
 * the sprinklers' piping system type and reads the range's pipes, fittings and ordered points
 * through RangeUpdateData. It then deletes the old pipes and fittings, puts a short stub pipe on
 * each remaining fitting, and lays new pipes from the first point to endPoint with
 * InsertDataItemRange, sized from standarRange. Later passes reconnect caps, add tees, takeoffs or
 * couplings at open points, and join each stubbed fitting to the new pipes. The range's stored
 * record is updated last. GetRangePipeSplitCoefficientRecelculated mirrors a split coefficient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Common.StorageClasses;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : MideLix.Revit.Extentions.Common.Interfaces.IMulticonfigurationController
    {
        /// <summary>
        /// Returns Cancelled unless root exists, has additional info and is assigned MainRange.
        /// When standarRange is null it only resizes the existing range pipes to diameterP and
        /// succeeds. Otherwise the range is rebuilt. Succeeded is returned only from that early
        /// path or after the final record update.
        /// </summary>
        private Result UpdateRange1(Dictionary<int, double> standarRange, RuleParameterSet rpsCommon,
        double diameterP, PipeType rangePipeType, XYZ endPoint, SystemTreeElement root = null, bool showProgress = false,
        bool byRootPipeType = false)
        {
            // An exception not caught by an inner block lands in the outer catch and ends in
            // Cancelled, whatever edits were already made.
            try
            {
                if (root == null)
                    return Result.Cancelled;
                if (root.SystemTreeElementAdditionalInfo == null)
                    return Result.Cancelled;
                if (root.SystemTreeElementAdditionalInfo.PipeAssignedType !=
                    PipeAssignedType.MainRange)
                    return Result.Cancelled;
                // The override reads the root's pipe type through an "as Pipe" cast. If the root
                // element is not a Pipe, the cast gives null, the access throws, and the method
                // returns Cancelled through the outer catch.
                if (byRootPipeType)
                {
                    rangePipeType = (root.Element as Pipe).PipeType;
                }

                // The field is replaced on every call, so it always holds only the tree under this
                // root.
                _treeElements = new List<SystemTreeElement>();
                root.CollectElements(ref _treeElements);
                List<Element> sprinklerCollection = null;
                ElementId sytemTypeId = ElementId.InvalidElementId;
                if (_treeElements.IsNullOrEmptyIList() == false)
                {
                    try
                    {
                        // Sprinklers are chosen by comparing the category id, as a long, with
                        // OST_Sprinklers; entries with a null element or category are skipped.
                        sprinklerCollection = _treeElements.
                        Where(x => x != null && x.Element != null && x.Element.Category != null &&
                        x.Element.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_Sprinklers).
                        Select(x => x.Element).ToList();
                        if (sprinklerCollection.IsNullOrEmptyIList() == false)
                        {
                            // The system type found from the sprinklers is kept here. If none is
                            // found or this step throws, sytemTypeId stays invalid and is later
                            // taken from the first fitting that reports one.
                            PipingSystemType pipingSystemType = sprinklerCollection.GetPipingSystemType();
                            if (pipingSystemType != null && pipingSystemType.Id != ElementId.InvalidElementId)
                            {
                                sytemTypeId = pipingSystemType.Id;
                            }
                        }
                    }
                    catch 
                    {
                        //ignored
                    }
                }

                if (showProgress)
                {
                    ProgressUtilities.Show(Ac.Mui.Localization.GetString("messgeUpdatingProject"));
                }

                // Computed after the optional override, so it reflects the pipe type actually used
                // for the new pipes.
                JunctionType junctionType = MepCurveUtils.GetPreferredJunctionType(rangePipeType);
                RangeUpdateData rangeData = new RangeUpdateData();
                // Both ProceedFittings and ArrangePointsData must succeed, and PointsData must be
                // non-empty. Otherwise the method cancels before any element is deleted or
                // changed.
                if (rangeData.ProceedFittings(root) == false)
                    return Result.Cancelled;

                if (rangeData.PointsData.IsNullOrEmptyIList() ||
                    rangeData.ArrangePointsData() == false)
                    return Result.Cancelled;

                // After arrangement, the first point is the start of the new item line. endPoint
                // is appended as an extra last point, and it borrows the AdditionalData of the
                // point that was last before it.
                XYZ mainPoint = rangeData.PointsData[0].Point;
                PointAndElements pointOfMain = new PointAndElements(endPoint, true);
                pointOfMain.AdditionalData = rangeData.PointsData[rangeData.PointsData.Count - 1].AdditionalData;
                rangeData.PointsData.Add(pointOfMain);

                // With no diameter table, no geometry is rebuilt.
                if (standarRange == null)
                {
                    foreach (Pipe pipe in rangeData.RangePipes)
                    {
                        pipe.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameterP);
                    }
                    return Result.Succeeded;
                }

                MideLix.Revit.Extentions.Utilities.Utilities.SetLastKey(ref standarRange, 9999);
                Level levelReference = null;

                // RangePipes[0] throws on an empty list; the catch then leaves levelReference
                // null, and each fitting's own level is tried below instead.
                try
                {
                    if (rangeData.RangePipes[0].ReferenceLevel != null)
                    {
                        levelReference = rangeData.RangePipes[0].ReferenceLevel;
                    }
                }
                catch 
                {
                    //ignored
                }

                // The record is read while the old range pipes still exist, because they are
                // deleted next. recordedRange is handed back to the record at the end.
                SMData record = SMData.GetData(this, rangeData.RangePipes, out RangeData recordedRange);
                try
                {
                    // Each deletion loop has its own try, so a throw stops only the rest of that
                    // loop and the rebuild goes on.
                    foreach (Pipe pipe in rangeData.RangePipes)
                    {
                        pipe.DeleteElement();
                    }
                }
                catch 
                {
                    //ignored
                }

                try
                {
                    foreach (FamilyInstance fitting in rangeData.RangeFittings)
                    {
                        fitting.DeleteElement();
                    }
                }
                catch 
                {
                    //ignored
                }

                try
                {
                    // Pipes among a point's elements are stretched to that point. Each fitting
                    // that is not a cap and has a location point gets a one-unit stub pipe,
                    // running from the point against its nearest connector's BasisZ. Example:
                    // point (10,0,0) with BasisZ (1,0,0) gives a stub to (9,0,0). Fittings without
                    // a level or system type get no stub.
                    foreach (PointAndElements pointAndElements in rangeData.PointsData)
                    {
                        foreach (Element element in pointAndElements.Elements)
                        {
                            Pipe pipepprom = element as Pipe;
                            if (pipepprom != null)
                            {
                                pipepprom.StrechPipe(pointAndElements.Point);
                            }
                            FamilyInstance familyInstance = element as FamilyInstance;
                            if (familyInstance == null || familyInstance.IsCap() || familyInstance.GetLocationPointPoint() == null)
                                continue;
                            Connector connector = familyInstance.GetConnectorNearest(pointAndElements.Point);
                            XYZ end = pointAndElements.Point + connector.CoordinateSystem.BasisZ * -1.0;
                            if (levelReference == null)
                            {
                                levelReference = element.GetLevel();
                            }

                            if (levelReference == null) 
                                continue;

                            if (sytemTypeId == ElementId.InvalidElementId)
                            {
                                sytemTypeId = familyInstance.GetSystemTypeId();
                            }

                            if (sytemTypeId == ElementId.InvalidElementId) 
                                continue;

                            Pipe pipe = MepCurveUtils.NewPipe(rangePipeType, levelReference.Id, sytemTypeId,
                                pointAndElements.Point, end, diameterP);
                            if (pipe == null) 
                                continue;

                            // Each stub is stored with the stub pipe as Elements[0], the fitting
                            // as Elements[1] and the fitting's connector as AdditionalData. The
                            // reconnection loop further down relies on that layout.
                            PointAndElements sourcePointAndElements = new PointAndElements(pointAndElements.Point, pipe);
                            sourcePointAndElements.Elements.Add(familyInstance);
                            sourcePointAndElements.AdditionalData = connector;
                            rangeData.AdditionalElementsData.Add(sourcePointAndElements);
                        }
                    }

                    // Regenerates so the stretched pipes and new stubs are in place before the new
                    // range is laid out.
                    _docH.Doc.RegenerateWithRefreshActiveView();
                }
                catch
                {
                    //ignored
                }

                double rangeMinPipeDiameter = 0;

                // An empty dictionary makes ElementAt throw and the method cancel. A negative
                // first value cancels directly. Both happen after the old pipes and fittings were
                // already deleted.
                KeyValuePair<int, double> keyValuePairBase = standarRange.ElementAt(0);
                if (keyValuePairBase.Value < 0)
                    return Result.Cancelled;

                // The sprinklers found earlier are wrapped as items of the range builder, which
                // places pipe points along ItemLine.
                InsertDataItemRange range = new InsertDataItemRange();
                if (sprinklerCollection.IsNullOrEmptyIList() == false)
                {
                    range.ItemSprinklers = new List<InsertDataItemSprinkler>();

                    sprinklerCollection.ForEach(x =>
                    {
                        range.ItemSprinklers.Add(new InsertDataItemSprinkler(x as FamilyInstance));
                    });

                }

                range.DocH = _docH;
                // Line.CreateBound throws when mainPoint and endPoint are closer than Revit's
                // short-curve tolerance; that ends in Cancelled.
                range.ItemLine = Line.CreateBound(mainPoint, endPoint);
                range.SetSprinklerPointsOnItemLine(rangePipeType, rangeData, standarRange, rpsCommon, diameterP, rangeMinPipeDiameter);
                // Point data is consolidated only for tee junctions, matching the tee-only tap
                // step at the end.
                if ( MepCurveUtils.GetPreferredJunctionType(rangePipeType) == JunctionType.Tee)
                {
                    range.ConsolidateItemPointData();
                }

                // Materialized once, so the pipe-creation loop and the later coupling pass walk
                // the same point list.
                var pointDataList = range.ItemPointData.
                    Select(item => new { item }).ToList();
                foreach (var pointDataStructure in pointDataList)
                {
                    // Each point pair becomes one main pipe of the diameter chosen for that
                    // segment, on levelReference.
                    range.AddPipe(pointDataStructure.item.Point,
                        pointDataStructure.item.Point1,
                        pointDataStructure.item.Diameter,
                        rangePipeType, InserPipeType.MainPipe,
                        levelReference, true);
                }
                _docH.Doc.RegenerateWithRefreshActiveView();

                //Проверяет 2 трубы в одной точке
                foreach (PointAndElements pointAndElements in rangeData.PointsData)
                {
                    // A point whose first element is a cap, with exactly two connectors at its
                    // location, is treated as a cap meeting a new pipe. The cap's radius is set to
                    // the pipe's if they differ by more than 0.001. The two are then connected,
                    // and continue skips fitting insertion for that point. Failures fall through
                    // to the fitting step.
                    try
                    {
                        if (pointAndElements != null && pointAndElements.Elements.IsNullOrEmptyIList() == false &&
                            pointAndElements.Elements[0].IsCap())
                        {
                            List<Connector> connectorList = ConnectorUtils.GetConnectorsAtPoint(
                                _docH.Doc, pointAndElements.Point);
                            if (connectorList.Count == 2)
                            {
                                Pipe pipe = null;
                                foreach (Connector connector in connectorList)
                                {
                                    Pipe pipeProm = connector.Owner as Pipe;
                                    if (pipeProm != null)
                                    {
                                        pipe = pipeProm;
                                    }
                                }

                                if (pipe != null)
                                {
                                    Connector connectorPipe = ConnectorUtils.GetConnectorNearest(pipe,
                                        pointAndElements.Point);
                                    Connector connectorElement = ConnectorUtils.GetConnectorNearest(
                                        pointAndElements.Elements[0],
                                        pointAndElements.Point);
                                    if (Math.Abs(connectorPipe.Radius - connectorElement.Radius) > 0.001)
                                    {
                                        connectorElement.Radius = connectorPipe.Radius;
                                    }
                                    ConnectorUtils.ConnectTo(connectorElement, connectorPipe);
                                    _docH.Doc.RegenerateDocument();
                                    continue;
                                }
                            }
                        }
                    }
                    catch
                    {
                        //ignored
                    }

                    // The appended endPoint, matched within 0.01, gets no fitting here. With tee
                    // junctions, the point at mainPoint (within 0.001) gets a fitting from
                    // AddFittings and every other point gets a takeoff. With other junction types,
                    // AddFittings is used at every point.
                    if (endPoint.DistanceTo(pointAndElements.Point) > 0.01)
                    {
                        if (junctionType == JunctionType.Tee)
                        {
                            try
                            {
                                if (mainPoint.DistanceTo(pointAndElements.Point) < 0.001)
                                {
                                    FamilyInstance mainTee = null;
                                    FittingUtils.AddFittings(_docH.Doc, pointAndElements.Point, ref mainTee);
                                    continue;
                                }

                                Pipe takeOffPipeProm = null;
                                NewTakeoffFittings(_docH.Doc, pointAndElements.Point, ref takeOffPipeProm);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        else
                        {
                            FamilyInstance tee = null;
                            FittingUtils.AddFittings(_docH.Doc, pointAndElements.Point, ref tee);
                        }
                    }
                }

                _docH.Doc.RegenerateDocument();
                // At each new pipe's start point, the first connector with no connected element,
                // after nulls, category-less elements and piping systems are dropped, gets a
                // fitting from AddFittings. The break then limits this to one fitting per point.
                foreach (var pointDataStructure in pointDataList)
                {
                    List<Connector> connectorList = ConnectorUtils.GetConnectorsAtPoint(
                        _docH.Doc, pointDataStructure.item.Point);

                    if (connectorList.IsNullOrEmptyIList() == false)
                    {
                        foreach (Connector connector in connectorList)
                        {
                            var elementCollection = ConnectorUtils.GetConnectedElements(connector, 
                                new HashSet<string>() { connector.Owner.UniqueId });
                            if (elementCollection.IsNullOrEmptyIList() == false)
                            {
                                elementCollection.RemoveAll(x =>
                                    x == null ||
                                    x.Category == null ||
                                    x.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PipingSystem);
                            }

                            if (elementCollection == null || elementCollection.Count == 0)
                            {
                                FamilyInstance familyСoupling = null;
                                FittingUtils.AddFittings(_docH.Doc,
                                    pointDataStructure.item.Point, ref familyСoupling);
                                _docH.Doc.RegenerateDocument();
                                break;
                            }
                        }
                    }
                }

                // element1 holds the owner of the connector joined in the previous iteration. It
                // serves as a fallback target when no nearest connector is found for the next
                // stub.
                Element element1 = null;
                foreach (PointAndElements pointAndElements in rangeData.AdditionalElementsData)
                {
                    try
                    {
                        // Finds the stub pipe's neighbours, piping systems excluded, so the
                        // connector it was touching in the new range can be found.
                        List<Element> elementCollection = ConnectorUtils.GetConnectedElements(pointAndElements.Elements[0]);

                        if (elementCollection.IsNullOrEmptyIList() == false)
                        {
                            elementCollection.RemoveAll(x =>
                                x == null ||
                                x.Category == null ||
                                x.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PipingSystem);
                        }

                        Connector connector = pointAndElements.AdditionalData as Connector;
                        Connector connectorSublingNearest = ConnectorUtils.GetConnectorNearest(elementCollection, connector.Origin);
                        if (junctionType == JunctionType.Tee)
                        {
                            try
                            {
                                // If the only neighbour is a ValveBreaksInto part,
                                // GetConnectorSingle picks the connector instead of the
                                // nearest-connector choice above.
                                if (elementCollection.Count == 1 &&
                                    (elementCollection[0] as FamilyInstance).Symbol.GetPartType() ==
                                    PartType.ValveBreaksInto)
                                {
                                    connectorSublingNearest = ConnectorUtils.GetConnectorSingle(elementCollection, pointAndElements.Point, true);
                                }
                            }
                            catch
                            {
                                //ignored
                            }

                            if (connectorSublingNearest == null)
                            {
                                try
                                {
                                    // Fallback taken only when element1 has more than one
                                    // connector and the fitting has exactly one. The connector of
                                    // element1 closest to the fitting's connector is used.
                                    if (element1 != null)
                                    {
                                        _docH.Doc.RegenerateDocument();
                                        List<Connector> connectors1 = ConnectorUtils.GetConnectors(element1);
                                        List<Connector> connectors2 = ConnectorUtils.GetConnectors(pointAndElements.Elements[1]);
                                        Connector connectorBasis = connectors2[0];
                                        if (connectors1.Count > 1 && connectors2.Count == 1)
                                        {
                                            connectorSublingNearest = connectors1.
                                                Select(item => new { item, dist = connectorBasis.Origin.DistanceTo(item.Origin) }).
                                                OrderBy(b => b.dist).
                                                Select(b => new { dist = b.dist, item = b.item }).
                                                FirstOrDefault().item;
                                        }
                                    }
                                }
                                catch
                                {
                                    //ignored
                                }
                            }
                        }

                        // The stub is deleted first so the target connector is free. The radius is
                        // then matched within 0.001, and the fitting is moved onto the target.
                        // Example: connector at (5,0,0), target at (5,0.002,0) gives a move of
                        // (0,0.002,0) before connecting.
                        pointAndElements.Elements[0].DeleteElement();
                        _docH.Doc.RegenerateDocument();
                        if (Math.Abs(connector.Radius - connectorSublingNearest.Radius) > 0.001)
                        {
                            connectorSublingNearest.Radius = connector.Radius;
                        }
                        _docH.Doc.RegenerateDocument();
                        if (connector.Origin.DistanceTo(connectorSublingNearest.Origin) > 0.001)
                        {
                            XYZ translation = connectorSublingNearest.Origin - connector.Origin;
                            connector.Owner.MoveElement(translation, true);
                        }
                        connector.ConnectTo(connectorSublingNearest);
                        element1 = connectorSublingNearest.Owner;
                        _docH.Doc.RegenerateDocument();
                    }
                    catch
                    {
                        //ignored
                    }
                }

                // Main range pipes are copied and taps processed only for tee junctions.
                if (junctionType == JunctionType.Tee)
                {
                    range.CopyMainRangePipes();
                    ProceedTap(range);
                }

                // The range as it now stands for its record: from the new pipes along range pipes and fittings, the
                // distribution pipe's fitting left out.
                List<Element> held = range.ItemsPipeholders.Select(item => item.ItemPipe).Cast<Element>().ToList();
                // held grows while it is iterated, so every newly added element is visited in
                // turn, which walks outward from the new pipes. Elements already in held, compared
                // by UniqueId, are skipped. The walk passes only through range pipes and through
                // pipe fittings located more than 0.001 from endPoint, so the distribution pipe's
                // fitting is left out.
                for (int i = 0; i < held.Count; i++)
                {
                    held.AddRange(held[i].GetConnectedElements().Where(element => held.All(item => item.UniqueId != element.UniqueId)
                        && (IsRangePipe(element as Pipe) || element.Category.Id.IntOrLong() == GlobalConstantsSS.PipeFitting_BuiltInCategoryId && element.GetLocationPointPoint().DistanceTo(endPoint) > 0.001)).ToList());
                }

                // If GetData returned null, no record is updated.
                record?.UpdateRange(_docH.Doc, recordedRange, held);
                _docH.Doc.RegenerateWithRefreshActiveView();
                return Result.Succeeded;
            }
            catch (Exception)
            {
                //ignored
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// Mirrors a coefficient that lies strictly between 0.05 and 0.95, for example 0.3 becomes
        /// 0.7. Any value at or beyond those bounds returns -1.
        /// </summary>
        private static double GetRangePipeSplitCoefficientRecelculated(double rangePipeSplitCoefficient)
        {
            try
            {
                if (rangePipeSplitCoefficient > 0.05 && rangePipeSplitCoefficient < 0.95)
                {
                    return 1 - rangePipeSplitCoefficient;
                }
            }

            catch (Exception)
            {
                //ignored
            }

            return -1;
        }
    }
}
