/*
 * Dispatches the Revit sprinkler commands and wraps each run in one undoable transaction group.
 * Start passes control through the license wrapper to StartProtected. StartProtected sets up
 * culture and localization, takes the active document, opens a TransactionGroup, and resets the
 * shared GlobalConstantsSS state and the logger. It then picks a handler by the exact text of
 * `action` and keeps the whole group only if that handler returns Succeeded. Most handlers build a
 * SprinklerManager on the unit-specific library folder. Others open their own Transaction and
 * publish it through GlobalTransaction.Transaction, so helpers such as LoadUnloadedFamilies can
 * commit it and start it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Ac.AppApi;
using Ac.Mui;
using Ac.Mui.Utils;
using Ac.Products;

using Mep = Autodesk.Revit.DB.Plumbing;
using AcG = MideLix.Revit.Extentions.Utilities;
using SystemElementsWalkerManager = MideLix.Revit.Extentions.MEP.SystemElementsWalker.SystemElementsWalkerManager;
using CompleteSystemElementsWalkerManager = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemElementsWalkerManager;
using Form = System.Windows.Forms.Form;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using MideLix.Utilities.AppDomainUtils;
using MideLix.ElementUtils;
using MideLix.ElementUtils.SelectionFilter;
using MideLix.ElementExtentions;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Utilities;
using MideLix.Revit.Extentions.InsertElements;
using MideLix.Revit.Extentions.Common;
using MideLix.Licensing;
using MideLix.Revit.Extentions.Common.StorageClasses;
using MideLix.Utilities;
using MideLix.ProgressBar;
using MideLix.Survey.BusinessLogic;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Survey;
using MideLix.ElementExtentions.LoadFamily;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.InsertElements.VirtualGrid;
using MideLix.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using MideLix.Revit.Extentions.InsertElements.Grouping;
using MideLix.Revit.Extentions.InsertElements.Sprinklers;
using MideLix.Revit.Extentions.Common.Controls.DataReader;
using MideLix.Revit.Extentions.InsertElements.HiddenGroup;

using MideLix.Revit.SmartSprinklers.Commands;
using MideLix.Revit.SmartSprinklers.AutoUpdate;
using MideLix.Licensing.Utilities;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using MideLix.Revit.Extentions.Utilities.SelectionManager;
using MideLix.Revit.Extentions.Utilities.SelectionManager.InterferenceCheck;
using MideLix.Globals;
using MideLix.ProgressBar.ProgressFormLight;
using MideLix.Revit.Extentions.MEP.SystemElementsWalker;
using MideLix.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun;
using MideLix.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods;
using MideLix.ElementExtentions.LoadFamily.FamilyStorage;

namespace MideLix.Revit.SmartSprinklers.Core
{
    using SprinklerManager = MideLix.Revit.SmartSprinklers.SprinklerManager.SprinklerManager;

    /// <summary>
    /// Holds the state of one command run. The static uiApp must be set, and `action` chosen,
    /// before Start is called. Every instance shares uiApp, while `document` and the collections
    /// are rebuilt on each StartProtected call.
    /// </summary>
    class Core
    {
        /// <summary>
        /// One name serves as the transaction group name, as the name of the inner transactions
        /// many handlers start, as the logger caption, and as the argument passed into
        /// SprinklerManager methods.
        /// </summary>
        public static string TransactionGroupName = "SmartSprinklers";

        /// <summary>
        /// Dereferenced as uiApp.ActiveUIDocument inside StartProtected's try block. If it is null
        /// there, the generic catch handles the run: it shows the exception and the rollback
        /// attempt on the still-null group fails silently.
        /// </summary>
        public static UIApplication uiApp = null;
        /// <summary>
        /// Matched case-sensitively against the switch labels in StartProtected. An unknown value
        /// leaves Result at Failed, so the freshly opened transaction group is rolled back with
        /// nothing in it.
        /// </summary>
        public string action = "";
        public string actionParam = "";
        public string message = "";

        public Document document = null;
        public ElementSet elements = null;

        /// <summary>
        /// Set to Failed at the start of every run. Only a handler that explicitly returns
        /// Succeeded makes StartProtected assimilate the group, so any other outcome undoes every
        /// transaction committed during the run.
        /// </summary>
        public Result Result = Result.Failed;

        HashSet<ElementInfoCS> _selectedElements =  null;
        List<ElementInfoCS> _allElements =  null;
        /// <summary>
        /// Opened in StartProtected before dispatch. Every Transaction a handler commits nests
        /// inside it, so all of them are either merged into one undo step or discarded together.
        /// </summary>
        TransactionGroup _transactionGroup;

        /// <summary>
        /// Only ConnectSprinklers2DistributionPipe2 fills these handlers. StartProtected hands them
        /// to LoggerByDataTable.Show after dispatch. Only the closing handler is cleared at the
        /// start and end of a run; the selection handler keeps its last value on this instance.
        /// </summary>
        FormClosingEventHandler loggerFormClosingEventHandler = null;
        EventHandler loggerShowSelectionEventHandler = null;

        public void Start()
        {
            // StartWithProtection goes in as a callback, and all command work happens inside it.
            // This method itself does nothing else.
            Licenses.LaunchProtectedTool(this.StartWithProtection);
        }

        public void StartWithProtection()
        {
            // The license check runs before any document work. An exception thrown here never
            // reaches StartProtected, because it comes before that call.
            Licenses.CheckForSmartSprinklersLicense();
            this.StartProtected();
        }

        /// <summary>
        /// Order of a run: reset Result, bail out on global errors, set up culture, open the group,
        /// reset shared state, dispatch, then finish or undo the group. After that come the
        /// wrong-element display, the logger and the survey. Exceptions anywhere in the try block
        /// end in a rollback and an error dialog, and the progress, logger and survey steps still
        /// run afterwards.
        /// </summary>
        public void StartProtected()
        {
            try
            {
                Result = Result.Failed;

                // This return leaves the method entirely. No transaction group is opened, and the
                // progress hide, logger display and survey after the try/catch are skipped as
                // well.
                if (GlobalErrorHandler.HaveGlobalErrors())
                {
                    return;
                }

                // The culture is reset to the original before the language is read and the English
                // decimal format is applied. A culture left changed by an earlier run therefore
                // does not leak into parsing or formatting here.
                Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();
                Localization.Language = ConfigAppDomain.GetDesiredLanguage("en");
                Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();
                // Initializes the application domain with the chosen language, the two product
                // resource strings, the help URL and the component display name. The component
                // definition name is then registered separately.
                ConfigAppDomain.InitAppDomain(Localization.Language,
                    Properties.Resources.ApplicationData_ProductG67,
                    Properties.Resources.ApplicationData_SubProductG67,
                    cEHelp.GetHelpURL(),
                    CurrentComponent.Component.DisplayName);
                ConfigAppDomain.SetComponentName(CurrentComponent.Component.Definition.Name);
                Localization.DebugMode = false;

                // Needs an open active document. Every handler below reads `document` instead of
                // asking uiApp again.
                document = uiApp.ActiveUIDocument.Document;

                _allElements = new List<ElementInfoCS>();
                _selectedElements = new HashSet<ElementInfoCS>();
                // The group must be started before any handler starts its own Transaction, or
                // those transactions would not become part of the single undo step created at the
                // end.
                _transactionGroup = new TransactionGroup(document);
                _transactionGroup.Start(TransactionGroupName);

                // GlobalConstantsSS is static, so its error list and continue flag would otherwise
                // carry over from the previous command run into this one.
                GlobalConstantsSS.WrongElements = null;
                GlobalConstantsSS.ContinueExecution = false;

                // Must run before dispatch, because LoadSprinklerDistributionGrid and
                // LoadUnloadedFamilies build file paths from the names it sets.
                SetGridMainFamilyName();

                // Drops any logger rows and handlers left from an earlier run. Only the rows
                // produced by this command then reach the logger window shown at the end.
                LoggerByDataTable.Dispose();
                loggerFormClosingEventHandler = null;

                // Each case stores its handler's outcome in Result. Three action names reach the
                // same family of ConnectSprinklers2RangePipes calls with different flag pairs, and
                // "cConnectSprinklers2RangePipe" is routed to ConnectSprinklers2Pipe.
                switch (action)
                {
                    case "cLoadSprinklerDistributionGrid"   :   Result = LoadSprinklerDistributionGrid();       break;
                    case "cConnectSprinklers2DistributionPipe": Result = ConnectSprinklers2DistributionPipe(); break;
                    case "cConnectSprinklers2DistributionPipe1": Result = ConnectSprinklers2DistributionPipe1(); break;
                    case "cUpdateRangePipes1": Result = UpdateRangePipes1(); break;
                    case "cUpdateRangePipes2": Result = UpdateRangePipes2(); break;
                    case "cConnectSprinklers2DistributionPipe2": Result = ConnectSprinklers2DistributionPipe2(); break;

                    case "cDefaultConfiguration"            :   Result = DefaultConfiguration();                break;
                    case "cReadSprinklerConfiguration"      :   Result = ReadSprinklerConfiguration();          break;
                    case "cDeleteRange"                     :   Result = DeleteRange();                         break;
                    case "cDeleteRanges"                    :   Result = DeleteRanges();                        break;
                    case "cConnectSprinkler2Range"          :   Result = ConnectSprinkler2Range();              break;
                    case "cConnectSprinkler2Pipe"           :   Result = ConnectSprinkler2Pipe();               break;
                    case "cInsertFittings"                  :   Result = InsertFittings();                      break;
                    
                    case "cConnectSprinklers2RangePipes"    :   Result = ConnectSprinklers2RangePipes();        break;
                    case "cConnectSprinklers2RangePipesD"    :  Result = ConnectSprinklers2RangePipesD();        break;
                    case "cConnectSprinklers2RangePipe"     :   Result = ConnectSprinklers2Pipe();              break;
                    case "cConnectSprinklers2RangePipeD"     :  Result = ConnectSprinklers2PipeD();              break;

                    case "cShowElementsSystem":                 Result = ShowElementsSystem();                  break;
                    case "cShowRangeElementsSystem":            Result = ShowRangeElementsSystem();             break;
                    case "cSelectElementsSystem":               Result = SelectElementsSystem();                break;
                    case "cSelectAllInSpaces":                  Result = SelectInSpaces();                      break;

                    case "cInsertVirtualGrid":                  Result = InsertVirtualGrid();                   break;
                    case "cInsertToVirtualGrid":                Result = InsertToVirtualGridAndGroup();         break;
                    case "cInsertAnyToVirtualGrid":             Result = InsertAnyToVirtualGridAndGroup();      break;
                    case "cManageVirtualGrid":                  Result = ManageVirtualGrid();                   break;
                    
                    case "cSelectSprinklersByGroup":            Result = SelelctAllSprinklersByGroup();         break;

                    case "cSelectAllVGSubcomponents":           Result = SelectAllVGSubcomponents();            break;
                    case "cSelectSameGroupVgSubcomponents":     Result = SelectSameGroupVGSubcomponents();      break;

                    case "cSelectElementsSystemWithoutEnds":     Result = SelectElementsSystemWithoutEnds();     break;

                    case "menuItemTriggerOn":
                        // Registers or unregisters the updater under this add-in's id and reports
                        // it. No model change is made, so the Succeeded result assimilates an
                        // empty group.
                        TrigerUpdater.RegisterUpdater(document.Application.ActiveAddInId);
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageVGTrigerTurnedOn"), MessageBoxIcon.Information, true);
                        Result = Result.Succeeded;
                        break;
                    case "menuItemTriggerOff":
                        TrigerUpdater.UnregisterUpdater(document.Application.ActiveAddInId);
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageVGTrigerTurnedOff"), MessageBoxIcon.Information, true);
                        Result = Result.Succeeded;
                        break;

                    case "cManageHiddenGroup":
                        // The transaction is published through GlobalTransaction.Transaction
                        // before the handler runs, so code reached from ManageHiddenGroup can use
                        // it. It is committed whatever Result is; a non-Succeeded Result still
                        // undoes it through the group rollback below.
                        Transaction transaction = new Transaction(document, "cManageHiddenGroup");
                        transaction.Start();
                        GlobalTransaction.Transaction = transaction;
                        Result = ManageHiddenGroup();
                        transaction.Commit();
                        break;
                    case "cInterferenceCheck":
                        // These two cases commit their own transaction unconditionally as well.
                        // InterferenceCheck returns Failed only when it catches an exception, and
                        // in that case the group rollback discards the commit.
                        Transaction transaction1 = new Transaction(document, "cManageHiddenGroup");
                        transaction1.Start();
                        Result = InterferenceCheck();
                        transaction1.Commit();
                        break;
                    case "cSprinklerTypeInterferenceCheck":
                        Transaction transaction2 = new Transaction(document, "cManageHiddenGroup");
                        transaction2.Start();
                        Result = InterferenceCheck(true);
                        transaction2.Commit();
                        break;
                    case "menuItemSprinklerSystemInterferenceCheck":
                        // Runs without a transaction of its own. Any model changes it makes happen
                        // inside whatever transactions its helper classes open under the group.
                        Result = SprinklerSystemInterferenceCheck();
                        break;

                    case "cvz":                                 Result = vz();                          break;

                    case "cCalculateDistributionPipeDiameters": Result = CalculateDistributionPipeDiameters();  break;
                    case "cCalculatePipeSystemDiameters":       Result = CalculatePipeSystemDiameters();        break;

                    case "cSetDesignPoints":                    Result = SetDesignPoints();        break;

                    default: break;
                }

                // Checks the status first, because Assimilate and RollBack are only valid on a
                // group that is still started. Assimilate merges all committed inner transactions
                // into one undo entry named TransactionGroupName.
                if (_transactionGroup.GetStatus() == TransactionStatus.Started)
                {
                    if (Result == Result.Succeeded)
                    {
                        _transactionGroup.Assimilate();
                    }
                    else
                    {
                        _transactionGroup.RollBack();
                    }
                }

                // Handlers fill the static WrongElements list. It is shown and selected only when
                // it holds two or more elements; a single entry or a null list is left alone.
                if (GlobalConstantsSS.WrongElements != null && GlobalConstantsSS.WrongElements.Count > 1)
                {
                    ViewUtils.ShowAndSelectElements(GlobalConstantsSS.WrongElements);
                }
            }
            catch (Exception e)
            {
                // The progress window is hidden first so that the exception dialog is not left
                // behind it.
                MideLix.ProgressBar.Progress.Hide();
                try
                {
                    _transactionGroup.RollBack();
                }
                catch (Exception) { }
                Ac.Gui.Forms.ExceptionHandler.Show(e);
            }

            // Runs after a normal finish and after a caught exception alike. The progress UI that
            // handlers such as InsertFittings opened is closed here, not in the handlers
            // themselves.
            MideLix.ProgressBar.Progress.HideCancelButton();
            MideLix.ProgressBar.Progress.Hide();

            // Shows the rows collected during this run with any handlers a command registered. The
            // logger is then disposed and the closing handler cleared, so nothing is shown twice.
            LoggerByDataTable.Show(TransactionGroupName, null, loggerFormClosingEventHandler, loggerShowSelectionEventHandler);
            LoggerByDataTable.Dispose();
            loggerFormClosingEventHandler = null;

            SurveyHelper.InitializeSurvey();
        }

        /// <summary>
        /// Uses a hidden group taken from the selection or a prompt, and needs the space it stands
        /// in to have boundaries. If the grid manager finds grid data, the diffuser elevation is
        /// recalculated at the group's location and the parameter form decides the result. Without
        /// grid data it returns Succeeded and opens no form.
        /// </summary>
        Result ManageHiddenGroup()
        {
            FamilyInstance hiddenGroup = HiddenGroupUtilities.GetHiddenGroupElementFromSelectionOrPrompt(document, new SprinklerHiddenGroupElementSelectionFilter());
            if (hiddenGroup == null)
            {
                return Result.Cancelled;
            }

            SpatialElement space = ElementInfoCS.GetSpatialElement(hiddenGroup);
            if (space != null)
            {
                // A space without boundary segments is rejected with a message before any grid
                // manager is built, and the run returns Cancelled.
                if (!SpatialElementUtils.SpatialElementHasBounds(space))
                {
                    MessageBoxUtilities.ShowMessage1("Can't modify hidden group. Space has no boundary segments.", MessageBoxIcon.Information, true);
                    return Result.Cancelled;
                }

                DiffuserInsertManager diffuserInsertManager = new DiffuserInsertManager();
                VirtualGridManager insertManagerWithHiddenGroup = new VirtualGridManager(hiddenGroup, diffuserInsertManager, space, true);
                if (insertManagerWithHiddenGroup.GridInfo != null)
                {
                    // An elevation failure is ignored so that the parameter form still opens with
                    // the values already stored in the grid data.
                    try
                    {
                        insertManagerWithHiddenGroup.RecalculateDiffuserElevation(hiddenGroup.GetLocationPointPoint());
                    }
                    catch { }
                    return insertManagerWithHiddenGroup.ShowChangeParametersForm("");
                }
                else
                {
                    return Result.Succeeded;
                }
            }
            else
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoSpaceFound"), MessageBoxIcon.Warning, true);
                return Result.Cancelled;
            }
        }

        /// <summary>
        /// Opens at most one interference window. If one named "InterferenceCheckForm" is already
        /// open, the method returns Succeeded and does nothing. With the flag set, the check
        /// searches only elements of the same type as the picked sprinkler. Any exception in setup
        /// or in the check gives Failed, which rolls back the whole group.
        /// </summary>
        Result InterferenceCheck(bool selectSprinklersOnlyWithSameType = false)
        {
            try
            {
                try
                {
                    // Casting every open form and reading its Name can throw while forms open or
                    // close. Such errors are ignored, and the check then runs as if no window were
                    // open.
                    foreach (var form in Application.OpenForms)
                    {
                        if (((Form)form).Name.Equals("InterferenceCheckForm"))
                        {
                            return Result.Succeeded;
                        }
                    }
                }
                catch
                {

                }

                InterferenceCheckUtilities interferenceCheckUtilities = new InterferenceCheckUtilities(uiApp);
                interferenceCheckUtilities.searchOnlyForElementsWithSameType = selectSprinklersOnlyWithSameType;

                bool stop = false;
                // The pick accepts either a sprinkler-category element or an element passed by
                // SprinklerVirtualGridElementSelectionFilter. The logical-or filter lets a single
                // prompt serve both kinds.
                MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter elementCategoryFilter = new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[]
                { BuiltInCategory.OST_Sprinklers }, false);
                SprinklerVirtualGridElementSelectionFilter sprinklerMarkAndHiddenGroupSelectionFilter = new SprinklerVirtualGridElementSelectionFilter();
                LogicalOrSelectionFilter lgo = new LogicalOrSelectionFilter(new List<ISelectionFilter>() { elementCategoryFilter, sprinklerMarkAndHiddenGroupSelectionFilter });
                interferenceCheckUtilities.statusPrompt = Localization.GetString("messageSelectSprOrVgElement");
                // `stop` is passed by reference and read afterwards. When it comes back true, the
                // check, the redundancy pass and the display are all skipped, and the method still
                // returns Succeeded.
                interferenceCheckUtilities.InitializeInterferenceCheck(ref stop, lgo, true);
                if (!stop)
                {
                    // Order matters: the check runs first, the redundant results are then removed
                    // from what it found, and only the remaining data is shown.
                    interferenceCheckUtilities.InvokeInterferenceCheck();
                    interferenceCheckUtilities.EliminateRedundantInterferenceElements(true);
                    interferenceCheckUtilities.ShowInterferenceCheckData(false);
                }
            }
            catch
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Same flow as InterferenceCheck, but the pick is limited to sprinkler category. It
        /// supplies its own element fill manager and run objects. No catch surrounds the check, so
        /// an exception here reaches StartProtected's handler.
        /// </summary>
        Result SprinklerSystemInterferenceCheck()
        {
            try
            {
                foreach (var form in Application.OpenForms)
                {
                    if (((Form)form).Name.Equals("InterferenceCheckForm"))
                    {
                        return Result.Succeeded;
                    }
                }
            }
            catch
            {

            }

            MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter elementCategoryFilter = new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Sprinklers }, false);
            SprinklerSystemInterferenceRun interferenceRun = new SprinklerSystemInterferenceRun();
            SprinklerSystemInterferenceElementFillManager elementFillManager = new SprinklerSystemInterferenceElementFillManager();
            InterferenceCheckUtilities interferenceCheckUtilities = new InterferenceCheckUtilities(uiApp);

            bool stop = false;
            interferenceCheckUtilities.statusPrompt = "Select Spinkler";
            interferenceCheckUtilities.InitializeInterferenceCheck(ref stop, elementCategoryFilter, true, elementFillManager, interferenceRun);
            if (!stop)
            {
                interferenceCheckUtilities.InvokeInterferenceCheck();
                interferenceCheckUtilities.EliminateRedundantInterferenceElements(true);
                interferenceCheckUtilities.ShowInterferenceCheckData(false);
            }
            return Result.Succeeded;
        }

        Result InsertAnyToVirtualGridAndGroup()
        {
            return Result.Succeeded;
        }

        Result SelectElementsSystemWithoutEnds()
        {
            // Differs from SelectElementsSystem only in the second constructor flag. The result is
            // Succeeded whatever the walker does, so the transaction group is always kept.
            SystemElementsWalkerManager walker = new SystemElementsWalkerManager(true, true, false);
            walker.ShowSelectedElementsSystem(uiApp, "System Element Walker");


            return Result.Succeeded;
        }

        /// <summary>
        /// Takes the picked subcomponents, finds the distinct spaces they stand in, and selects the
        /// matching subcomponents in those spaces. Matches are limited to the Generic Model
        /// category and to the groups found on the picked elements. An empty pick returns Succeeded
        /// and leaves the selection unchanged.
        /// </summary>
        Result SelectSameGroupVGSubcomponents()
        {
            ISelectionFilter sprinklerFilter = new SprinklerMarkAndHiddenGroupSelectionFilter();
            List<FamilyInstance> allSubComponents = VirtualGridSubcomponent.GetVGSubComponentsFromSelectionOrPrompt(document, sprinklerFilter);
            if (allSubComponents.Count > 0)
            {
                // Elements with no space are dropped, and Distinct works on the UniqueId strings.
                // For example, three picked elements in two spaces yield two ids, so each space is
                // searched only once.
                List<string> uniqueSpaceIds =   allSubComponents.Select(item => new { item, Value = ElementInfoCS.GetSpatialElement(item) })
                                                .Where(b => (object)b.Value != null)
                                                .Select(b => new { b, uid = b.Value.UniqueId })
                                                .Select(b => b.uid).Distinct().ToList();
                // Each id is turned back into an element. Ids that no longer resolve to a
                // SpatialElement are filtered out instead of producing nulls.
                List<SpatialElement> allowedSpatialElements = uniqueSpaceIds.Select(spaceId => CollectorUtils.GetElement(document, spaceId) as SpatialElement).Where(spatialElement => spatialElement != null).ToList();
                // The selection is cleared before the space check, so when the no-space message
                // appears the user is left with an empty selection.
                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                if (allowedSpatialElements.Count > 0)
                {
                    List<string> uniqueGroupIds = VirtualGridSubcomponent.GetUniqueGroupsFromElements(allSubComponents);
                    var allowedElements = VirtualGridSubcomponent.GetAllVGSubcomponentsInSpatialElements(allowedSpatialElements, uniqueGroupIds,
                        new List<long>() { (long)BuiltInCategory.OST_GenericModel }, sprinklerFilter);
                    SelectionUtils.SelectElements(uiApp.ActiveUIDocument, allowedElements, false);
                }
                else
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoSpaceFound"), MessageBoxIcon.Warning, true);
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Same pipeline as SelectSameGroupVGSubcomponents, but it passes null instead of group
        /// ids. Every subcomponent in the found spaces is selected, whatever its group.
        /// </summary>
        Result SelectAllVGSubcomponents()
        {
            ISelectionFilter sprinklerFilter = new SprinklerMarkAndHiddenGroupSelectionFilter();
            List<FamilyInstance> allSubComponents = VirtualGridSubcomponent.GetVGSubComponentsFromSelectionOrPrompt(document, sprinklerFilter);
            if (allSubComponents.Count > 0)
            {
                List<string> uniqueSpaceIds =   allSubComponents.Select(item => new { item, Value = ElementInfoCS.GetSpatialElement(item) })
                                                .Where(b => (object)b.Value != null)
                                                .Select(b => new { b, uid = b.Value.UniqueId })
                                                .Select(b => b.uid).Distinct().ToList();
                List<SpatialElement> allowedSpatialElements = uniqueSpaceIds.Select(spaceId => CollectorUtils.GetElement(document, spaceId) as SpatialElement).Where(spatialElement => spatialElement != null).ToList();
                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                if (allowedSpatialElements.Count > 0)
                {
                    var allowedElements = VirtualGridSubcomponent.GetAllVGSubcomponentsInSpatialElements(allowedSpatialElements, null,
                        new List<long>() { (long)BuiltInCategory.OST_GenericModel }, sprinklerFilter);
                    SelectionUtils.SelectElements(uiApp.ActiveUIDocument, allowedElements, false);
                }
                else
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoSpaceFound"), MessageBoxIcon.Warning, true);
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Wraps the single hidden group returned by the prompt in a list, so the space and group
        /// lookups used for multi-element picks work unchanged. A cancelled prompt leaves the list
        /// empty and returns Succeeded.
        /// </summary>
        Result SelelctAllSprinklersByGroup()
        {
            ISelectionFilter sprinklerFilter = new SprinklerHiddenGroupElementSelectionFilter();
            FamilyInstance selectedHiddenGroup = HiddenGroupUtilities.GetHiddenGroupElementFromSelectionOrPrompt(document, sprinklerFilter);
            List<FamilyInstance> allSelectedHiddenGroupsWithGroup = new List<FamilyInstance>();
            if (selectedHiddenGroup != null)
            {
                allSelectedHiddenGroupsWithGroup.Add(selectedHiddenGroup);
            }

            if (allSelectedHiddenGroupsWithGroup.Count > 0)
            {
                List<string> uniqueSpaceIds =   allSelectedHiddenGroupsWithGroup.Select(item => new { item, Value = ElementInfoCS.GetSpatialElement(item) })
                                                .Where(b => (object)b.Value != null)
                                                .Select(b => new { b, uid = b.Value.UniqueId })
                                                .Select(b => b.uid).Distinct().ToList();
                List<SpatialElement> allowedSpatialElements = uniqueSpaceIds.Select(spaceId => CollectorUtils.GetElement(document, spaceId) as SpatialElement).Where(spatialElement => spatialElement != null).ToList();
                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                if (allowedSpatialElements.Count > 0)
                {
                    List<string> uniqueGroupIds = RvtGroup.GetUniqueGroupsFromElements(allSelectedHiddenGroupsWithGroup);
                    // Group ids come from RvtGroup rather than VirtualGridSubcomponent. The search
                    // goes through the sprinkler-category collector below, not through the
                    // subcomponent search.
                    List<FamilyInstance> allowedElements = GetAllVDiffusersInSpatialElements(allowedSpatialElements, uniqueGroupIds, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt);
                    SelectionUtils.SelectElements(uiApp.ActiveUIDocument, allowedElements, false);
                }
                else
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoSpaceFound"), MessageBoxIcon.Warning, true);
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// For each space, it collects sprinkler family instances whose bounding boxes meet the
        /// space's bounding box, within a 0.1 tolerance in the document's internal length units. It
        /// then keeps only those whose own space has the same UniqueId. Because each element
        /// matches only its own space, an element is added at most once when the spaces are
        /// distinct. The categoryIds argument is not read here; the category is fixed to
        /// sprinklers.
        /// </summary>
        public static List<FamilyInstance> GetAllVDiffusersInSpatialElements(List<SpatialElement> foundSpatialElements, List<string> uniqueGroupIds, List<long> categoryIds)
        {
            ElementFilter categoryFilter = new Autodesk.Revit.DB.ElementCategoryFilter(BuiltInCategory.OST_Sprinklers);
            List<FamilyInstance> allowedElements = new List<FamilyInstance>();
            foreach (SpatialElement space in foundSpatialElements)
            {
                string spaceUid = space.UniqueId;

                BoundingBoxXYZ bounding = space.get_BoundingBox(null);
                Outline outline = new Outline(bounding.Min, bounding.Max);
                if (outline == null)
                {
                    return null;
                }

                // The bounding-box test is only a coarse prefilter. An element near a space edge
                // can pass it while standing in the next space, which is why the UniqueId
                // comparison below is still needed.
                BoundingBoxIntersectsFilter bIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
                bIntersectsFilter.Tolerance = 0.1;

                var collector = new FilteredElementCollector(space.Document);
                collector.WherePasses(bIntersectsFilter);
                if (collector != null)
                {
                    collector.OfClass(typeof(FamilyInstance)).WhereElementIsNotElementType().WherePasses(categoryFilter);
                    foreach (Element item in collector)
                    {
                        FamilyInstance it = item as FamilyInstance;
                        if (it != null && item != null && it.Category != null)
                        {
                            // The space is resolved again for each candidate and compared by
                            // UniqueId, which decides membership exactly after the coarse box
                            // test.
                            SpatialElement itSpace = ElementInfoCS.GetSpatialElement(it, false);
                            if (itSpace != null && itSpace.UniqueId == spaceUid)
                            {
                                // A null group list means no group restriction: every sprinkler in
                                // the space is taken.
                                if (uniqueGroupIds == null)
                                {
                                    allowedElements.Add(it);
                                }
                                else
                                {
                                    string itGroup = RvtGroup.GetGroup(it);
                                    // When the group lookup returns either of these marker
                                    // strings, the group id is used for the match instead.
                                    if (itGroup == "--INVALID--" || itGroup == "-INVALID_GROUP-")
                                    {
                                        itGroup = RvtGroup.GetGroupID(it);
                                    }
                                    if (uniqueGroupIds != null && uniqueGroupIds.Contains(itGroup))
                                    {
                                        allowedElements.Add(it);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return allowedElements;
        }

        Result InsertToVirtualGridAndGroup()
        {
            // The transaction is published globally before it starts, so the insertion manager can
            // reach it. Exceptions from the insertion are swallowed, and the transaction is always
            // committed. The method always returns Succeeded, so whatever was inserted before a
            // failure is kept in the group.
            Transaction transaction = new Transaction(document, "InsertToVirtualGridAndGroup");
            GlobalTransaction.Transaction = transaction;
            transaction.Start();
            try
            {
                var insertManager = new VGFamilyInstanceInsertionManager(uiApp);
                string captionRelatedToTransaction = Localization.GetString("menuItemInsertToVirtualGrid");
                insertManager.InsertToVirtualGridSprinkler(document, true, captionRelatedToTransaction);
            }
            catch { }
            GlobalTransaction.Transaction = null;
            transaction.Commit();

            return Result.Succeeded;
        }

        /// <summary>
        /// Loads the grid family from the unit-specific library. For a metric document the path is
        /// the installed library folder, then "Metric", then the separator, then "M_" plus
        /// GridMainName plus ".rfa". On an exception the transaction is rolled back and the method
        /// returns Cancelled.
        /// </summary>
        Result LoadSprinklerDistributionGrid()
        {
            Transaction transaction = new Transaction(document);
            try
            {
                transaction.Start(TransactionGroupName);

                string libraryLocation = GetLibraryLocation();
                LoadFamilyResult loadFamilyResult = default(LoadFamilyResult);
                FamilyLoaderUtilities.LoadFamily(uiApp, libraryLocation + GlobalConstantsSS.GridMainFileName, true, ref loadFamilyResult, ConfigAppDomain.GetComponentDisplayName(), false);
                transaction.Commit();
                return Result.Succeeded;
            }
            catch (Exception)
            {
                TransactionUtilities.RollBack(transaction);
            }
            return Result.Cancelled;
        }

        Result ReadSprinklerConfiguration()
        {
            // Has no try/catch, unlike the wrappers that follow, so an exception from the
            // configuration read reaches StartProtected and rolls back the group.
            SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
            return sprinklerManager.ReadSprinklerConfiguration();
        }
        
        /// <summary>
        /// A pattern shared by the thin wrappers below: each builds a SprinklerManager on the unit
        /// library and returns its result. A swallowed exception becomes Cancelled, which makes
        /// StartProtected roll back the group.
        /// </summary>
        Result DefaultConfiguration()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.SetParametersDefault(true);
            }
            catch (Exception)
            {

            }
            return Result.Cancelled;
        }

        Result DeleteRange()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.DeleteRange();
            }
            catch (Exception)
            {

            }
            return Result.Cancelled;
        }

        Result DeleteRanges()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.DeleteAll();
            }
            catch (Exception)
            {

            }
            return Result.Cancelled;
        }

        Result ConnectSprinkler2Range()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinkler();
            }
            catch (Exception)
            {

            }
            return Result.Cancelled;
        }

        /// <summary>
        /// Inserts fittings where other pipes cross the chosen pipe. Crossing points are gathered
        /// and merged when closer than 0.001, then ordered by distance from the pipe's second
        /// endpoint. A tap-junction pipe type is handed to SprinklerManager.ProceedDistributionTap.
        /// Otherwise the pipe is split at every point, a fitting is added at each point, and the
        /// original endpoints are reconnected. No pipe, or any exception, rolls back and returns
        /// Cancelled.
        /// </summary>
        Result InsertFittings()
        {
            Transaction transaction = new Transaction(document);
            transaction.Start(TransactionGroupName);
            try
            {
                List<long> allowedCategories = new List<long>() { (long)BuiltInCategory.OST_PipeCurves };
                string cats = CategoryUtils.GetStringCategories(uiApp, allowedCategories);
                Mep.Pipe pipe = SelectionUtils.GetElementFromSelectionOrPrompt(document,
                                new PipeFilter(),
                                Localization.GetString("messageSelectElementOf", cats),
                                true) as Mep.Pipe;
                if (pipe != null)
                {
                    AcG.ProgressUtilities.Show(Localization.GetString("globalCaptionProceedingData"));

                    Curve curve = pipe.GetLocationCurveCurve();
                    List<XYZ> endPoints = new List<XYZ>();
                    // Both endpoints are copied before any split, because splitting changes this
                    // pipe's curve. The reconnection loop at the end needs the positions from
                    // before the splits.
                    endPoints.Add(PointUtils.CloneXYZ(curve.GetEndPoint(0)));
                    endPoints.Add(PointUtils.CloneXYZ(curve.GetEndPoint(1)));

                    // The direction from endpoint 0 to endpoint 1 is passed to every AddFittings
                    // call. Endpoint 1 is the origin from which the crossings are sorted.
                    XYZ vector = curve.GetEndPoint(0).GetVector(curve.GetEndPoint(1));
                    XYZ startPoint = curve.GetEndPoint(1);

                    List<PointAndElements> crossPipes = new List<PointAndElements>();

                    // Candidates come from the pipe's bounding box. The pipe itself, compared by
                    // UniqueId, and any element that is not a pipe are skipped before the
                    // intersection test.
                    FilteredElementCollector collector = pipe.GetFilteredElementCollectorByBoundingBoxXYZ(false);
                    collector.OfClass(typeof(Mep.Pipe)).WhereElementIsNotElementType();
                    foreach (Element item in collector)
                    {
                        Mep.Pipe it = item as Mep.Pipe;
                        if (it != null)
                        {
                            if (it.UniqueId == pipe.UniqueId)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        XYZ point = IntersectionUtils.GetCurvesIntersectionPoint(pipe, item);
                        if (point != null)
                        {
                            // Finds existing crossings within 0.001 of the new point. For example,
                            // two pipes meeting the selected pipe at the same spot give one entry
                            // holding both pipes. If the point lies near two or more existing
                            // entries, the pipe is not recorded at all.
                            var curList = crossPipes
                                            .Select(itm => new { itm, dist = itm.Point.DistanceTo(point) })
                                            .Where(b => b.dist < 0.001).Select(b => b.itm).ToList();
                            if (curList.Count == 0)
                            {
                                crossPipes.Add(new PointAndElements(point, item));
                            }
                            else if(curList.Count == 1)
                            {
                                curList[0].Elements.Add(item);
                            }
                        }
                    }

                    // Sorted nearest-first from endpoint 1. For crossings 2, 5 and 9 units from
                    // endpoint 1, splits and fittings are processed in that order.
                    List<PointAndElements> allPoints = crossPipes.Select(item => new { item, dist = startPoint.DistanceTo(item.Point) })
                                                                 .OrderBy(b => b.dist)
                                                                 .Select(b => b.item).ToList();
                    List<FamilyInstance> newFittings = new List<FamilyInstance>();

                    if (MepCurveUtils.GetPreferredJunctionType(pipe.PipeType) == JunctionType.Tap)
                    {
                        // On the tap path the manager fills newFittings by reference, and its
                        // count is reported before commit. No split or reconnection step runs
                        // here.
                        SprinklerManager.ProceedDistributionTap(pipe, allPoints, ref newFittings);
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageElementsAreInserted", new string[1] { newFittings.Count.ToString() }), MessageBoxIcon.Information, true);
                        
                        transaction.Commit();
                        return Result.Succeeded;
                    }
                    else
                    {
                        if (allPoints != null)
                        {
                            Progress.ProgressInit(allPoints.Count);
                            foreach (var item in allPoints)
                            {
                                Progress.ProgressNext();
                                // All splits are finished before any fitting is added, so by the
                                // time AddFittings runs, each crossing point lies at the shared
                                // end of two pipe segments.
                                MepCurveUtils.SplitPipe(pipe, item.Point);
                            }
                        }

                        Progress.ProgressInit(allPoints.Count);
                        foreach (var item in allPoints)
                        {
                            Progress.ProgressNext();
                            FamilyInstance newElem = null;
                            FittingUtils.AddFittings(document, item.Point, ref newElem, vector);
                            if (newElem != null)
                            {
                                newFittings.Add(newElem);
                            }
                        }

                        // Reconnection uses the endpoint positions copied before splitting.
                        // Connectors that are already joined are left as they are.
                        foreach (var item in endPoints)
                        {
                            ConnectorUtils.ConnectIfNotConnected(document, item);
                        }

                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageElementsAreInserted", new string[1] { newFittings.Count.ToString() }), MessageBoxIcon.Information, true);
                        
                        transaction.Commit();
                        return Result.Succeeded;
                    }
                }
            }
            catch (Exception)
            {
            }
            transaction.RollBack();
            return Result.Cancelled;
        }

        Result ConnectSprinkler2Pipe()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinkler2Pipe();
            }
            catch (Exception)
            {

            }
            return Result.Cancelled;
        }

        /// <summary>
        /// Starts its own transaction and commits it only when UpdateRange returns Succeeded; any
        /// other result or an exception rolls it back. UpdateRangePipes2 differs only in passing
        /// false and turning ShowMessages on.
        /// </summary>
        Result UpdateRangePipes1()
        {
            Transaction transaction = new Transaction(document);
            transaction.Start(TransactionGroupName);
            Result result = Result.Cancelled;
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                result = sprinklerManager.UpdateRange(TransactionGroupName, true);
            }
            catch
            {
            }
            if (result == Result.Succeeded)
            {
                transaction.Commit();
            }
            else
            {
                transaction.RollBack();
            }
            return result;
        }

        Result UpdateRangePipes2()
        {
            Transaction transaction = new Transaction(document);
            transaction.Start(TransactionGroupName);
            Result result = Result.Cancelled;
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                sprinklerManager.ShowMessages = true;
                result = sprinklerManager.UpdateRange(TransactionGroupName, false);
            }
            catch
            {
            }
            if (result == Result.Succeeded)
            {
                transaction.Commit();
            }
            else
            {
                transaction.RollBack();
            }
            return result;
        }

        /// <summary>
        /// Runs SprinklerManager.ConnectSprinklers2Tap inside its own transaction, using the same
        /// rule: commit only on Succeeded, roll back otherwise, including after a swallowed
        /// exception.
        /// </summary>
        Result vz()
        {
            Transaction transaction = new Transaction(document);
            transaction.Start(TransactionGroupName);
            Result result = Result.Cancelled;
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                result = sprinklerManager.ConnectSprinklers2Tap();
            }
            catch
            {
            }
            if (result == Result.Succeeded)
            {
                transaction.Commit();
            }
            else
            {
                transaction.RollBack();
            }
            return result;
        }

        /// <summary>
        /// Opens no transaction here. The manager receives the group name, and an exception yields
        /// Cancelled, which rolls back the group.
        /// </summary>
        Result CalculateDistributionPipeDiameters()
        {
            Result result = Result.Cancelled;
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                result = sprinklerManager.ChangeDistributionPipesDiameters(TransactionGroupName);
            }
            catch
            {
            }
            return result;
        }

        Result CalculatePipeSystemDiameters()
        {
            Result result = Result.Cancelled;
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                result = sprinklerManager.ChangePipesDiameters(TransactionGroupName);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// The four connect wrappers differ only in the last two flags: (false,false),
        /// (false,true), (true,false) and (true,true). The two actions ending in "D" pass true as
        /// the second flag.
        /// </summary>
        Result ConnectSprinklers2RangePipes()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinklers2RangePipes(TransactionGroupName, false, false);
            }
            catch (Exception)
            {
            }
            return Result.Cancelled;
        }

        Result ConnectSprinklers2RangePipesD()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinklers2RangePipes(TransactionGroupName, false, true);
            }
            catch (Exception)
            {
            }
            return Result.Cancelled;
        }
        
        Result ConnectSprinklers2Pipe()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinklers2RangePipes(TransactionGroupName, true, false);
            }
            catch (Exception)
            {
            }
            return Result.Cancelled;
        }

        Result ConnectSprinklers2PipeD()
        {
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                return sprinklerManager.ConnectSprinklers2RangePipes(TransactionGroupName, true, true);
            }
            catch (Exception)
            {
            }
            return Result.Cancelled;
        }

        /// <summary>
        /// Neither InsertPipes wrapper catches exceptions. A failure goes to StartProtected, which
        /// rolls back the group and shows the error.
        /// </summary>
        Result ConnectSprinklers2DistributionPipe()
        {
            SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
            return sprinklerManager.InsertPipes();
        }

        Result ConnectSprinklers2DistributionPipe1()
        {
            SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
            return sprinklerManager.InsertPipes1();
        }

        /// <summary>
        /// Requires default element names for both the sprinkler pipe type and the range pipe type.
        /// Defaults are applied once up front, and once more for each type still missing. If a name
        /// is still empty after that, message027 or message014 is shown and the run cancels. Only
        /// after both checks pass are the logger handlers registered and InsertPipes2 run.
        /// </summary>
        Result ConnectSprinklers2DistributionPipe2()
        {
            SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
            sprinklerManager.SetParametersDefault(false);
            if (string.IsNullOrEmpty(RuleParameterSet.GetDefaultElementName(document, GlobalConstantsSS.Sprinkler_PipeType, "FamilyType")))
            {
                sprinklerManager.SetParametersDefault(false);
                if (string.IsNullOrEmpty(RuleParameterSet.GetDefaultElementName(document, GlobalConstantsSS.Sprinkler_PipeType, "FamilyType")))
                {
                    UtilitiesSS.ShowMessage("message027", true);
                    return Result.Cancelled;
                }
            }
            if (string.IsNullOrEmpty(RuleParameterSet.GetDefaultElementName(document, GlobalConstantsSS.Range_PipeType, "FamilyType")))
            {
                sprinklerManager.SetParametersDefault(false);
                if (string.IsNullOrEmpty(RuleParameterSet.GetDefaultElementName(document, GlobalConstantsSS.Range_PipeType, "FamilyType")))
                {
                    UtilitiesSS.ShowMessage("message014", true);
                    return Result.Cancelled;
                }
            }

            // Registered before InsertPipes2, and read only after dispatch when StartProtected
            // shows the logger. Registering them in a cancelled run would attach them to a logger
            // with no rows from this command.
            loggerFormClosingEventHandler = new FormClosingEventHandler(this.ConnectSprinklers2DistributionPipe2_FormClosing);
            loggerShowSelectionEventHandler = new EventHandler(this.LoggerDataGrid_SelectionChanged);

            return sprinklerManager.InsertPipes2();
        }

        /// <summary>
        /// When the logger grid's selection changes, the element lists stored in the ElementList
        /// column of every selected row are merged, then shown and selected in the model. A row
        /// that fails to read is skipped so the others still count, and nothing happens if the
        /// column is absent.
        /// </summary>
        void LoggerDataGrid_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridView dataGrid = sender as DataGridView;
                if (dataGrid != null)
                {
                    DataView dataViewSource = dataGrid.DataSource as DataView;
                    if (dataViewSource != null && dataViewSource.Table.Columns.Contains(LoggerByDataTable.ColumnName_ElementList))
                    {
                        var selectedRows = DgvUtils.GetSelectedRows(dataGrid);
                        if (selectedRows != null && selectedRows.Count > 0)
                        {
                            List<Element> list = new List<Element>();
                            foreach (var row in selectedRows)
                            {
                                try
                                {
                                    // The cell is expected to hold a List<Element>. Any other
                                    // content gives null through the `as` cast and adds nothing.
                                    List<Element> listTemp = ((DataRowView)row.DataBoundItem)[LoggerByDataTable.ColumnName_ElementList] as List<Element>;
                                    if (listTemp != null)
                                    {
                                        list.AddRange(listTemp);
                                    }
                                }
                                catch { }
                            }
                            if (list != null && list.Count > 0)
                            {
                                ViewUtils.ShowAndSelectElements(list);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// When the logger form closes, every Element[] in the ElementArray column is collected
        /// from all rows of the underlying DataTable. The DataView's filter and sort are bypassed.
        /// The collected elements are then shown and selected. Errors are ignored so that closing
        /// the form never fails.
        /// </summary>
        void ConnectSprinklers2DistributionPipe2_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                List<Element> list = new List<Element>();
                FormShowData fsd = sender as FormShowData;
                if (fsd != null)
                {
                    DataView dataViewSource = fsd.dataGrid.DataSource as DataView;
                    if (dataViewSource != null)
                    {
                        DataTable dataTable = dataViewSource.Table;
                        if (dataTable.Columns.Contains(LoggerByDataTable.ColumnName_ElementArray))
                        {
                            foreach (var row in dataTable.Rows)
                            {
                                Element[] elems = ((DataRow)row)[LoggerByDataTable.ColumnName_ElementArray] as Element[];
                                if (elems != null)
                                {
                                    foreach (var el in elems)
                                    {
                                        list.Add(el);
                                    }
                                }
                            }
                        }
                    }
                }
                if (list.Count > 0)
                {
                    ViewUtils.ShowAndSelectElements(list);
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Returns the installed library folder plus a unit subfolder and a trailing separator, so
        /// callers can append a file name directly. For example, a metric document gives the base
        /// folder, then "Metric", then the separator. Other unit systems give an empty subfolder,
        /// and Path.Combine then returns the base folder unchanged.
        /// </summary>
        string GetLibraryLocation()
        {
            string libraryType = string.Empty;
            switch (document.DisplayUnitSystem)
            {
                case DisplayUnit.METRIC:
                    libraryType = "Metric";
                    break;
                case DisplayUnit.IMPERIAL:
                    libraryType = "Imperial";
                    break;
            }
            // The `?.` passes null to GetInstalledLibraryLocation when there is no installed
            // component.
            return System.IO.Path.Combine(LibraryUtilities.GetInstalledLibraryLocation(CurrentComponent.InstalledComponent?.LibraryLocation), libraryType) + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Writes unit-prefixed names into the static GlobalConstantsSS fields. For example, a
        /// metric document gets "M_" plus GridMainName plus ".rfa" as the file name, and the same
        /// text without ".rfa" as the family and type names. Other unit systems get no prefix.
        /// </summary>
        void SetGridMainFamilyName()
        {
            string Pref = "";
            switch (document.DisplayUnitSystem)
            {
                case DisplayUnit.METRIC:
                    Pref = "M_";
                    break;
                case DisplayUnit.IMPERIAL:
                    Pref = "I_";
                    break;
            }

            GlobalConstantsSS.GridMainFileName                  = Pref + GlobalConstantsSS.GridMainName             + ".rfa";
            GlobalConstantsSS.GridMainFamilyName                = Pref + GlobalConstantsSS.GridMainName;
            GlobalConstantsSS.GridTypeName                      = Pref + GlobalConstantsSS.GridMainName;

            GlobalConstantsSS.OriginFileName                    = Pref + GlobalConstantsSS.OriginMainName           + ".rfa";
            GlobalConstantsSS.OriginFamilyName                  = Pref + GlobalConstantsSS.OriginMainName;

            GlobalConstantsSS.SprinklerPlanningMarkFileName     = Pref + GlobalConstantsSS.SprinklerPlanningMarkMainName + ".rfa";
            GlobalConstantsSS.SprinklerPlanningMarkFamilyName   = Pref + GlobalConstantsSS.SprinklerPlanningMarkMainName;
        }

        /// <summary>
        /// Builds a design-point rules table and hands it to the complete-system walker shown
        /// modeless. Rule data comes from the spreadsheet path stored under the common rule
        /// parameter set. A null parameter set, or any failure while reading, falls back to the
        /// default rows. The Result follows the walker's dialog result.
        /// </summary>
        Result ShowElementsSystem()
        {
            DataTable dataTableDesignPointSetRules = new DataTable();
            try
            {
                SprinklerManager sprinklerManager = new SprinklerManager(uiApp, GetLibraryLocation(), TransactionGroupName);
                sprinklerManager.ShowMessages = true;
                RuleParameterSetSet rp_set = sprinklerManager.DeserializeRuleParameterSetSet(null, true);
                if (rp_set != null)
                {
                    string designPointPath = rp_set.GetRuleParameterSet(GlobalConstantsSS.Common_Name).GetValueString(GlobalConstantsSS.StandardDPD_Name);
                    TableDataManager tableDataManager = new TableDataManager(uiApp, designPointPath);
                    tableDataManager.Init();
                    // The conversion copies only the needed values into a new table, so the source
                    // table can be disposed immediately afterwards.
                    dataTableDesignPointSetRules = GetDesignPointSetRulesDataTable(tableDataManager.dataTable);
                    tableDataManager.dataTable.Dispose();
                }
                else
                {
                    dataTableDesignPointSetRules = GetDesignPointSetRulesDataTable(new DataTable());
                }
            }
            catch
            {
                dataTableDesignPointSetRules = GetDesignPointSetRulesDataTable(new DataTable());
            }

            CompleteSystemElementsWalkerManager walker = new CompleteSystemElementsWalkerManager();
            walker.uiApp = uiApp;
            walker.DesignPointRulesSetDT = dataTableDesignPointSetRules;

            if (walker.ShowFormWithJustTreeModless() == System.Windows.Forms.DialogResult.OK)
            {
                return Result.Succeeded;
            }
            else
            {
                return Result.Cancelled;
            }
        }

        Result ShowRangeElementsSystem()
        {
            CompleteSystemElementsWalkerManager walker = new CompleteSystemElementsWalkerManager();
            walker.uiApp = uiApp;
            if (walker.ShowFormWithJustTreeModlessForRangePipe() == System.Windows.Forms.DialogResult.OK)
            {
                return Result.Succeeded;
            }
            else
            {
                return Result.Cancelled;
            }
        }

        /// <summary>
        /// Groups the input rows by equal "Sprinkler Count" and "Range Pipe Connection Type", and
        /// writes one output row per group from its largest "Max Sprinkler Count". For example, (4,
        /// Side, 10), (4, Side, 16) and (6, Top, 12) give two rows: Side/4/16 and Top/6/12. Any
        /// connection text other than "Side" becomes Top. Cells that are not int or string make the
        /// casts throw.
        /// </summary>
        DataTable GetDesignPointSetRulesDataTable(DataTable dataTable)
        {
            DataTable dataTableDesignPointSetRules = new DataTable();
            dataTableDesignPointSetRules.Columns.Add("JunctionType", typeof(RangeConnectionType));
            dataTableDesignPointSetRules.Columns.Add("SprinklerCount", typeof(int));
            dataTableDesignPointSetRules.Columns.Add("MaxSprinklerCount", typeof(int));

            List<int> indexesPassed = new List<int>();
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.DefaultView.Sort = "[Range Pipe Connection Type]";
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // indexesPassed marks every row already placed in a group, so each row belongs
                    // to exactly one output group. The scan costs about n² comparisons for n rows.
                    if (!indexesPassed.Contains(i))
                    {
                        int deviceCount = (int)dataTable.Rows[i]["Sprinkler Count"];
                        string connectionType = (string)dataTable.Rows[i]["Range Pipe Connection Type"];

                        List<DataRow> dataRows = new List<DataRow>();
                        for (int j = 0; j < dataTable.Rows.Count; j++)
                        {
                            if (!indexesPassed.Contains(j))
                            {
                                int deviceCount1 = (int)dataTable.Rows[j]["Sprinkler Count"];
                                int deviceCount2 = (int)dataTable.Rows[j]["Max Sprinkler Count"];
                                string connectionType1 = (string)dataTable.Rows[j]["Range Pipe Connection Type"];

                                if (deviceCount == deviceCount1 && connectionType == connectionType1)
                                {
                                    dataRows.Add(dataTable.Rows[j]);
                                    indexesPassed.Add(j);
                                }
                            }
                        }

                        if (dataRows != null && dataRows.Count > 0)
                        {
                            dataRows = dataRows.OrderByDescending(x => x["Max Sprinkler Count"]).ToList();
                            DataRow dataRowDSPR = dataTableDesignPointSetRules.NewRow();
                            dataRowDSPR["JunctionType"] = (string)dataRows[0]["Range Pipe Connection Type"] ==
                                "Side" ? RangeConnectionType.Side : RangeConnectionType.Top;
                            dataRowDSPR["SprinklerCount"] = (int)dataRows[0]["Sprinkler Count"];
                            dataRowDSPR["MaxSprinklerCount"] = (int)dataRows[0]["Max Sprinkler Count"];
                            dataTableDesignPointSetRules.Rows.Add(dataRowDSPR);
                        }
                    }
                }
            }
            else
            {
                // With no input rows, two identical rows are returned: Side, SprinklerCount -1,
                // MaxSprinklerCount 18.
                DataRow dataRowDSPR = dataTableDesignPointSetRules.NewRow();
                dataRowDSPR["JunctionType"] = RangeConnectionType.Side;
                dataRowDSPR["SprinklerCount"] = -1;
                dataRowDSPR["MaxSprinklerCount"] = 18;
                dataTableDesignPointSetRules.Rows.Add(dataRowDSPR);

                DataRow dataRowDSPL = dataTableDesignPointSetRules.NewRow();
                dataRowDSPL["JunctionType"] = RangeConnectionType.Side;
                dataRowDSPL["SprinklerCount"] = -1;
                dataRowDSPL["MaxSprinklerCount"] = 18;
                dataTableDesignPointSetRules.Rows.Add(dataRowDSPL);
            }

            return dataTableDesignPointSetRules;
        }

        Result SelectElementsSystem()
        {
            SystemElementsWalkerManager walker = new SystemElementsWalkerManager(true, false, false);
            walker.ShowSelectedElementsSystem(uiApp, "System Element Walker");
            
            return Result.Succeeded;
        }

        /// <summary>
        /// Uses the selected elements, or one picked element, to find the distinct spaces involved.
        /// It then selects every family instance of the allowed categories in those spaces. When
        /// nothing is selected or picked, it returns Succeeded and changes nothing.
        /// </summary>
        Result SelectInSpaces()
        {
            List<Element> allSelectedAllowedElements = GetSelectedAllowedElements(uiApp);
            if (allSelectedAllowedElements.Count > 0)
            {
                List<string> uniqueSpaceIds =   allSelectedAllowedElements.Select(item => new { item, Value = ElementInfoCS.GetSpatialElement(item) })
                                                .Where(b => (object)b.Value != null)
                                                .Select(b => new { b, uid = b.Value.UniqueId })
                                                .Select(b => b.uid).Distinct().ToList();
                List<SpatialElement> allowedSpatialElements2 = uniqueSpaceIds.Select(spaceId => CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, spaceId) as SpatialElement).Where(spatialElement => spatialElement != null).ToList();
                List<FamilyInstance> allowedElements = SpatialElementExt.GetAllFamilyInstancesInSpatialElements(allowedSpatialElements2, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt);
                SelectionUtils.SelectElements(uiApp.ActiveUIDocument, allowedElements, true);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Takes the current selection limited to the allowed categories. Only when that is empty
        /// does it prompt for a single pick, so the list can come back empty if the user cancels.
        /// </summary>
        public static List<Element> GetSelectedAllowedElements(UIApplication uiApp)
        {
            List<Element> allAllowedElements = SelectionUtils.GetElementsFromSelection(uiApp.ActiveUIDocument, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt, null);
            if (allAllowedElements.Count == 0)
            {
                Element SelectedElementFromModel = PromptUserToSelectSingleElement2(uiApp, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt);
                if (SelectedElementFromModel != null)
                {
                    allAllowedElements.Add(SelectedElementFromModel);
                }
            }
            return allAllowedElements;
        }

        /// <summary>
        /// Keeps only selected FamilyInstances that carry a valid entity of the RvtGroup schema.
        /// When the schema is null, nothing from the selection is kept. The prompt runs only when
        /// the selection had no allowed elements at all, and the picked element goes into the list
        /// without the schema check.
        /// </summary>
        public static List<FamilyInstance> GetSelectedAllowedElementsWithGroup(UIApplication uiApp)
        {
            List<FamilyInstance> allAllowedElements = new List<FamilyInstance>();
            List<Element> allSelectedElements = SelectionUtils.GetElementsFromSelection(uiApp.ActiveUIDocument, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt, null);
            Schema schema = RvtGroup.GetSchema();
            if (schema != null)
            {
                foreach (var item in allSelectedElements)
                {
                    if (item.GetEntity(schema).IsValid() && item as FamilyInstance != null)
                    {
                        FamilyInstance famItem = item as FamilyInstance;
                        allAllowedElements.Add(famItem);
                    }
                }
            }

            if (allSelectedElements.Count == 0)
            {
                Element SelectedElementFromModel = PromptUserToSelectSingleElement2(uiApp, GlobalConstantsSS.allowedChangeInSpaceCategoriesIdsInt);
                if (SelectedElementFromModel != null && SelectedElementFromModel as FamilyInstance != null)
                {
                    allAllowedElements.Add(SelectedElementFromModel as FamilyInstance);
                }
            }

            return allAllowedElements;
        }

        /// <summary>
        /// Prompts for one element restricted to the given category ids and shows their names in
        /// the status prompt. Cancelling the pick makes PickObject throw, and that exception is
        /// caught here and returns null.
        /// </summary>
        public static Element PromptUserToSelectSingleElement2(UIApplication uiApp, List<long> allowedCategories)
        {
            string cats = CategoryUtils.GetStringCategories(uiApp, allowedCategories);
            string statusPrompt = Localization.GetString("messageSelectElementOf", cats);
            SelectionFilterWithNeededCategories selectionFilter = new SelectionFilterWithNeededCategories();
            selectionFilter.NeededCatIds = allowedCategories;

            try
            {
                var pickedReference = uiApp.ActiveUIDocument.Selection.PickObject(ObjectType.Element, selectionFilter, statusPrompt);
                if (pickedReference != null)
                {
                    return uiApp.ActiveUIDocument.Document.GetElement(pickedReference);
                }
                return null;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Checks which required families are already loaded and loads the missing ones from the
        /// unit and graphic-standard library. An open global transaction is committed before the
        /// scan and started again after it, so the loads run inside the restarted transaction. All
        /// errors are swallowed.
        /// </summary>
        void LoadUnloadedFamilies()
        {
            try
            {
                List<Element> alElements = new FilteredElementCollector(document).OfClass(typeof(Family)).ToList();

                bool restartTransaction = false;
                if (GlobalTransaction.Transaction != null && GlobalTransaction.Transaction.GetStatus() == TransactionStatus.Started)
                {
                    GlobalTransaction.Transaction.Commit();
                    restartTransaction = true;
                }

                bool haveOriginFamily = false;
                bool havePlanningFamily = false;
                foreach (var item in alElements)
                {
                    // The origin family counts as present only if its name matches,
                    // IS_PRESET_VISIBLE reads 0 (a missing parameter reads -1 and fails), and the
                    // family passes IsValidOriginFamily. The planning mark family counts by name
                    // alone.
                    if (item != null && item.Name == GlobalConstantsSS.OriginFamilyName &&
                        ParameterUtilsAc.GetParameterValueAsInteger(item, BuiltInParameter.IS_PRESET_VISIBLE, -1) == 0 &&
                        item as Family != null && InsertMehods.IsValidOriginFamily(item as Family))
                    {
                        haveOriginFamily = true;
                    }
                    if (item != null && item.Name == GlobalConstantsSS.SprinklerPlanningMarkFamilyName)
                    {
                        havePlanningFamily = true;
                    }
                }

                if (restartTransaction)
                {
                    GlobalTransaction.Transaction.Start();
                }

                string libraryLocation = LibraryUtilities.GetInstalledLibraryLocation(CurrentComponent.InstalledComponent?.LibraryLocation);
                string libraryWithGraphicStandard = LibraryUtilities.GetLibraryLocation(document.DisplayUnitSystem, libraryLocation, true);
                bool showDialogBox = false;
                LoadFamilyResult lfr = default(LoadFamilyResult);
                // A missing or invalid origin family is loaded with overwrite, so an existing
                // family with that name is replaced. The planning mark family is loaded with the
                // plain loader.
                if (!haveOriginFamily)
                {
                    FamilyLoaderUtilities.LoadFamilyOverwriteExisting(uiApp, libraryWithGraphicStandard + GlobalConstantsSS.OriginFileName, showDialogBox, ref lfr, ConfigAppDomain.GetComponentDisplayName());
                }

                if (!havePlanningFamily)
                {
                    FamilyLoaderUtilities.LoadFamily(uiApp, libraryWithGraphicStandard + GlobalConstantsSS.SprinklerPlanningMarkFileName, showDialogBox, ref lfr, ConfigAppDomain.GetComponentDisplayName(), false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the space, then opens a published transaction and makes sure the needed families
        /// are present. Next it picks a wall, by prompt or by point at the space's elevation, and a
        /// symbol. It builds a grid sized from the wall, places its subcomponents and opens the
        /// parameter form. The result stays Cancelled unless that form runs, and exceptions are
        /// reported in a message.
        /// </summary>
        Result InsertVirtualGrid()
        {
            Result result = Result.Cancelled;
            try
            {
                SpatialElement space = null;
                Element spaceEl = SelectionUtils.GetElementInSpace(uiApp.ActiveUIDocument);
                if (spaceEl != null)
                {
                    space = ElementInfoCS.GetSpatialElement(spaceEl);
                }
                if (space == null)
                {
                    // Returns before the transaction is created, so nothing needs to be rolled
                    // back on this path.
                    MessageBoxUtilities.ShowMessage("messageNoSpaceFound", MessageBoxIcon.Information);
                    return Result.Cancelled;
                }
                Transaction transaction = new Transaction(document, "InsertVirtualGrid");
                transaction.Start();
                GlobalTransaction.Transaction = transaction;
                LoadUnloadedFamilies();

                Wall wall = SelectionUtils.PromptUserToSelectInModel(uiApp, ObjectType.Element, new MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Walls }, false), Localization.GetString("messageSelectWall"), true) as Wall;
                if (wall == null)
                {
                    wall = VGSelectionUtilities.PickWallByPoint(uiApp.ActiveUIDocument, space.GetLocationPointPoint().Z, "");
                }
                if (wall != null)
                {
                    FamilySymbol symbol = PlacementGridUtilities.PromptToSelectThrowSymbol(uiApp, Localization.GetString("globalCaptionSelectVGSymbol"));
                    if (symbol != null)
                    {
                        VirtualGrid raster = new VirtualGrid(document, space, wall, symbol);
                        VirtualGridInfo info = new VirtualGridInfo(wall);
                        raster.CalculateBoundingRectangle(document, info);
                        raster.SetInfo(info);
                        // The elevation is the grid's diffuser elevation plus the level elevation.
                        // For example, 9 above a level at 10 places diffusers at Z = 19.
                        raster.RecalculateDiffuserElevation(new XYZ(0, 0, raster.Diffuser_Elevation + space.GetLevel().Elevation));
                        var fi = raster.PlaceSubComponents(document, symbol, "", null, true);
                        if (fi != null)
                        {
                            DiffuserInsertManager diffuserInsertManager = new DiffuserInsertManager();
                            VirtualGridManager insertManagerWithSprinkler = new VirtualGridManager(fi, diffuserInsertManager, space, true);
                            if (insertManagerWithSprinkler.GridInfo != null)
                            {
                                result = insertManagerWithSprinkler.ShowChangeParametersForm("");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxUtilities.ShowMessage1(string.Format(Localization.GetString("messageUnexpectedErrorWithErrorMessage"), e.ToString()), MessageBoxIcon.Warning, true);
            }

            try
            {
                // The global reference is used instead of the local variable because
                // LoadUnloadedFamilies may have committed and restarted it. The commit runs after
                // both success and a reported exception.
                if (GlobalTransaction.Transaction != null && GlobalTransaction.Transaction.GetStatus() == TransactionStatus.Started)
                {
                    GlobalTransaction.Transaction.Commit();
                }
            }
            catch
            {

            }
            return result;
        }
        
        /// <summary>
        /// Runs the system walker in design-point mode inside its own transaction. OK commits and
        /// returns Succeeded; any other dialog result rolls back. After an exception the
        /// transaction is committed but Cancelled is returned, so the group rollback still discards
        /// it.
        /// </summary>
        Result SetDesignPoints()
        {
            Transaction transaction = new Transaction(document);
            transaction.Start(TransactionGroupName);
            try
            {
                SystemElementsWalkerManager walker = new SystemElementsWalkerManager();
                walker.DesignPointMode = true;
                if (walker.ShowSelectedElementsSystem(uiApp, "System Element Walker") == System.Windows.Forms.DialogResult.OK)
                {
                    transaction.Commit();
                    return Result.Succeeded;
                }
                else
                {
                    transaction.RollBack();
                    return Result.Cancelled;
                }
            }
            catch (Exception)
            {

            }
            transaction.Commit();
            return Result.Cancelled;
        }

        /// <summary>
        /// Gets a grid element from the selection or a prompt, finds its space, recalculates the
        /// diffuser elevation at the element, and opens the parameter form. The published
        /// transaction is committed on every path. A result other than Succeeded then undoes the
        /// work through the group rollback in StartProtected.
        /// </summary>
        Result ManageVirtualGrid()
        {
            Result result = Result.Cancelled;
            Transaction transaction = new Transaction(document, "InsertToVirtualGridAndGroup");
            GlobalTransaction.Transaction = transaction;
            transaction.Start();
            try
            {
                var sprinkler = VirtualGridSubcomponent.GetVirtualGridFromSelectionOrPrompt(document, new SprinklerMarkAndHiddenGroupSelectionFilter());
                // The global reference is cleared before the commit, so no helper holds a
                // transaction that has already ended.
                if (sprinkler == null)
                {
                    GlobalTransaction.Transaction = null;
                    try
                    {
                        transaction.Commit();
                    }
                    catch { }
                    return Result.Cancelled;
                }
                SpatialElement space = ElementInfoCS.GetSpatialElement(sprinkler);
                if (space != null)
                {
                    DiffuserInsertManager diffuserInsertManager = new DiffuserInsertManager();
                    VirtualGridManager insertManagerWithSprinkler = new VirtualGridManager(sprinkler, diffuserInsertManager, space, true);
                    if (insertManagerWithSprinkler.GridInfo != null)
                    {
                        try
                        {
                            insertManagerWithSprinkler.RecalculateDiffuserElevation(sprinkler.GetLocationPointPoint());
                        }
                        catch { }

                        // When the grid data asks for a floor replacement, a temporary floor is
                        // created at the diffuser elevation inside this transaction. It is handed
                        // to the insert manager before the form opens.
                        if (insertManagerWithSprinkler.GridInfo.FaceBasedReplaceWithFloor)
                        {
                            Floor createdFloor = InsertMehods.CreteTmpFloor(space, insertManagerWithSprinkler.GridInfo.Diffuser_Elevation);
                            insertManagerWithSprinkler.InsertManager.TmpFloor = createdFloor;
                        }

                        result = insertManagerWithSprinkler.ShowChangeParametersForm("");
                    }
                }
                else
                {
                    MessageBoxUtilities.ShowMessage("messageNoSpaceFound", MessageBoxIcon.Information);
                    result = Result.Cancelled;
                }
            }
            catch
            {

            }
            GlobalTransaction.Transaction = null;
            transaction.Commit();
            return result;
        }
    }
}
