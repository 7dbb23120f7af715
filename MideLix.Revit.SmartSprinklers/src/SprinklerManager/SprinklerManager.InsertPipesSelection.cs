/*
 * Implements three sprinkler-piping commands on the partial SprinklerManager class. Each one turns
 * the user's Revit selection into a pipe plus a set of sprinklers and hands them to the matching
 * InsertPipes overload. InsertPipes and InsertPipes1 share one flow: a multi-element selection
 * goes through ProceedSelectedElemnts; otherwise a start sprinkler and a pipe are taken from the
 * selection or prompted for, and every sprinkler in the start sprinkler's room is gathered.
 * InsertPipes2 first makes sure a Yes/No instance parameter exists on pipes and that the range
 * pipe type has the needed fittings. It then builds its sprinkler list through
 * GetSelectedSprinklerData, GetAllSprinklers and RemoveConnectedSprinklers. Every command builds
 * an InsertData through InsertData.Init before the insertion call and reports failure as
 * Result.Failed instead of throwing.
 */
using Ac.Mui;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.SelectionFilter;
using MideLix.Geometry;
using MideLix.Licensing;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Utilities;
using MideLix.Utilities.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class SprinklerManager : IMulticonfigurationController
    {
        /// <summary>
        /// Works out which pipe and sprinklers to use from the current selection. Returns Succeeded
        /// only when the InsertPipes(ref InsertData, Pipe, List&lt;FamilyInstance&gt;) overload
        /// reports success, and Failed on any early exit or caught exception.
        /// </summary>
        public Result InsertPipes()
        {
            try
            {
                // These are filled either by ProceedSelectedElemnts or by the room search below;
                // startSprinkler is only used on the manual path.
                List<FamilyInstance> foundSprinklers = new List<FamilyInstance>();
                FamilyInstance startSprinkler = null;
                Pipe foundPipe = null;
                SpatialElement foundSpatialElement = null;

                // Set when a two-element selection contains a pipe, which sends it to the manual
                // sprinkler-plus-pipe path instead of ProceedSelectedElemnts.
                bool twoElementsSelected = false;

                // Reads the current Revit selection; its size and content decide which path
                // follows.
                List<Element> selectedElements = SelectionUtils.GetElementsSelected(_docH.UiApp);

                if (selectedElements.Count == 2)
                {
                    foreach (Element selElem in selectedElements)
                    {
                        if (selElem is Pipe)
                        {
                            twoElementsSelected = true;
                        }
                    }
                }

                // Two non-pipe elements, or three or more elements of any kind, go to
                // ProceedSelectedElemnts. Example: selecting two sprinklers goes here, while one
                // sprinkler plus one pipe skips to the loop below. If ProceedSelectedElemnts
                // returns false, execution falls through to the manual path instead of failing.
                if ((selectedElements.Count == 2 && !twoElementsSelected) || selectedElements.Count > 2)
                {
                    if (ProceedSelectedElemnts(selectedElements, ref foundSprinklers, ref foundPipe, ref foundSpatialElement))
                    {
                        if (foundSprinklers.Count == 0) return Result.Failed;

                        // In this command SetParameters runs before InsertData.Init on both paths;
                        // a false result aborts before any insert data is built.
                        if (!SetParameters()) return Result.Failed;

                        // Init receives the room or space, the pipe, the library location and this
                        // manager; a null result ends the command.
                        InsertData parameters = InsertData.Init(_docH.UiApp, foundSpatialElement, foundPipe, _libraryLocation, this);
                        if (parameters == null) return Result.Failed;

                        if (InsertPipes(ref parameters, foundPipe, foundSprinklers))
                        {
                            return Result.Succeeded;
                        }
                        else return Result.Failed;
                    }
                }

                // On the manual path, the last sprinkler and the last pipe met in the selection
                // are kept and other elements are ignored. The category id is compared as a number
                // through IntOrLong so it can be matched against the BuiltInCategory value.
                foreach (Element element in selectedElements)
                {
                    if (element is FamilyInstance && ((element as FamilyInstance).Category.Id).IntOrLong() == (long)BuiltInCategory.OST_Sprinklers)
                    {
                        startSprinkler = element as FamilyInstance;
                        continue;
                    }

                    if (element is Pipe)
                    {
                        foundPipe = element as Pipe;
                        continue;
                    }                    
                }

                // A missing pipe is picked interactively through PipeFilter; cancelling, or
                // picking something that is not a Pipe, shows message001 and fails.
                if (foundPipe == null)
                {
                    SelectionUtils.ClearSelection(_docH.ActiveUiDocument);
                    foundPipe = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new PipeFilter(), Localization.GetString("messageSelectPipe")) as Pipe;
                    if (foundPipe == null)
                    {
                        UtilitiesSS.ShowMessage("message001");
                        return Result.Failed;
                    }
                }

                // A missing start sprinkler is picked with a filter limited to the sprinkler
                // category; cancelling shows message001 and fails.
                if (startSprinkler == null)
                {
                    SelectionUtils.ClearSelection(_docH.ActiveUiDocument);
                    startSprinkler = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Sprinklers }, false), Localization.GetString("messageSelectSprinkler")) as FamilyInstance;
                    if (startSprinkler == null)
                    {
                        UtilitiesSS.ShowMessage("message001");
                        return Result.Failed;
                    }
                }

                if (startSprinkler == null || foundPipe == null)
                {
                    UtilitiesSS.ShowMessage("message001");
                    return Result.Failed;
                }

                // Only a straight pipe is accepted: a location curve that is not a Line, such as
                // an arc, ends the command with Failed and no message.
                Line pipeLocationLine = LocationUtils.GetLocationCurveCurve(foundPipe) as Line;
                if (pipeLocationLine == null) return Result.Failed;

                // The start sprinkler's room defines the search area; a sprinkler outside any room
                // shows message004.
                foundSpatialElement = SpatialElementUtils.GetRoom(startSprinkler);
                if (foundSpatialElement == null)
                {
                    UtilitiesSS.ShowMessage("message004");
                    return Result.Failed;
                }

                // Room membership is compared by UniqueId, which is the same for every lookup of
                // the same room.
                string uniqueId = foundSpatialElement.UniqueId;

                // The collector covers the room's bounding box, which can also hold sprinklers of
                // neighbouring rooms. The loop below keeps only those whose own room has the start
                // room's UniqueId. A null collector ends the command.
                FilteredElementCollector collectorSprinklers = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(foundSpatialElement);
                if (collectorSprinklers == null) return Result.Failed;

                // The filters narrow the same collector in place to placed sprinkler instances
                // before it is enumerated.
                collectorSprinklers.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Sprinklers).WhereElementIsNotElementType();

                foreach (Element element in collectorSprinklers)
                {
                    FamilyInstance foundFamilyInstance = element as FamilyInstance;
                    if (foundFamilyInstance != null)
                    {
                        Room spatialElement = ElementUtils.SpatialElementUtils.GetRoom(foundFamilyInstance);
                        if (spatialElement != null)
                        {
                            if (spatialElement.UniqueId == uniqueId) foundSprinklers.Add(foundFamilyInstance);
                        }
                    }
                }

                // If no sprinkler in the box resolved to the start room, the command ends without
                // a message.
                if (foundSprinklers.Count == 0) return Result.Failed;

                if (!SetParameters()) return Result.Failed;

                InsertData setData;
                setData = InsertData.Init(_docH.UiApp, foundSpatialElement, foundPipe, _libraryLocation, this);
                if (setData == null) return Result.Failed;

                // RangeVector is set only on this manual path, from the pipe and the start
                // sprinkler; the ProceedSelectedElemnts path leaves it as InsertData.Init produced
                // it.
                setData.RangeVector = GetRangeVector(foundPipe, startSprinkler);

                if (InsertPipes(ref setData, foundPipe, foundSprinklers))
                {
                    return Result.Succeeded;
                }
            }
            catch (Exception)
            {

            }

            // Reached after a caught exception, or when the insertion overload returns false on
            // the manual path.
            return Result.Failed;
        }

        /// <summary>
        /// Follows the same selection flow as InsertPipes but delegates to the InsertPipes1
        /// overload. It never calls SetParameters, and when ProceedSelectedElemnts returns false it
        /// fails at once instead of falling back to the manual path.
        /// </summary>
        public Result InsertPipes1()
        {
            try
            {
                List<FamilyInstance> foundSprinklers = new List<FamilyInstance>();
                FamilyInstance startSprinkler = null;
                Pipe foundPipe = null;
                SpatialElement foundSpatialElement = null;

                bool twoElementsSelected = false;

                List<Element> selectedElements = SelectionUtils.GetElementsSelected(_docH.UiApp);

                if (selectedElements.Count == 2)
                {
                    foreach (Element selElem in selectedElements)
                    {
                        if (selElem is Pipe)
                        {
                            twoElementsSelected = true;
                        }
                    }
                }

                // Same routing rule as InsertPipes: two non-pipe elements or more than two
                // elements go through ProceedSelectedElemnts, and everything else takes the manual
                // path.
                if ((selectedElements.Count == 2 && !twoElementsSelected) || selectedElements.Count > 2)
                {
                    if (ProceedSelectedElemnts(selectedElements, ref foundSprinklers, ref foundPipe, ref foundSpatialElement))
                    {
                        if (foundSprinklers.Count == 0) return Result.Failed;

                        InsertData parameters = InsertData.Init(_docH.UiApp, foundSpatialElement, foundPipe, _libraryLocation, this);
                        if (parameters == null) return Result.Failed;

                        if (InsertPipes1(ref parameters, foundPipe, foundSprinklers))
                        {
                            return Result.Succeeded;
                        }
                        else return Result.Failed;
                    }
                    else return Result.Failed;
                }

                // Manual path: the last sprinkler and the last pipe in the selection are kept.
                foreach (Element element in selectedElements)
                {
                    if (element is FamilyInstance && ((element as FamilyInstance).Category.Id).IntOrLong() == (long)BuiltInCategory.OST_Sprinklers)
                    {
                        startSprinkler = element as FamilyInstance;
                        continue;
                    }

                    if (element is Pipe)
                    {
                        foundPipe = element as Pipe;
                        continue;
                    }
                }

                if (foundPipe == null)
                {
                    SelectionUtils.ClearSelection(_docH.ActiveUiDocument);
                    foundPipe = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new PipeFilter(), Localization.GetString("messageSelectPipe")) as Pipe;
                    if (foundPipe == null)
                    {
                        UtilitiesSS.ShowMessage("message001");
                        return Result.Failed;
                    }
                }

                if (startSprinkler == null)
                {
                    SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                    startSprinkler = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Sprinklers }, false), Localization.GetString("messageSelectSprinkler")) as FamilyInstance;
                    if (startSprinkler == null)
                    {
                        UtilitiesSS.ShowMessage("message001");
                        return Result.Failed;
                    }
                }

                if (startSprinkler == null || foundPipe == null)
                {
                    UtilitiesSS.ShowMessage("message001");
                    return Result.Failed;
                }

                // A pipe whose location curve is not a Line ends the command without a message.
                Line pipeLocationLine = LocationUtils.GetLocationCurveCurve(foundPipe) as Line;
                if (pipeLocationLine == null) return Result.Failed;

                foundSpatialElement = SpatialElementUtils.GetRoom(startSprinkler);
                if (foundSpatialElement == null)
                {
                    UtilitiesSS.ShowMessage("message004");
                    return Result.Failed;
                }

                string uniqueId = foundSpatialElement.UniqueId;

                // The bounding-box collector is narrowed below to sprinklers whose own room
                // matches the start room's UniqueId.
                FilteredElementCollector collectorSprinklers = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(foundSpatialElement);
                if (collectorSprinklers == null) return Result.Failed;

                collectorSprinklers.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Sprinklers).WhereElementIsNotElementType();

                foreach (Element element in collectorSprinklers)
                {
                    FamilyInstance foundFamilyInstance = element as FamilyInstance;
                    if (foundFamilyInstance != null)
                    {
                        Room spatialElement = ElementUtils.SpatialElementUtils.GetRoom(foundFamilyInstance);
                        if (spatialElement != null)
                        {
                            if (spatialElement.UniqueId == uniqueId) foundSprinklers.Add(foundFamilyInstance);
                        }
                    }
                }

                if (foundSprinklers.Count == 0) return Result.Failed;

                InsertData setData;
                setData = InsertData.Init(_docH.UiApp, foundSpatialElement, foundPipe, _libraryLocation, this);
                if (setData == null) return Result.Failed;

                // RangeVector comes from the pipe and the start sprinkler, and only on this manual
                // path.
                setData.RangeVector = GetRangeVector(foundPipe, startSprinkler);

                if (InsertPipes1(ref setData, foundPipe, foundSprinklers))
                {
                    return Result.Succeeded;
                }
            }
            catch (Exception)
            {

            }

            return Result.Failed;
        }

        /// <summary>
        /// Builds range pipes for sprinklers that are not yet connected. Before reading the
        /// selection, it validates the range-pipe shared parameter and the fittings of the range
        /// pipe type, and fails with a message if either is unusable.
        /// </summary>
        public Result InsertPipes2()
        {
            try
            {
                Autodesk.Revit.DB.Binding binding;
                Definition definition;
                int triesCounter = 0;
                // Retry loop with at most one creation attempt. Example: the first lookup finds
                // nothing and triesCounter is 0, so the parameter is created and triesCounter
                // becomes 1. If the second lookup still finds nothing, message017 is shown and the
                // command fails.
                while (true)
                {
                    SharedParameterUtils.GetDefinitionBindingData(_docH.Doc, GlobalConstantsSS.RangePipe_ParameterName, out binding, out definition);
                    if (binding != null && definition != null) break;
                    else
                    {
                        if (triesCounter == 1)
                        {
                            UtilitiesSS.ShowMessage("message017", GlobalConstantsSS.RangePipe_ParameterName);
                            return Result.Failed;
                        }

                        // Creating the parameter binding changes the document, so
                        // CreateRangePipeParameter runs inside this open transaction, which is
                        // committed before the lookup is retried.
                        Transaction tr = new Transaction(_docH.Doc);
                        tr.Start("vz");
                        CreateRangePipeParameter();
                        triesCounter++;
                        tr.Commit();
                        continue;
                    }
                }

                // A parameter with the right name is still rejected unless it is an instance
                // binding, has the Yes/No data type and is bound to the pipe curve category. Each
                // failed check shows message017 with the parameter name.
                if (!(binding is InstanceBinding))
                {
                    UtilitiesSS.ShowMessage("message017", GlobalConstantsSS.RangePipe_ParameterName);
                    return Result.Failed;
                }
                if (definition.GetDataType() != SpecTypeId.Boolean.YesNo)
                {
                    UtilitiesSS.ShowMessage("message017", GlobalConstantsSS.RangePipe_ParameterName);
                    return Result.Failed;
                }

                ElementBinding elementBinding = binding as ElementBinding;
                if (elementBinding == null)
                {
                    UtilitiesSS.ShowMessage("message017", GlobalConstantsSS.RangePipe_ParameterName);
                    return Result.Failed;
                }

                // Scans the binding's categories for the pipe curve category id; other bound
                // categories are allowed as long as this one is present.
                bool foundOk = false;
                foreach (Category category in elementBinding.Categories)
                {
                    if ((category.Id).IntOrLong() == GlobalConstantsSS.PipeCurves_BuiltInCategoryId)
                    {
                        foundOk = true;
                        break;
                    }
                }
                if (!foundOk)
                {
                    UtilitiesSS.ShowMessage("message017", GlobalConstantsSS.RangePipe_ParameterName);
                    return Result.Failed;
                }

                // The range pipe type must have routing-preference fittings;
                // CheckPipeTypeParameters shows its own message listing what is missing.
                if (!CheckPipeTypeParameters(GlobalConstantsSS.Range_PipeType)) return Result.Failed;

                List<FamilyInstance> sprinklers = new List<FamilyInstance>();
                FamilyInstance startSprinkler = null;
                Pipe selectedPipe = null;
                SpatialElement foundSpatialElement = null;
                List<SpatialElement> foundSpatialElements = null;

                // foundSpatialElements is filled only when each selected sprinkler lies in a
                // different space, and selectedPipe is set only when exactly one pipe was
                // selected. A null or empty result ends the command.
                List<Element> selectedSprinklerData = GetSelectedSprinklerData(ref foundSpatialElements, ref selectedPipe);
                if (selectedSprinklerData == null || selectedSprinklerData.Count == 0) return Result.Failed;

                // A null space list means the selection was not one sprinkler per space, so the
                // selected sprinklers themselves go to ProceedSelectedElemnts. Example: two
                // sprinklers in the same space take this branch. Two sprinklers in two different
                // spaces, or a single sprinkler, take the else branch and pick up every sprinkler
                // in those spaces.
                if (foundSpatialElements == null)
                {
                    if (ProceedSelectedElemnts(selectedSprinklerData, ref sprinklers, ref selectedPipe, ref foundSpatialElement))
                    {
                        if (sprinklers.Count == 0) return Result.Failed;

                        // Sprinklers that are already connected are dropped so only unconnected
                        // ones get pipes; if none remain, message013 is shown.
                        SprinklerManager.RemoveConnectedSprinklers(ref sprinklers);
                        if (sprinklers == null || (sprinklers != null && sprinklers.Count == 0))
                        {
                            UtilitiesSS.ShowMessage("message013");
                            return Result.Failed;
                        }

                        InsertData parameters = InsertData.Init(_docH.UiApp, foundSpatialElement, selectedPipe, _libraryLocation, this);
                        if (parameters == null) return Result.Failed;

                        if (InsertPipes2(ref parameters, selectedPipe, sprinklers))
                        {
                            return Result.Succeeded;
                        }
                        else return Result.Failed;
                    }
                    else return Result.Failed;
                }
                else
                {
                    // Gathers every sprinkler with a vertical connector in the chosen spaces, then
                    // removes those already connected.
                    sprinklers = GetAllSprinklers(foundSpatialElements);
                    SprinklerManager.RemoveConnectedSprinklers(ref sprinklers);
                    if (sprinklers == null || (sprinklers != null && sprinklers.Count == 0))
                    {
                        UtilitiesSS.ShowMessage("message013");
                        return Result.Failed;
                    }

                    // Prompts for a pipe when the selection held none or more than one; cancelling
                    // fails without a message.
                    if (selectedPipe == null)
                    {
                        SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                        selectedPipe = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new PipeFilter(), Localization.GetString("messageSelectPipe")) as Pipe;
                    }

                    if (selectedPipe == null)
                    {
                        return Result.Failed;
                    }                    
                }

                // Shows a progress indicator keyed by the globalCaptionProceedingData code before
                // the insert data is prepared and pipes are inserted.
                ProgressUtilities.ShowByCode("globalCaptionProceedingData");
                string strProceedingData = TranslationUtilities.GetMessageText("globalCaptionProceedingData");

                InsertData setData;
                setData = InsertData.Init(_docH.UiApp, foundSpatialElement, selectedPipe, _libraryLocation, this);
                if (setData == null) return Result.Failed;

                if (startSprinkler != null) setData.RangeVector = GetRangeVector(selectedPipe, startSprinkler);

                if (InsertPipes2(ref setData, selectedPipe, sprinklers))
                {
                    return Result.Succeeded;
                }
            }
            catch (Exception)
            {

            }

            return Result.Failed;
        }

        #region Pipes 2

        /// <summary>
        /// Removes, in place, every sprinkler that has at least one connected connector. Connected
        /// ones are collected first and removed afterwards, because removing from a List while
        /// enumerating it with foreach throws. A sprinkler with two connected connectors is
        /// collected twice, and the second Remove finds nothing. A sprinkler whose connectors
        /// cannot be read is kept. A null or empty list is left untouched.
        /// </summary>
        internal static void RemoveConnectedSprinklers(ref List<FamilyInstance> sprinklers)
        {
            if (sprinklers != null && sprinklers.Count > 0)
            {
                try
                {
                    List<FamilyInstance> connectedSprinklers = new List<FamilyInstance>();

                    foreach (FamilyInstance sprinkler in sprinklers)
                    {
                        try
                        {
                            List<Connector> foundConnectors = ConnectorUtils.GetConnectors(sprinkler);
                            if (foundConnectors != null && foundConnectors.Count > 0)
                            {
                                for (int i = 0; i < foundConnectors.Count; i++)
                                {
                                    if (foundConnectors[i] != null && foundConnectors[i].IsConnected)
                                    {
                                        connectedSprinklers.Add(sprinkler);
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    if (connectedSprinklers != null && connectedSprinklers.Count > 0)
                    {
                        foreach (FamilyInstance sprinkler in connectedSprinklers)
                        {
                            sprinklers.Remove(sprinkler);
                        }
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only when the pipe type's routing preferences have a fitting for crosses,
        /// elbows, junctions and transitions. Missing groups are collected as localized lines, each
        /// prefixed with "  - ", and shown in one error box headed by the type name; the method
        /// then returns false. A missing junction entry is labelled tap or tee according to the
        /// type's preferred junction type. Any exception, including one from a null pipeType, also
        /// gives false.
        /// </summary>
        public static bool CheckPipeTypeParameters(PipeType pipeType)
        {
            try
            {
                string listMessage = "  - ";
                string toBeLoadedParameters = "";

                RoutingPreferenceManager routingPreferenceManager = pipeType.RoutingPreferenceManager;
                if (MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, routingPreferenceManager, RoutingPreferenceRuleGroupType.Crosses) == null) toBeLoadedParameters += listMessage + Localization.GetString("globalCaptionCross") + "\n";
                
                if (MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, routingPreferenceManager, RoutingPreferenceRuleGroupType.Elbows) == null) toBeLoadedParameters += listMessage + Localization.GetString("globalCaptionElbow") + "\n";
                
                if (MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, routingPreferenceManager, RoutingPreferenceRuleGroupType.Junctions) == null)
                {
                    if (MepCurveUtils.GetPreferredJunctionType(pipeType) == JunctionType.Tap) toBeLoadedParameters += listMessage + Localization.GetString("globalCaptionTap") + "\n";
                    else toBeLoadedParameters += listMessage + Localization.GetString("globalCaptionTee") + "\n";
                }
                
                if (MepCurveUtils.GetRoutingPreferenceRuleGroupTypeElement(pipeType.Document, routingPreferenceManager, RoutingPreferenceRuleGroupType.Transitions) == null) toBeLoadedParameters += listMessage + Localization.GetString("globalCaptionTransition") + "\n";

                if (!String.IsNullOrEmpty(toBeLoadedParameters))
                {
                    
                    string message = "messageCannotFindElements";
                    string[] parameters = { pipeType.Name };
                    // The header is added only after the list is complete, so it appears once,
                    // followed by a blank line and the missing items.
                    toBeLoadedParameters = Localization.GetString(message, parameters) + "\n\n" + toBeLoadedParameters;
                    MessageBoxUtilities.ShowMessage1(toBeLoadedParameters, MessageBoxIcon.Error, true, false);
                    return false;
                }

                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Adds a Yes/No shared parameter named by RangePipe_ParameterName, bound only to the Pipe
        /// Curves category and placed in the model properties group, using a shared parameter file
        /// and group both called Sprinklers. It must be called inside an open transaction, as
        /// InsertPipes2 does. Exceptions are swallowed; the caller notices a failure by looking the
        /// parameter up again.
        /// </summary>
        private void CreateRangePipeParameter()
        {
            try
            {
                string sharedParametersFileName = "Sprinklers";
                string sharedParametersGroupName = "Sprinklers";

                Dictionary<string, SharedParameters.Definition> definitions = new Dictionary<string, SharedParameters.Definition>();
                CategorySet categorySet = _docH.Doc.Application.Create.NewCategorySet();
                Categories categories = _docH.Doc.Settings.Categories;

                categorySet.Insert(categories.get_Item(BuiltInCategory.OST_PipeCurves));
                SharedParameters.Definition definition = new SharedParameters.Definition(GlobalConstantsSS.RangePipe_ParameterName, SpecTypeId.Boolean.YesNo, categorySet, GroupTypeId.AdskModelProperties);
                definitions.Add(definition.Name, definition);

                SharedParameters.CreateSharedParametersNew(_docH.Doc, sharedParametersFileName, sharedParametersGroupName, definitions, false, true, false, false, false, false);

                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docH.Doc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Collects sprinklers inside each given space. Elements from the space's bounding box are
        /// kept only if they are sprinkler instances whose single connector points vertically and
        /// whose own space has the same UniqueId. Each sprinkler resolves to one space, and the
        /// spaces from GetSelectedSprinklerData have distinct ids, so a sprinkler is added at most
        /// once. A space whose collector is null is skipped.
        /// </summary>
        private List<FamilyInstance> GetAllSprinklers(List<SpatialElement> foundSpatialElements)
        {
            List<FamilyInstance> sprinklers = new List<FamilyInstance>();

            foreach (SpatialElement spatialElement in foundSpatialElements)
            {
                string uniqueId = spatialElement.UniqueId;

                FilteredElementCollector collectorSprinklers = FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(spatialElement);
                if (collectorSprinklers == null) continue;

                collectorSprinklers.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Sprinklers).WhereElementIsNotElementType();

                foreach (Element element in collectorSprinklers)
                {
                    FamilyInstance foundFamilyInstance = element as FamilyInstance;
                    if (foundFamilyInstance != null)
                    {
                        Connector connector = ConnectorUtils.GetConnectorSingle(foundFamilyInstance);
                        if (connector != null && VectorUtils.IsVertical(connector.CoordinateSystem.BasisZ))
                        {
                            SpatialElement spatEl = ElementInfoCS.GetSpatialElement(new ElementInfoCS(foundFamilyInstance, true));
                            if (spatEl != null)
                            {
                                if (spatEl.UniqueId == uniqueId) sprinklers.Add(foundFamilyInstance);
                            }
                        }
                    }
                }
            }

            return sprinklers;
        }

        /// <summary>
        /// Reads the current selection and returns the sprinklers whose single connector is
        /// vertical, and sets two outputs. foundSpatialElements lists their spaces when each
        /// sprinkler is in a different space, and is otherwise null. foundPipe is the selected pipe
        /// only when exactly one pipe is selected. Returns null when a qualifying family instance
        /// has no space (after message025), or when a prompted sprinkler's connector is missing or
        /// not vertical.
        /// </summary>
        private List<Element> GetSelectedSprinklerData(ref List<SpatialElement> foundSpatialElements, ref Pipe foundPipe, bool prompt = true)
        {
            long iSprinklers = (long)BuiltInCategory.OST_Sprinklers;

            List<Element> sprinklers = new List<Element>();

            List<Element> selectedElements = SelectionUtils.GetElementsSelected(_docH.UiApp);

            foundSpatialElements = new List<SpatialElement>();

            bool foundPipeOk = false;
            List<string> foundUniqueIds;

            // Repeats while the selection holds exactly one sprinkler and none has qualified. That
            // is the state after the prompt below puts a single picked sprinkler into the
            // selection, so the pick is checked by the same rules.
            do
            {
                // The pipe state and the id list are reset on each pass, so a repeated pass
                // rescans the selection from scratch.
                foundPipeOk = false;
                foundPipe = null;

                foundUniqueIds = new List<string>();

                foreach (Element element in selectedElements)
                {
                    FamilyInstance foundFamilyInstance = element as FamilyInstance;
                    if (foundFamilyInstance != null)
                    {
                        Connector connector = ConnectorUtils.GetConnectorSingle(foundFamilyInstance);
                        if (connector != null && VectorUtils.IsVertical(connector.CoordinateSystem.BasisZ))
                        {
                            SpatialElement spatEl = ElementInfoCS.GetSpace(foundFamilyInstance);

                            if (spatEl == null)
                            {
                                UtilitiesSS.ShowMessage("message025");
                                return null;
                            }

                            // Family instances of other categories with a vertical connector still
                            // need a space, but only sprinklers are collected.
                            if ((foundFamilyInstance.Category.Id).IntOrLong() == iSprinklers)
                            {
                                sprinklers.Add(foundFamilyInstance);
                                if (foundUniqueIds != null)
                                {
                                    // A second sprinkler in a space already seen nulls both the id
                                    // list and the space list. After that, sprinklers are still
                                    // collected but no spaces are recorded. Example: sprinklers in
                                    // spaces A, B and A give a null space list.
                                    if (foundUniqueIds.Contains(spatEl.UniqueId))
                                    {
                                        foundUniqueIds = null;
                                        foundSpatialElements = null;
                                        continue;
                                    }

                                    foundUniqueIds.Add(spatEl.UniqueId);
                                    foundSpatialElements.Add(spatEl);
                                }
                            }
                        }
                    }
                    else
                    {
                        Pipe pipe = element as Pipe;
                        if (pipe != null)
                        {
                            // The first pipe is kept and a second one clears foundPipe. Because
                            // foundPipeOk stays true, any later pipe leaves it null, so the output
                            // is set only for exactly one pipe.
                            if (!foundPipeOk)
                            {
                                foundPipe = pipe;
                                foundPipeOk = true;
                            }
                            else foundPipe = null;
                        }
                    }
                }

                // When nothing qualified and prompting is allowed, the user picks one sprinkler. A
                // pick whose connector is missing or not vertical aborts with null. A valid pick
                // replaces every sprinkler in the selection, leaving exactly one, so the loop runs
                // again. Cancelling leaves the selection as it was.
                if (prompt && sprinklers.Count == 0)
                {
                    SelectionUtils.ClearSelection(_docH.UiApp.ActiveUIDocument);
                    FamilyInstance startSprinkler = SelectionUtils.PromptUserToSelectInModel(_docH.UiApp, ObjectType.Element, new ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Sprinklers }, false), Localization.GetString("messageSelectSprinkler")) as FamilyInstance;
                    if (startSprinkler != null)
                    {
                        Connector connector = ConnectorUtils.GetConnectorSingle(startSprinkler);
                        if (connector == null) return null;
                        if (!VectorUtils.IsVertical(connector.CoordinateSystem.BasisZ)) return null;

                        selectedElements.RemoveAll(e => e.Category.Id.IntOrLong() == iSprinklers);
                        selectedElements.Add(startSprinkler);
                    }
                }
            } while (selectedElements.Where(e => e.Category.Id.IntOrLong() == iSprinklers).Count() == 1 && sprinklers.Count == 0);

            // Null ids mean a space held two selected sprinklers, and an empty list means no
            // sprinkler qualified. In both cases the space output is nulled, so InsertPipes2
            // passes the selected sprinklers to ProceedSelectedElemnts.
            if (foundUniqueIds == null)
            {
                foundSpatialElements = null;
                return sprinklers;
            }

            if (foundUniqueIds.Count == 0)
            {
                foundSpatialElements = null;
                return sprinklers;
            }

            return sprinklers;
        }
        #endregion
    }
}
