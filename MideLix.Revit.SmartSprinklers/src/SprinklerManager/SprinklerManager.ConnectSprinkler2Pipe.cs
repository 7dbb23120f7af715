/*
 * Connects single sprinklers to pipes and deletes generated pipe ranges, keeping per-element data
 * in an extensible-storage schema whose two string fields hold XML. The command methods open one
 * Revit transaction and read the current selection. They load the rule-parameter configuration
 * stored with a sprinkler and apply it to the shared GlobalConstantsSS settings. Geometry work is
 * then handed to InsertData item objects, and AddFittings places fittings at the collected points.
 * IsDirectConnectionPossible and the range-delta getters read those shared settings, so they
 * depend on whichever configuration was applied last. Exceptions are caught and reported as false
 * or Result.Failed.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.Comparers;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using MideLix.Utilities.SerializationUtils;
using MideLix.Geometry;
using Ac.Mui;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using MideLix.Revit.Extentions.Common;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Fills insertData from the given sprinklers and validates it, returning the contour/space
        /// check result, or false if any step throws. The object passed in is changed in place, so
        /// after a false result it may hold partly corrected data.
        /// </summary>
        private bool InitInsertData(ref InsertData insertData, List<FamilyInstance> sprinklers)
        {
            try
            {
                //Get all sprinklers
                foreach (FamilyInstance sprinkler in sprinklers)
                {
                    // Sprinklers without a location point are skipped silently, so the data can
                    // cover fewer sprinklers than the list passed in.
                    XYZ locationPoint = LocationUtils.GetLocationPointPoint(sprinkler);
                    if (locationPoint != null)
                    {
                        insertData.AddItem(locationPoint, sprinkler);
                    }
                }

                // CorrectData runs only after every sprinkler has been added, so it works on the
                // full set of points at once.
                insertData.CorrectData();

                // The second line correction runs only when a main-line sprinkler direction is
                // configured; a null or empty setting skips it.
                if (!string.IsNullOrEmpty(GlobalConstantsSS.MainLineSprinklerDirection))
                {
                    insertData.CorrectLinesData2();
                }

                // Only this final check decides the returned value; the earlier correction calls
                // are not inspected.
                return insertData.CheckConturesSprinklersSpaces();

            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Проверка на возможность прямого присоединения к спринклеру.
        /// </summary>
        /// <param name="Sprinkler">Спринклер</param>
        /// <param name="direction">Ориентация спринклера</param>
        /// <returns>False - присоединение невозможно</returns>
        public static bool IsDirectConnectionPossible(FamilyInstance Sprinkler, ref SprinklerDirectionEnum direction)
        {
            try
            {
                // The orientation comes from the connector geometry; Undefined matches neither
                // branch below and leads to false.
                SprinklerDirectionEnum sd = GetSprinklerDirection(Sprinkler);

                // A match needs both the detected orientation and the matching DirectConnection_
                // flag, so the answer depends on the configuration currently applied to
                // GlobalConstantsSS.
                if (sd == SprinklerDirectionEnum.Up && GlobalConstantsSS.DirectConnection_Up)
                {
                    direction = SprinklerDirectionEnum.Up;
                    return true;
                }

                if (sd == SprinklerDirectionEnum.Down && GlobalConstantsSS.DirectConnection_Down)
                {
                    direction = SprinklerDirectionEnum.Down;
                    return true;
                }
            }
            catch (Exception)
            { }

            // Reached for an Undefined orientation, a disabled flag or an exception; in those
            // cases direction keeps whatever value the caller passed in.
            return false;
        }

        /// <summary>
        /// Вернет ориентацию спринклера в пространстве.
        /// </summary>
        /// <param name="Sprinkler">Спринклер</param>
        /// <returns>Ориентация спринклера</returns>
        public static SprinklerDirectionEnum GetSprinklerDirection(FamilyInstance Sprinkler)
        {
            try
            {
                SprinklerDirectionEnum sd = SprinklerDirectionEnum.Undefined;
                XYZ Connector_csBasisZ = ConnectorUtils.GetConnectorCoordinateSystemBasisZ(Sprinkler);
                // AngleTo gives an angle from 0 to π radians between world up and the connector's
                // Z axis. The test below marks Up when alpha exceeds 3π/4, meaning the axis lies
                // within 45° of straight down. Example: axis (0,0,-1) gives alpha = π, π − π = 0 <
                // π/4, so Up. Axis (0,0,1) gives alpha = 0, and π is not below π/4, so Down. A
                // horizontal axis gives π/2, which is also Down.
                double alpha = XYZ.BasisZ.AngleTo(Connector_csBasisZ);
                //Устанавливаем угол 45 градусов
                if (Math.PI - alpha < Math.PI / 4)
                {
                    sd = SprinklerDirectionEnum.Up;
                }
                else
                {
                    // Every axis outside that downward cone, horizontal ones included, counts as
                    // Down.
                    sd = SprinklerDirectionEnum.Down;
                }

                return sd;
            }
            catch (Exception)
            { }

            // Undefined is returned only when reading the connector axis or the angle throws.
            return SprinklerDirectionEnum.Undefined;
        }

        /// <summary>
        /// Returns the configured range delta for the sprinkler's orientation. vh must be exactly
        /// "h" for the horizontal value or "v" for the vertical one. Any other vh, or an Undefined
        /// orientation, returns 0.
        /// </summary>
        public static double GetRangeDelta(FamilyInstance Sprinkler, string vh)
        {
            SprinklerDirectionEnum sd = GetSprinklerDirection(Sprinkler);

            double value = 0;

            switch (sd)
            {
                case SprinklerDirectionEnum.Up:
                    // The string comparison is ordinal and case-sensitive, so "H" falls through to
                    // the break and yields 0.
                    if (vh == "h")
                    {
                        return GlobalConstantsSS.DeltaRangeHorizontalUp;
                    }
                    else if (vh == "v")
                    {
                        return GlobalConstantsSS.DeltaRangeVerticalUp;
                    }
                    break;
                case SprinklerDirectionEnum.Down:
                    if (vh == "h")
                    {
                        return GlobalConstantsSS.DeltaRangeHorizontalDown;
                    }
                    else if (vh == "v")
                    {
                        return GlobalConstantsSS.DeltaRangeVerticalDown;
                    }
                    break;
                default:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Uses the same selection as GetRangeDelta but returns HO or VO for Up and HOdown or
        /// VOdown for Down, with 0 for any other vh or orientation.
        /// </summary>
        public static double GetRangeDelta1(FamilyInstance Sprinkler, string vh)
        {
            SprinklerDirectionEnum sd = GetSprinklerDirection(Sprinkler);

            double value = 0;

            switch (sd)
            {
                case SprinklerDirectionEnum.Up:
                    if (vh == "h")
                    {
                        return GlobalConstantsSS.HO;
                    }
                    else if (vh == "v")
                    {
                        return GlobalConstantsSS.VO;
                    }
                    break;
                case SprinklerDirectionEnum.Down:
                    if (vh == "h")
                    {
                        return GlobalConstantsSS.HOdown;
                    }
                    else if (vh == "v")
                    {
                        return GlobalConstantsSS.VOdown;
                    }
                    break;
                default:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Refreshes the form's sets before reading the current set, renames it, and applies it
        /// through UpdateGlobalVariables under the new name. Any exception gives false.
        /// </summary>
        public bool ChangeConfigurationName(string newName)
        {
            try
            {
                _formRuleParameterSetSet.RefreshSets();
                RuleParameterSetSet rpss = _formRuleParameterSetSet.RuleParameterSetSet;
                rpss.Name = newName;
                UpdateGlobalVariables(rpss, true, newName, true);
                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Any exception, such as a null form or set, yields an empty string instead of
        /// propagating.
        /// </summary>
        public string GetConfigurationName()
        {
            try
            {
                return _formRuleParameterSetSet.RuleParameterSetSet.Name;
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        /// <summary>
        /// The diameter is read in Revit internal length units, which are feet.
        /// </summary>
        public static double GetDiameter(Element el)
        {
            return el.GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
        }

        /// <summary>
        /// diameter must be given in feet, Revit's internal length unit.
        /// </summary>
        public static void SetDiameter(Element el, double diameter)
        {
            el.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameter);
        }

        #region DeleteRange and all
        /// <summary>
        /// For each selected element carrying manager data, deletes every element of the range that
        /// element belongs to. The range's element list is looked up in the SMData stored on the
        /// group's first element, not on the selected one.
        /// </summary>
        public Result DeleteRange()
        {
            // All deletions share one transaction and are committed together, even when no
            // selected element yields anything to delete.
            Transaction t = new Transaction(_docH.Doc, "vz");
            t.Start();

            try
            {
                List<Element> selected = _docH.Doc.GetElementsSelected();
                Schema schema = GetOrCreateSchema(_docH.Doc, false);

                if (schema == null)
                {
                    return Result.Failed;
                }

                // Each element has its own try, so a bad XML value, a missing first element or a
                // null SMData skips that element without stopping the others.
                foreach (Element el in selected)
                {

                    try
                    {

                        Entity entity = el.GetEntity(schema);
                        if (entity != null)
                        {
                            // The element's ElementData links it to its group's first element
                            // through FirstElementUid and to its range through RangeUid.
                            ElementData elementData = Serializer.DeserializeXml(entity.Get<string>(GlobalConstantsSS.ElementData_FieldName), typeof(ElementData)) as ElementData;

                            if (elementData != null)
                            {
                                string uid = elementData.FirstElementUid;
                                Element fe = CollectorUtils.GetElement(_docH.Doc, uid);

                                if (fe != null)
                                {
                                    Entity entity1 = fe.GetEntity(schema);

                                    if (entity1 != null)
                                    {
                                        // The whole group's SMData is read from the AllData field
                                        // of the first element.
                                        SMData smd = Serializer.DeserializeXml(entity1.Get<string>(GlobalConstantsSS.AllData_FieldName), typeof(SMData)) as SMData;
                                        List<string> lst = smd.GetRangeElementsUids(elementData.RangeUid);
                                        _docH.Doc.DeleteElements(lst);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { }

                }

                t.Commit();

                return Result.Succeeded;
            }
            catch (Exception)
            {
                // Only exceptions thrown outside the per-element loop reach this point, and they
                // undo all deletions made so far.
                t.RollBack();
                return Result.Failed;
            }
        }

        /// <summary>
        /// Works like DeleteRange, but deletes every element listed in the group's SMData instead
        /// of a single range.
        /// </summary>
        public Result DeleteAll()
        {
            Transaction t = new Transaction(_docH.Doc, "vz");
            t.Start();

            try
            {
                List<Element> selected = _docH.Doc.GetElementsSelected();
                Schema schema = GetOrCreateSchema(_docH.Doc, false);

                if (schema == null)
                {
                    return Result.Failed;
                }

                foreach (Element el in selected)
                {

                    try
                    {

                        Entity entity = el.GetEntity(schema);
                        if (entity != null)
                        {
                            ElementData elementData = Serializer.DeserializeXml(entity.Get<string>(GlobalConstantsSS.ElementData_FieldName), typeof(ElementData)) as ElementData;

                            if (elementData != null)
                            {
                                string uid = elementData.FirstElementUid;
                                Element fe = CollectorUtils.GetElement(_docH.Doc, uid);

                                if (fe != null)
                                {
                                    Entity entity1 = fe.GetEntity(schema);

                                    if (entity1 != null)
                                    {
                                        SMData smd = Serializer.DeserializeXml(entity1.Get<string>(GlobalConstantsSS.AllData_FieldName), typeof(SMData)) as SMData;
                                        List<string> lst = smd.GetAllElementsUids();
                                        _docH.Doc.DeleteElements(lst);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { }

                }

                t.Commit();

                return Result.Succeeded;
            }
            catch (Exception)
            {
                t.RollBack();
                return Result.Failed;
            }
        }
        #endregion
        /// <summary>
        /// Looks the schema up by its GUID. If it is not found, the schema is defined with two
        /// public string fields: ElementData for per-element XML and AllData for the group XML,
        /// which the delete and connect methods read.
        /// </summary>
        public static Schema GetOrCreateSchema(Document document, bool createIfNotExist = true)
        {
            Schema SprinklerManagerSchema = SchemaUtils.GetSchema(GlobalConstantsSS.SprinklerManagerSchema_GUID);
            if (SprinklerManagerSchema == null )
            {
                SprinklerManagerSchema = SchemaUtils.CreateSchemaPublicString(GlobalConstantsSS.SprinklerManagerSchema_Name, GlobalConstantsSS.SprinklerManagerSchema_GUID, new string[2] { GlobalConstantsSS.ElementData_FieldName, GlobalConstantsSS.AllData_FieldName });
            }

            return SprinklerManagerSchema;
        }

        #region Обработчики событий
        #region Кнопка подключения спринклера
        /// <summary>
        /// Connects one selected sprinkler to the selected pipe. It builds a one-sprinkler
        /// horizontal sub-range under the pipe's stored range, routes it with ConnectSubItems2,
        /// adds fittings, and writes the new pipes and fittings back into the range data. Each
        /// failed check rolls back the single transaction.
        /// </summary>
        public Result ConnectSprinkler()
        {
            Transaction t = new Transaction(_docH.Doc, "vz");
            t.Start();

            try
            {
                Schema schema = GetOrCreateSchema(_docH.Doc, false);

                if (schema == null)
                {
                    t.RollBack();
                    return Result.Failed;
                }

                FamilyInstance sprinkler = null;
                Pipe pipe = null;
                List<SpatialElement> spatialElements = null;
                // The selection must resolve to a pipe and exactly one element; otherwise control
                // falls through to the rollback at the end.
                List<Element> selected = GetSelectedSprinklerData(ref spatialElements, ref pipe, true);

                if (pipe != null && selected != null && selected.Count == 1)
                {
                    sprinkler = selected[0] as FamilyInstance;

                    if (sprinkler != null)
                    {
                        // If no SMData is found for the pipe, the command fails before anything is
                        // created.
                        SMData smData = SMData.GetData(this, pipe);

                        if (smData == null)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // The sprinkler's ElementData holds, in AdditionalData, the serialized
                        // configuration it was placed with; without it this command cannot connect
                        // the sprinkler.
                        string stElementData = SchemaUtils.GetEntityValueString(schema, sprinkler, GlobalConstantsSS.ElementData_FieldName);

                        if (string.IsNullOrEmpty(stElementData))
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        ElementData ed = ElementData.Deserialize(stElementData);

                        if (ed == null)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        if (string.IsNullOrEmpty(ed.AdditionalData))
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        RuleParameterSetSet rpss = RuleParameterSetSet.Deserialize(ed.AdditionalData);

                        if (rpss == null)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // The stored set is passed through DeserializeRuleParameterSetSet, and the
                        // set it returns is the one applied.
                        rpss = DeserializeRuleParameterSetSet(rpss, false);

                        if (rpss == null)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // Applies the sprinkler's own configuration to GlobalConstantsSS before
                        // any range or fitting work starts.
                        UpdateGlobalVariables(rpss, false, "", false);

                        RangeData rd = smData.GetRangeByPipe(pipe);

                        if (rd == null)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // idir is the existing range rebuilt from stored data; its line is the
                        // reference the sprinkler is projected onto.
                        InsertDataItemRange idir = rd.InitInsertDataItemRange(_docH);

                        // The new line item holds a single horizontal sub-range containing only
                        // this sprinkler, and its orientation is taken from the sprinkler's
                        // connector.
                        InsertDataItemLine idil = new InsertDataItemLine();
                        idil.SprinklerDirection = GetSprinklerDirection(sprinkler);

                        InsertDataItemRange idirHor = idil.AddRange();
                        idirHor.DocH = _docH;
                        idirHor.ItemSprinklers = new List<InsertDataItemSprinkler>();

                        XYZ pointSprinkler = LocationUtils.GetLocationPointPoint(sprinkler);

                        InsertDataItemSprinkler idis = new InsertDataItemSprinkler();
                        idis.Sprinkler = sprinkler;
                        idis.LocationPoint = pointSprinkler;
                        XYZ pointProjected = idir.ItemLine.GetPointProjected(pointSprinkler);
                        idis.PointProjected = pointProjected;

                        idirHor.ItemSprinklers.Add(idis);
                        // The sub-range is linked to the new line item, while idir keeps the
                        // parent it got from the stored data.
                        idirHor.ItemParent = idil;

                        // The sub-range's horizontal line comes from GetHorizontalLineZ0; the
                        // as-cast gives null if that curve is not a Line.
                        idirHor.ItemSprinklersHorizontalLine = idir.ItemLine.GetHorizontalLineZ0() as Autodesk.Revit.DB.Line;

                        // SubItems is replaced rather than appended to, so only this one sub-range
                        // is connected.
                        idir.SubItems = new List<InsertDataItemRange>();
                        idir.SubItems.Add(idirHor);

                        // Routing uses the selected pipe's type; no line is passed.
                        if (!idir.ConnectSubItems2(null, pipe.PipeType, smData))
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // idir must be registered in its parent's ItemsRanges because AddFittings
                        // finds point data only by walking each line's ItemsRanges.
                        idir.ItemParent.ItemsRanges.Add(idir);

                        List<InsertDataItemLine> allItems = new List<InsertDataItemLine>();
                        allItems.Add(idir.ItemParent);

                        // A null line turns off the on-line point filter in AddFittings, so
                        // fittings are tried at every collected point.
                        bool isFittingsAdded = AddFittings(_docH.Doc, allItems, null);

                        if (!isFittingsAdded)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        // Pipes taken from idir's pipe holders, plus idir's fittings, are passed
                        // to UpdateRange for the stored range record within the transaction
                        // committed next.
                        smData.UpdateRange(_docH.Doc, rd, idir.ItemsPipeholders.Select(item => item.ItemPipe).Concat<Element>(idir.ItemsFittings));
                        t.Commit();

                        return Result.Succeeded;
                    }
                }
            }
            catch (Exception)
            { }

            // Reached on an exception or when the selection check fails.
            t.RollBack();
            return Result.Failed;
        }
        #endregion
        #region Подключение спринклеров к жиле
        /// <summary>
        /// Точка входа подключения спринклеров к жиле
        /// </summary>
        /// <returns></returns>
        public Result ConnectSprinkler2Pipe()
        {

            // The transaction is committed only when the overload below reports success; otherwise
            // it is rolled back, removing any partly created elements.
            Transaction t = new Transaction(_docH.Doc, "vz");
            t.Start();

            try
            {
                Schema schema = GetOrCreateSchema(_docH.Doc, false);

                if (schema == null)
                {
                    t.RollBack();
                    return Result.Failed;
                }

                FamilyInstance sprinkler = null;
                Pipe pipe = null;
                List<SpatialElement> spatialElements = null;
                List<Element> selected = GetSelectedSprinklerData(ref spatialElements, ref pipe, true);

                if (pipe != null && selected != null && selected.Count == 1)
                {
                    sprinkler = selected[0] as FamilyInstance;

                    if (sprinkler != null)
                    {
                        // defaultConfiguration is true, so the sprinkler's stored configuration is
                        // ignored and the default set is used. The as-cast passes null when the
                        // pipe curve is not a Line.
                        bool resultCreation = ConnectSprinkler2Pipe(pipe, sprinkler, true, LocationUtils.GetLocationCurveCurve(pipe) as Autodesk.Revit.DB.Line);

                        if (!resultCreation)
                        {
                            t.RollBack();
                            return Result.Failed;
                        }

                        t.Commit();

                        return Result.Succeeded;
                    }
                }
            }
            catch (Exception)
            { }

            t.RollBack();
            return Result.Failed;
        }

        /// <summary>
        /// Подключение спринклеров к жиле, перебор конфигураций
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="sprinkler"></param>
        /// <param name="defaultConfiguration"> true - попытка подключения с конфигурацией по умолчанию </param>
        /// <returns></returns>
        public bool ConnectSprinkler2Pipe(Pipe pipe, FamilyInstance sprinkler, bool defaultConfiguration, Autodesk.Revit.DB.Line foundLine = null, List<ElementInfoCS> allElements = null)
        {
            // Applies a configuration and connects the sprinkler through a fresh
            // InsertDataItemRange. It then places fittings at the points that range collected and
            // joins connectors at its connection points. The finally block reapplies the default
            // configuration under the name "Default" on success, on early return and on exceptions
            // alike.
            try
            {
                Schema schema = GetOrCreateSchema(_docH.Doc, false);

                if (schema == null)
                {
                    return false;
                }

                RuleParameterSetSet rpss = null;

                if (defaultConfiguration)
                {
                    rpss = DeserializeRuleParameterSetSet(null, false);
                }
                else
                {
                    //Получаем контуры спринклера, для злполнения таблицы конфигураций
                    string stElementData = SchemaUtils.GetEntityValueString(schema, sprinkler, GlobalConstantsSS.ElementData_FieldName);

                    // A sprinkler with no stored ElementData falls back to the default
                    // configuration instead of failing.
                    if (string.IsNullOrEmpty(stElementData))
                    {
                        rpss = DeserializeRuleParameterSetSet(null, false);
                    }

                    // Reached when stored data exists, or when the default set could not be
                    // loaded.
                    if (rpss == null)
                    {

                        ElementData ed = ElementData.Deserialize(stElementData);

                        if (ed == null)
                        {
                            return false;
                        }

                        if (string.IsNullOrEmpty(ed.AdditionalData))
                        {
                            return false;
                        }

                        rpss = RuleParameterSetSet.Deserialize(ed.AdditionalData);
                    }

                    if (rpss == null)
                    {
                        return false;
                    }

                    // On this path the fallback default set is also passed through
                    // DeserializeRuleParameterSetSet a second time, now as its input.
                    rpss = DeserializeRuleParameterSetSet(rpss, false);

                    if (rpss == null)
                    {
                        return false;
                    }
                }

                UpdateGlobalVariables(rpss, false, "", false);

                // A fresh range collects only this call's output; ItemPointData starts empty, so
                // the loops below handle only points from this connection.
                InsertDataItemRange idiRange = new InsertDataItemRange();
                idiRange.DocH = _docH;
                idiRange.ItemPointData = new List<PointData>();

                // foundLine may be null when the pipe curve is not a Line.
                bool resultAddingSprinkler = idiRange.ConnectSprinkler2Pipe(sprinkler, foundLine, pipe, null);



                if (!resultAddingSprinkler)
                {
                    return false;
                }

                if (idiRange.ItemPointData != null)
                {
                    foreach (PointData pd in idiRange.ItemPointData)
                    {
                        FamilyInstance fi = null;
                        // Each point gets a fitting through the short overload with its defaults,
                        // which regenerate each time; the created instance is not kept.
                        SprinklerManager.AddFittings(_docH.Doc, pd.Point, ref fi);
                    }
                }

                // Connectors are joined only after every fitting has been placed.
                if (idiRange.ItemPoint2Connect != null)
                {
                    foreach (XYZ point1 in idiRange.ItemPoint2Connect)
                    {
                        ConnectorUtils.ConnectAtPoint(_docH.Doc, point1);
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after the early returns above, so the shared settings are reset to the
                // default configuration after every call.
                RuleParameterSetSet rpss = DeserializeRuleParameterSetSet(null, false);
                UpdateGlobalVariables(rpss, false, "Default", false);
            }

            return false;
        }
        #endregion
        #endregion
        #region Подключение узлов с холостыми заглушками
        /// <summary>
        /// Places fittings at every point collected in the ranges of the given line items, skipping
        /// points that lie on _line. It then creates transition fittings for the connector pairs
        /// the point-level call reports back. Returns true only if the whole run, including
        /// regeneration, finishes without an exception.
        /// </summary>
        public static bool AddFittings(Document document, List<InsertDataItemLine> Items, Autodesk.Revit.DB.Line _line)
        {
            bool returnResult = false;

            try
            {
                // The progress bar counts line items and advances once per item, however many
                // points the item has.
                Progress.ProgressInit(Items.Count);

                Progress.SetStatus(Localization.GetString("messageInsertingFittings"));
                List<Tuple<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange, InsertDataItemRange>> artificialFittings = new List<Tuple<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange, InsertDataItemRange>>();

                foreach (InsertDataItemLine item in Items)
                {
                    foreach (InsertDataItemRange idir in item.ItemsRanges)
                    {
                        // A failure inside one range abandons that range's remaining points but
                        // not the other ranges.
                        try
                        {
                            if (idir.ItemPointData != null)
                            {
                                foreach (PointData pd in idir.ItemPointData)
                                {
                                    if (_line != null)
                                    {
                                        // Points within 0.001 feet of _line are skipped; a null
                                        // _line keeps all points.
                                        if (_line.IsOnCurve(pd.Point, 0.001))
                                        { continue; }
                                    }

                                    FamilyInstance fi = null;
                                    ConnectorsAndPipeForPipeTypeRoutingPreferenceChange conns = null;
                                    // This call asks for routing-change info and turns off
                                    // per-point regeneration; the document is regenerated once
                                    // near the end of this method.
                                    AddFittings(document, pd.Point, ref fi, ref conns, null, false, true, false);

                                    if (fi != null)
                                    {
                                        idir.AddFitting(fi);
                                    }

                                    if (conns != null)
                                    {
                                        // Each reported connector pair is stored with its range,
                                        // so the transition fitting created for it later is added
                                        // to the same range.
                                        artificialFittings.Add(new Tuple<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange, InsertDataItemRange>(conns, idir));
                                    }
                                }
                            }
                        }
                        catch
                        { }

                    }

                    Progress.ProgressNext();
                }

                //Особая логика для искусственных фитингов
                //Из-за невозможности создать тройник на конструктивных спринклерах и переходных элементах
                if (!CollectionUtils.IsNullOrEmptyIList(artificialFittings))
                {
                    // Pipe types are made distinct by UniqueId, so each type is changed only once.
                    // For example, three pairs on pipes of one type cause a single rule swap.
                    List<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange> connectorsAndPipeForPipeTypeRoutingPreferenceChangeList = new List<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange>();

                    try
                    {
                        //Перед созданием фитингов, собираем для всех труб, на которых были созданы спринклеры требуемый тип
                        //И данные правила маршрутизации, что-бы восстановить изменения после создания фитингов

                        List<PipeType> listPipeTypes = artificialFittings.Select(x => ((Pipe)x.Item1.P).PipeType).Distinct(new ElementEqualityComparerByUniqueId<PipeType>()).ToList();

                        foreach (PipeType pipeType in listPipeTypes)
                        {
                            // Rule 0 of the Transitions group is saved in the restore list before
                            // it is removed, so the finally block can put it back.
                            RoutingPreferenceRule currentRule = pipeType.RoutingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Transitions, 0);

                            connectorsAndPipeForPipeTypeRoutingPreferenceChangeList.Add(
                                new ConnectorsAndPipeForPipeTypeRoutingPreferenceChange(pipeType, null) { CurrentRule = currentRule });

                            string description = currentRule.Description;

                            List<RoutingCriterionBase> lst = null;
                            if (currentRule.NumberOfCriteria > 0)
                            {
                                lst = new List<RoutingCriterionBase>();

                                for (int i = 0; i < currentRule.NumberOfCriteria; i++)
                                {
                                    lst.Add(currentRule.GetCriterion(i));
                                }
                            }

                            // The replacement keeps the original description and criteria but
                            // names the sprinkler head adaptor family type, so transitions chosen
                            // through routing preferences use that family.
                            RoutingPreferenceRule rpr = new RoutingPreferenceRule(GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol.Id, description);

                            if (!CollectionUtils.IsNullOrEmptyIList(lst))
                            {
                                lst.ForEach(x => { rpr.AddCriterion(x); });
                            }

                            // Removing and re-adding at index 0 makes the adaptor rule the first
                            // transition rule of the type.
                            pipeType.RoutingPreferenceManager.RemoveRule(RoutingPreferenceRuleGroupType.Transitions, 0);
                            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Transitions, rpr, 0);
                         }

                        // The progress bar restarts for this second phase, with one step per
                        // connector pair.
                        Progress.ProgressInit(artificialFittings.Count);

                        //Добавление переходных элементов
                        foreach (Tuple<ConnectorsAndPipeForPipeTypeRoutingPreferenceChange, InsertDataItemRange> artificialFitting in artificialFittings)
                        {
                            // Each pair supplies two connectors, Conns[0] and Conns[1]; a null
                            // result is skipped.
                            FamilyInstance fi = FittingUtils.NewTransitionFitting(document, artificialFitting.Item1.Conns[0], artificialFitting.Item1.Conns[1]);

                            if (fi != null)
                            {
                                artificialFitting.Item2.AddFitting(fi);
                            }

                            Progress.ProgressNext();
                        }
                    }
                    finally
                    {
                        //Восстановление состояния типов труб
                        foreach (ConnectorsAndPipeForPipeTypeRoutingPreferenceChange cap in connectorsAndPipeForPipeTypeRoutingPreferenceChangeList)
                        {
                            ((PipeType)cap.P).RoutingPreferenceManager.RemoveRule(RoutingPreferenceRuleGroupType.Transitions, 0);
                            ((PipeType)cap.P).RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Transitions, cap.CurrentRule, 0);
                        }
                    }
                }

                // A single regeneration with a view refresh follows all insertions.
                document.RegenerateWithRefreshActiveView();

                returnResult = true;
            }
            catch (Exception)
            {
            }

            // The progress bar is closed on both success and failure.
            Progress.ProgressMargue();
            return returnResult;
        }

        /// <summary>
        /// Convenience overload that discards the routing-change info. By default it does not
        /// collect that info and regenerates after the fitting is placed.
        /// </summary>
        public static void AddFittings(Document document, XYZ pdPoint, 
            ref FamilyInstance fi, JunctionType? preferedJunctionType = null, bool secondarySprinklers = false, bool collectInfoForRoutingPreferenceChange = false, bool regenarate = true)
        {
            ConnectorsAndPipeForPipeTypeRoutingPreferenceChange infoForRoutingPreferenceChange = null;
            AddFittings(document, pdPoint, ref fi, ref infoForRoutingPreferenceChange, preferedJunctionType, secondarySprinklers, collectInfoForRoutingPreferenceChange, regenarate);
        }
        #endregion
    }
}
