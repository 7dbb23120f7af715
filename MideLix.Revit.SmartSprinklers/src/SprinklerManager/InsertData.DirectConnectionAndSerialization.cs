/*
 * Attaches sprinkler heads directly to range pipes and runs several later passes over the same
 * Items, _docH document and range data. ProceedDirect2RangePipe finds the elements between a
 * sprinkler connector and the range line. It picks a single spud from them, moves the sprinkler
 * (and its adaptor) onto that spud, and optionally draws a short offset pipe, all inside one
 * subtransaction. CorrectRangePipesByRangeVector reverses range pipes that run against the range
 * vector. CorrectFittings retypes fittings attached to sprinklers. SerializeData writes the run
 * data as XML into extensible storage on _pipe and tags pipes that touch _line. DrawModelLines and
 * CorrectPipes are post-processing passes over the pipeholders and the recorded points.
 */
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        #region Sprinklers manager stage
        /// <summary>
        /// Connects one sprinkler to its range pipe through a spud. It returns with no change when
        /// the sprinkler has a host, when direct connection is not possible, or when elements
        /// cannot be collected. pipeLine is used only when range.ItemLine is null, and it is then
        /// stored on the range for every later call.
        /// </summary>
        private void ProceedDirect2RangePipe(InsertDataItemLine itemLine, InsertDataItemRange range, InsertDataItemSprinkler sprinkler, Line pipeLine = null)
        {
            // Declared outside the try so the catch can roll back. It is started only after the
            // elements between the head and the range line have been collected, so earlier returns
            // leave no transaction open.
            SubTransaction stm = null;
            try
            {
                // Pipes found between the head and the range line collect here. They are passed,
                // together with crossedSpuds, to ProceedDirect2RangePipeCollections before
                // anything moves.
                List<Element> spuds = [];

                // элементы, которые лежат поперек, которые будут разобраны и перетащены из-под точки подключения спринклера.
                List<Element> crossedSpuds = [];

                // A hosted sprinkler is skipped before any document change is made.
                if (sprinkler.Sprinkler.Host != null)
                {
                    return;
                }

                // Filled through the ref argument of IsDirectConnectionPossible; later it chooses
                // between the Up and Down offsets.
                SprinklerDirectionEnum SprinklerDirection = SprinklerDirectionEnum.Undefined;

                // не можем подключить спринклеры напрямую
                if (!SprinklerManager.IsDirectConnectionPossible(sprinkler.Sprinkler, ref SprinklerDirection))
                {
                    return;
                }

                bool isStraightRangePipe = false;

                // предпочтительное соединение у типа трубы разводки - тройник
                if (MepCurveUtils.GetPreferredJunctionType(GlobalConstantsSS.Range_PipeType) == JunctionType.Tee)
                {
                    isStraightRangePipe = true;
                }

                // The head connector is both the start point of the search line and the reference
                // for matching adaptor connectors below.
                Connector connectorSprinklerHead = sprinkler.Sprinkler.GetConnectorSingle();

                // This ends up as the connector the sprinkler side offers to the spud. It is the
                // head connector itself when no adaptor family is set. Otherwise it is a connector
                // on a fitting attached to the head that faces the same way as the head.
                Connector spudConnector = null;

                // когда нет переходника
                if (GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol == null)
                {
                    spudConnector = connectorSprinklerHead;
                }

                if (spudConnector == null)
                {
                    // ищем переходники и проходы
                    List<Element> connectedElements = connectorSprinklerHead.GetConnectedElements();

                    if (connectedElements != null && connectedElements.Count > 0)
                    {
                        foreach (Element connectedElement in connectedElements)
                        {
                            // Any failure while reading one connected element is swallowed, so
                            // that element is simply not used as the adaptor.
                            try
                            {
                                // Only family instances in the pipe fitting category are searched
                                // for an adaptor connector.
                                if (connectedElement is FamilyInstance fi && fi.Category.Id.IntOrLong() == GlobalConstantsSS.PipeFitting_BuiltInCategoryId)
                                {
                                    #region Collecting Pipe Connectors
                                    List<Connector> connectorsOfPipeFittings = fi.GetConnectors();

                                    foreach (Connector connectorsOfPipeFitting in connectorsOfPipeFittings)
                                    {
                                        // ищем коннектор, который направлен в ту же сторону
                                        if (connectorSprinklerHead.CoordinateSystem.BasisZ.AngleTo(connectorsOfPipeFitting.CoordinateSystem.BasisZ) < 0.001)
                                        {
                                            spudConnector = connectorsOfPipeFitting;
                                        }
                                    }
                                    #endregion Collecting Pipe Connectors
                                }
                            }
                            catch
                            { }
                        }
                    }
                }

                // габлет на магистральном трубопроводе под спринклерным телом.
                FamilyInstance spud = null;

                // проверка на положение спринклерного тела
                if (connectorSprinklerHead != null)
                {
                    #region SpudDefinition
                    // An unbound line through the head origin along its facing direction.
                    // Intersecting it with the range line gives the point on the range pipe in
                    // line with the head.
                    Line connectorLine = LineUtils.NewLineUnbound(connectorSprinklerHead.Origin, connectorSprinklerHead.CoordinateSystem.BasisZ);

                    // если линия разводки не задана, используем переданную линию трубы.
                    if (pipeLine != null && range.ItemLine == null)
                    {
                        range.ItemLine = pipeLine;
                    }

                    // A null result means the lines do not meet. No spud is found then, and the
                    // method reaches Commit with nothing moved.
                    XYZ curvesIntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(range.ItemLine, connectorLine, null);

                    // нашли точку пересечения
                    if (curvesIntersectionPoint != null)
                    {
                        List<Element> elements = null;

                        try
                        {
                            // Collects the elements in a vertical box spanning from the head
                            // origin to the intersection point; these are the candidates for spud,
                            // pipes or obstacles.
                            elements = FilteredElementCollectorUtils
                                .GetFilteredElementCollectorByOutlinePointsVertical(_docH.Doc, connectorSprinklerHead.Origin, curvesIntersectionPoint).ToList();
                        }
                        catch
                        { }

                        if (elements == null)
                        {
                            // Leaves before the subtransaction is started, so there is nothing to
                            // roll back.
                            return;
                        }

                        Pipe throughPipe = null;
                        // Every document change from here until Commit belongs to this
                        // subtransaction.
                        stm = SubTransactionUtilities.Start(_docH.Doc);

                        #region Filtering Elements
                        // проходим по всем найденым элементам
                        foreach (Element el in elements)
                        {
                            // Pipes in the box are kept in spuds and never become the spud itself.
                            if (el is Pipe p)
                            {
                                if (throughPipe == null)
                                {
                                    // тут все нормально
                                    // сохраняем элемент
                                    spuds.Add(p);
                                    continue;
                                }
                                else
                                {
                                    // это не тот проход
                                    if (p.UniqueId != throughPipe.UniqueId)
                                    {
                                        // тут все нормально
                                        // сохраняем элемент
                                        spuds.Add(p);
                                        continue;
                                    }
                                }
                            }

                            if (el is FamilyInstance fi)
                            {
                                // The sprinkler itself and the adaptor that owns spudConnector are
                                // excluded from classification.
                                if (fi.UniqueId != sprinkler.Sprinkler.UniqueId)
                                {
                                    // это не спспринклер
                                    if (spudConnector == null || spudConnector.Owner.UniqueId != fi.UniqueId)
                                    {
                                        // это не переходник
                                        MechanicalFitting mf = null;

                                        try
                                        {
                                            // A failing MEPModel read is treated the same as a
                                            // non-fitting.
                                            mf = fi.MEPModel as MechanicalFitting;
                                        }
                                        catch
                                        { }

                                        // Family instances that are not mechanical fittings are
                                        // treated as obstacles lying across the path.
                                        if (mf == null)
                                        {
                                            // это не габлет
                                            crossedSpuds.Add(fi);
                                            continue;
                                        }
                                        else
                                        {
                                            // это габлет (или переход, возможно)
                                            if (mf.PartType == PartType.SpudPerpendicular)
                                            {
                                                // тут все нормально
                                                // сохраняем элемент (спуд или ответвление)

                                                if (spud != null)
                                                {
                                                    // A second spud throws. The outer catch then rolls
                                                    // back the whole subtransaction, so the sprinkler is
                                                    // left unconnected.
                                                    throw new Exception("Duplicated spud found");
                                                }

                                                spud = fi;
                                            }
                                            else
                                            {
                                                // Other fittings count as the spud only if their
                                                // location point lies on the range line within
                                                // 0.001; otherwise they become obstacles.
                                                XYZ origin = fi.GetLocationPointPoint();
                                                if (origin != null && CurveUtils.IsOnCurve(range.ItemLine, origin, 0.001))
                                                {
                                                    // делаем проверку на то, что этот габлет находится на магистральной линии.
                                                    // если проверка теста не пройдена - этот габлет не является "крестовинным"
                                                    // и мы его добавляем в массив с элементами-препятствиями

                                                    if (spud != null)
                                                    {
                                                        throw new Exception("Duplicated spud found");
                                                    }

                                                    spud = fi;
                                                }
                                                else
                                                {
                                                    // это габлет-переход (крестовина, вроде этого) - это не тот переход
                                                    crossedSpuds.Add(fi);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion Filtering Elements
                    }
                    #endregion SpudDefinition
                }
                #region Connecting spuds

                // Without a spud nothing is moved or connected, though the subtransaction is still
                // committed.
                if (spud != null)
                {
                    // нашли переходник под спринклером (спуд).

                    // находим все коннекторы габлета
                    List<Connector> connectorsOfSpud = spud.GetConnectors();

                    if (connectorsOfSpud != null && connectorsOfSpud.Count > 0)
                    {
                        #region Moving spuds from in-over pipe Route by crossing the pipe
                        // проверяем, а нет ли поперечных элементов под спринклерным телом в габлете
                        if (crossedSpuds != null && crossedSpuds.Count > 0)
                        {
                            // Connectors of the crossing elements are appended to the spud's list,
                            // so GetSpudConnector can also choose among them.
                            foreach (Element spudThrough in crossedSpuds)
                            {
                                List<Connector> conSpudThrough = spudThrough.GetConnectors();

                                if (conSpudThrough != null && conSpudThrough.Count > 0)
                                {
                                    foreach (Connector c in conSpudThrough)
                                    {
                                        connectorsOfSpud.Add(c);
                                    }
                                }
                            }
                        }
                        #endregion Moving spuds from in-over pipe Route by crossing the pipe

                        // The chosen connector's Origin is the target of every move below. A null
                        // result throws on .Origin and rolls everything back.
                        Connector spudThroughConector = GetSpudConnector(connectorSprinklerHead, connectorsOfSpud);

                        XYZ currentPoint = connectorSprinklerHead.Origin;
                        // Called while the head is still at its original position, with the head
                        // origin as the current point.
                        ProceedDirect2RangePipeCollections(spuds, crossedSpuds, spudThroughConector.Origin, currentPoint);

                        // собираем элементы (переходник и спринклер), которые сдвинем и позиционируем друг за другом
                        List<Element> ListToMove = [];
                        // The sprinkler always moves; the adaptor moves with it when one was
                        // found, keeping the two together.
                        ListToMove.Add(sprinkler.Sprinkler);

                        // определяем параметры радиусов для соединителя
                        // определим коннектор, с которым будет происходить соединение
                        Connector connectorFinal = connectorSprinklerHead;

                        // With an adaptor, its free connector becomes both the reference point and
                        // the connector to join, so that connector (not the head) lands on the
                        // spud.
                        if (spudConnector != null)
                        {
                            ListToMove.Add(spudConnector.Owner);

                            currentPoint = spudConnector.Origin;

                            connectorFinal = spudConnector;
                        }

                        // The spud-side connector takes the radius of the connector it will be
                        // joined to; the document is then regenerated before the move.
                        spudThroughConector.Radius = connectorFinal.Radius;

                        DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                        // Перемещаем спринклер и переходник к коннектору габлета
                        XYZ pMove = spudThroughConector.Origin - currentPoint;

                        // Shifts the group so currentPoint lands on the spud connector. For
                        // example, currentPoint (0,0,5) and spud origin (0,0,4) give pMove
                        // (0,0,-1).
                        ListToMove.MoveElements(pMove, true);
                        DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.UiApp);

                        // вектор смещения от габлета
                        XYZ vOffset = VectorUtils.GetVector(currentPoint, spudThroughConector.Origin).Negate();

                        // The offset vector above is computed from currentPoint's value before the
                        // move. It therefore runs from the spud back toward where the reference
                        // point started, pulling the sprinkler back along its approach.
                        bool needToMove = false;

                        #region Offset from range pipe
                        XYZ offsetPoint = null;

                        // смещаем спринклер вниз на заданное расстояние
                        if (SprinklerDirection == SprinklerDirectionEnum.Down && GlobalConstantsSS.DirectConnection_Down_Offset > 0)
                        {
                            // The group sits on the spud at this point, so moving from the spud
                            // origin to offsetPoint shifts it by vOffset scaled by the down
                            // offset. At most one of the two direction branches can apply.
                            offsetPoint = spudThroughConector.Origin + vOffset * GlobalConstantsSS.DirectConnection_Down_Offset;
                            pMove = offsetPoint - spudThroughConector.Origin;
                            ListToMove.MoveElements(pMove, true);
                            needToMove = true;
                        }

                        // смещаем спринклер вверх на заданное расстояние
                        if (SprinklerDirection == SprinklerDirectionEnum.Up && GlobalConstantsSS.DirectConnection_Up_Offset > 0)
                        {
                            // Same shift as the down case, scaled by the up offset instead.
                            offsetPoint = spudThroughConector.Origin + vOffset * GlobalConstantsSS.DirectConnection_Up_Offset;
                            pMove = offsetPoint - spudThroughConector.Origin;
                            ListToMove.MoveElements(pMove, true);
                            needToMove = true;
                        }
                        #endregion Offset from range pipe

                        DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.UiApp);

                        // With no offset, the reference connector touches the spud connector and
                        // is joined to it directly.
                        if (!needToMove)
                        {
                            // подключаем их между собой
                            connectorFinal.ConnectTo(spudThroughConector);

                            DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                        }
                        else
                        {
                            #region Drawing Pipe To SpringKler

                            if (range.ContourPipingSystemType == null)
                            {
                                // The piping system type is looked up lazily the first time a
                                // connecting pipe is needed in this range.
                                range.DefineContourSprinklersPipingSystemType();
                            }

                            Pipe pipe = null;

                            if (range.ContourPipingSystemType != null)
                            {
                                // Draws the gap pipe from the spud connector to the shifted
                                // reference point.
                                pipe = MepCurveUtils.NewPipe(GlobalConstantsSS.Sprinkler_PipeType, spudThroughConector.Origin, offsetPoint, _pipeLevel.Id, range.ContourPipingSystemType.Id);
                            }
                            else
                            {
                                // Falls back to an invalid system id when the range has no piping
                                // system type.
                                pipe = MepCurveUtils.NewPipe(GlobalConstantsSS.Sprinkler_PipeType, spudThroughConector.Origin, offsetPoint, _pipeLevel.Id, ElementId.InvalidElementId);
                            }

                            if (pipe != null)
                            {
                                pipe.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, GlobalConstantsSS.Diameter);
                                // Flagging the pipe as not a range pipe keeps
                                // CorrectRangePipesByRangeVector from reversing it, since that
                                // pass only takes pipes with the flag true.
                                pipe.SetParameterValue(GlobalConstantsSS.RangePipe_ParameterName, false);
                                pipe.SetParameterValue(BuiltInParameter.RBS_START_LEVEL_PARAM, _pipeLevel.Id);

                                // Each end of the new pipe is joined: one to the spud and one to
                                // the sprinkler or adaptor that owns the reference connector.
                                MepCurveUtils.ConnectPipe(pipe, spud);
                                MepCurveUtils.ConnectPipe(pipe, connectorFinal.Owner as FamilyInstance);

                                // The offset point is recorded, so the later CorrectPipes pass
                                // visits it along with the range's other points.
                                range.ItemPointData.Add(new PointData(offsetPoint, InserPipeType.MainPipe));
                                range.AddPipeholder(pipe, InserPipeType.MainPipe);
                            }

                            #endregion Drawing Pipe To SpringKler
                        }
                    }
                }
                #endregion Connecting spuds

                // Reached on success, including the paths where no spud was found.
                SubTransactionUtilities.Commit(stm);
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.UiApp);
            }
            catch (Exception)
            {
                // Any exception in the method, including a duplicated spud, undoes all changes
                // made inside the subtransaction.
                SubTransactionUtilities.RollBack(stm);
            }
        }

        // разворачивает трубы разводки, направленные против вектора разводки
        private void CorrectRangePipesByRangeVector()
        {
            // Runs over every range that has main pipeholders and no SuperItem. Failures are
            // swallowed at the range, pipe and connector level, so one bad element does not stop
            // the rest.
            try
            {
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);

                foreach (InsertDataItemLine item in Items)
                {
                    foreach (InsertDataItemRange range in item.ItemsRanges)
                    {
                        try
                        {
                            if (range.ItemsPipeholdersMain != null)
                            {
                                if (range.SuperItem != null)
                                {
                                    continue;
                                }

                                // Keeps only main pipeholders whose range-pipe flag is true; pipes
                                // drawn to sprinklers with the flag false are left alone.
                                IEnumerable<InsertDataItemPipe> pipesRanges = range.ItemsPipeholdersMain.Select(item =>
                                                              new
                                                              {
                                                                  item,
                                                                  rp = item.ItemPipe.GetParameterValueAsBooleanNotNullable(GlobalConstantsSS.RangePipe_ParameterName)
                                                              }).Where(b => b.rp).Select(b => b.item);

                                List<XYZ> listXYZ = [];

                                // проходим по трубам разводки
                                foreach (InsertDataItemPipe pipeItem in pipesRanges)
                                {
                                    try
                                    {
                                        // Only straight pipes are examined; pipes whose location
                                        // curve is not a Line are skipped.
                                        if (pipeItem.ItemPipe.GetLocationCurveCurve() is Line line)
                                        {
                                            // A pipe is reversed when its direction is more than
                                            // 90° from the range vector. For example, a range
                                            // vector (1,0,0) and a pipe from (10,0,0) to (0,0,0)
                                            // give 180°, so it is flipped. A pipe exactly at 90°
                                            // is kept.
                                            XYZ vectorPipe = VectorUtils.GetVectorOfCurve(line);

                                            // эти трубы направлены в противоположную сторону и нуждаются в корректировке
                                            if (range.RangeVector.AngleTo(vectorPipe) > Math.PI / 2)
                                            {
                                                // освобождаем коннекторы от подключенных к ним спринклеров или спудов.
                                                foreach (Connector connector in pipeItem.ItemPipe.GetConnectors())
                                                {
                                                    try
                                                    {
                                                        // Only the first connected family instance on each
                                                        // connector is detached.
                                                        List<FamilyInstance> conFI = connector.GetConnectedFamilyInstances();
                                                        if (conFI != null && conFI.Count > 0)
                                                        {
                                                            // The connector to detach is found among all
                                                            // connectors at this point by matching its owner to
                                                            // the attached instance.
                                                            FamilyInstance target = conFI[0];

                                                            // находим все коннекторы в этой точке, которым принадлежит спринклер (или спуд), который мы хотим отключить
                                                            var connectorsToDisconnect = _docH.Doc.GetConnectorsAtPoint(connector.Origin);

                                                            Connector connectorForDisconnect = null;
                                                            foreach (Connector c in connectorsToDisconnect)
                                                            {
                                                                if (target.UniqueId == c.Owner.UniqueId)
                                                                {
                                                                    connectorForDisconnect = c;
                                                                    break;
                                                                }
                                                            }
                                                            connector.DisconnectFrom(connectorForDisconnect);

                                                            // The point is remembered so the connection can be
                                                            // restored once the pipe has been reversed.
                                                            listXYZ.Add(connector.Origin);
                                                        }
                                                    }
                                                    catch
                                                    { }
                                                }

                                                // координаты трубы
                                                XYZ endOne = CurveUtils.GetEndPoint(line, 1);
                                                // Swapping the end order, with end 1 becoming the
                                                // start, reverses the curve direction while keeping
                                                // the same geometry.
                                                XYZ endTwo = CurveUtils.GetEndPoint(line, 0);

                                                Line lineBound = LineUtils.NewLineBound(endOne, endTwo);

                                                // Assigning the new curve to the pipe's location
                                                // applies the reversal; a regeneration follows for
                                                // each reversed pipe.
                                                LocationUtils.GetLocationCurve(pipeItem.ItemPipe).Curve = lineBound;

                                                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);
                                            }
                                        }
                                    }
                                    catch { }
                                }

                                // восстанавливаем соединения
                                if (listXYZ != null && listXYZ.Count > 0)
                                {
                                    foreach (XYZ xyz in listXYZ)
                                    {
                                        // Reconnects at every detached point after all pipes of
                                        // the range have been processed.
                                        _docH.Doc.ConnectAtPoint(xyz);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
            }

            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);
        }

        // меняем тип подключенных к спринклерам фитингов на переходник
        private void CorrectFittings()
        {
            // Retypes every family instance connected to a sprinkler's connectors to the adaptor
            // family symbol. Per-sprinkler failures are swallowed.
            try
            {
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);

                // Without an adaptor symbol there is nothing to change, so the pass exits.
                if (GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol == null)
                {
                    return;
                }

                // проходим по всем линиям
                ElementId eId = GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol.Id;
                foreach (InsertDataItemLine item in Items)
                {
                    foreach (InsertDataItemRange range in item.ItemsRanges)
                    {
                        if (range.ItemSprinklers != null && range.ItemSprinklers.Count > 0)
                        {
                            // проходим по всем спринклерам
                            foreach (InsertDataItemSprinkler sprinkler in range.ItemSprinklers)
                            {
                                try
                                {
                                    // проходим по всем коннекторам спринклера
                                    foreach (Connector c in sprinkler.Sprinkler.MEPModel.ConnectorManager.Connectors)
                                    {
                                        // ищем подключенные габлеты
                                        if (c.Owner is FamilyInstance)
                                        {
                                            foreach (Element cElements in c.GetConnectedElements())
                                            {
                                                // Only family instances are retyped; pipes connected
                                                // to the sprinkler are left as they are.
                                                if (cElements is FamilyInstance fi)
                                                {
                                                    fi.ChangeTypeId(eId);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);
        }

        #endregion Sprinklers manager stage

        #region Tool 1 stage
        private bool SerializeData()
        {
            // Returns false when either the rule parameters or the schema cannot be obtained. In
            // that case nothing is written to storage.
            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);
            SprinklerManager sprinklerManager = new(_docH.UiApp, _libraryLocation, "aaa");
            // The current rule parameter set is read through a freshly built SprinklerManager; a
            // null result stops the serialization.
            RuleParameterSetSet currentRuleParameterSetSet = sprinklerManager.DeserializeRuleParameterSetSet(null, false);

            if (currentRuleParameterSetSet == null)
            {
                return false;
            }

            _schemaSprinklerManager_GUID = SprinklerManager.GetOrCreateSchema(_docH.Doc, true);

            if (_schemaSprinklerManager_GUID == null)
            {
                return false;
            }
            // One record holds the GUID, the rule parameters and the data of every item line.
            Serialization.SMData smDatarecord = new();
            smDatarecord.GUID = GUID;
            smDatarecord.SetRuleParameters(currentRuleParameterSetSet);

            foreach (InsertDataItemLine item in Items)
            {
                smDatarecord.AddItemLineData(item, _schemaSprinklerManager_GUID);
            }
            // The whole record is stored as XML in a single field on _pipe, and that happens
            // before any pipe is tagged.
            MideLix.ElementUtils.ExtensibleStorageUtils.SchemaUtils.SetSchemaEntity(_schemaSprinklerManager_GUID, _pipe, GlobalConstantsSS.AllData_FieldName, Serializer.SerializeXml(smDatarecord));

            List<Element> elementsToSelect = [];
            try
            {
                foreach (InsertDataItemLine item in Items)
                {
                    foreach (InsertDataItemRange range in item.ItemsRanges)
                    {
                        if (range.ItemsPipeholders != null)
                        {
                            foreach (InsertDataItemPipe pipe in range.ItemsPipeholders)
                            {
                                Pipe p = pipe.ItemPipe;

                                Curve pCurve = p.GetLocationCurveCurve();

                                XYZ p1 = CurveUtils.GetEndPoint(pCurve, 0);
                                XYZ p2 = CurveUtils.GetEndPoint(pCurve, 1);

                                // A pipe end counts as lying on _line when it sits within 0.001 of
                                // its projection onto the line. For example, an end at (5,0,0) on
                                // the X axis projects to itself, giving distance 0.
                                XYZ projection_1 = ProjectionUtils.GetPointProjected(_line, p1);
                                XYZ projection_3 = ProjectionUtils.GetPointProjected(_line, p2);

                                double distanceOne = p1.DistanceTo(projection_1);
                                double distanceThree = p2.DistanceTo(projection_3);

                                // A pipe is tagged when either of its ends lies on _line.
                                if (distanceOne < 0.001 || distanceThree < 0.001)
                                {
                                    elementsToSelect.Add(p);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            foreach (Element el in elementsToSelect)
            {
                // Each matching pipe is tagged with the start-pipe criteria under the same schema
                // used for the XML record.
                Serialization.ElementData.AddItem(el, _schemaSprinklerManager_GUID, GlobalConstantsSS.StartPipe_Criteria);
            }

            return true;
        }

        /// <summary>
        /// Replaces each pipeholder pipe with a model curve along its location, then deletes the
        /// pipe. The pipeholder lists still hold the deleted pipes afterwards.
        /// </summary>
        private bool DrawModelLines()
        {
            try
            {
                foreach (InsertDataItemLine itemLine in Items)
                {
                    foreach (InsertDataItemRange range in itemLine.ItemsRanges)
                    {
                        if (range != null && range.ItemsPipeholders != null)
                        {
                            foreach (var pipeholder in range.ItemsPipeholders)
                            {
                                Curve curve = pipeholder.ItemPipe.GetLocationCurveCurve();

                                _docH.Doc.DrawCurve(curve);

                                pipeholder.ItemPipe.DeleteElement();
                            }
                        }
                    }
                }

                // Returns true only when every pipe was processed. Any exception returns false,
                // though pipes already handled stay replaced.
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Calls the per-point CorrectPipes overload for each recorded point of every range,
        /// including offset points added during direct connection. Returns false if any call
        /// throws.
        /// </summary>
        private bool CorrectPipes()
        {
            try
            {
                DocumentRefreshUtils.RegenerateDocument(_docH.Doc);

                // проходим по всем линиям
                foreach (InsertDataItemLine item in Items)
                {
                    foreach (InsertDataItemRange range in item.ItemsRanges)
                    {
                        if (range.ItemPointData != null)
                        {
                            foreach (PointData pointData in range.ItemPointData)
                            {
                                CorrectPipes(item, pointData);
                            }
                        }
                    }
                }

                return true;
            }
            catch
            { }

            return false;
        }

        #endregion Tool 1 stage
    }

}
