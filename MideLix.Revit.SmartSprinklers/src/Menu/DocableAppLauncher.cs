/*
 * Builds the dockable menu this add-in hands to its host. CreateDocableAplicationMenus first sets
 * the UI language. It then creates one DockableMenuItem per command class and files the items into
 * four DocableMenuGroup objects: Virtual Grid, Configuration, Insert/Modify Sprinklers and Help.
 * The groups are added to one DocableMenu in that order, and the menu is returned. Every item is
 * built the same way, from its command type's full name, a label looked up by resource key, and
 * this assembly's file path. Because the class derives from MarshalByRefObject, a caller in
 * another AppDomain works with it through a proxy rather than a copy.
 */
using System;
using System.Text;
using System.Reflection;

using MideLix.Revit.SmartSprinklers.Commands;
using MideLix.Revit.SmartSprinklers.Properties;
using MideLix.Utilities.AppDomainUtils;
using Ac.Mui;
using Autodesk.Revit.UI;
using Ac.AppApi.Controllers.Interfaces;
using Ac.AppApi.Models.Menu;

namespace MideLix.Revit.SmartSprinklers.Menu
{
    [Serializable]
    public class DocableAppLauncher : MarshalByRefObject, IDocableMenuCreator
    {
        /// <summary>
        /// The uiApp argument is never read, so the menu depends only on the chosen language, the
        /// resource strings and the command types named below.
        /// </summary>
        public DocableMenu CreateDocableAplicationMenus(UIApplication uiApp)
        {
            // The language must be set before the first GetString call, so that every label and
            // group title below is looked up in the chosen language; "en" is the value passed to
            // GetDesiredLanguage.
            Localization.Language = ConfigAppDomain.GetDesiredLanguage("en");
            bool licenseOK = true;

            DocableMenu dm = new DocableMenu();

            // This is the file path of the assembly holding this code, and the same path is given
            // to every item in the menu.
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // ----------------------------------------------------------------------
            // Group 0
            // ----------------------------------------------------------------------
            DockableMenuItem menuInsertVirtualGrid;
            // The command type's full name fills both the first and the fourth argument, taken
            // from typeof rather than written as text, so both stay correct if the class is
            // renamed. The label is looked up by key alone.
            menuInsertVirtualGrid = new DockableMenuItem(
                typeof(cInsertVirtualGrid).FullName,
                Localization.GetString("menuItemInsertVirtualGrid"),
                assemblyPath,
                typeof(cInsertVirtualGrid).FullName);

            DockableMenuItem menuInsertToVirtualGrid;
            menuInsertToVirtualGrid = new DockableMenuItem(
                typeof(cInsertToVirtualGrid).FullName,
                Localization.GetString("menuItemInsertToVirtualGrid"),
                assemblyPath,
                typeof(cInsertToVirtualGrid).FullName);

            DockableMenuItem menuManageVirtualGrid;
            menuManageVirtualGrid = new DockableMenuItem(
                typeof(cManageVirtualGrid).FullName,
                Localization.GetString("menuItemManageVirtualGrid"),
                assemblyPath,
                typeof(cManageVirtualGrid).FullName);

            DocableMenuGroup dmVirtualGridGroup = new DocableMenuGroup();
            // Group titles use the two-argument GetString, with English text passed beside the
            // key, while item labels pass only a key.
            dmVirtualGridGroup.Definition.Text = Localization.GetString("labelVirtualGridGroup", "Virtual Grid");
            // Items appear in the group in the order of these Add calls, so reordering the calls
            // reorders the menu.
            dmVirtualGridGroup.MenuItems.Add(menuInsertVirtualGrid);
            dmVirtualGridGroup.MenuItems.Add(menuInsertToVirtualGrid);
            dmVirtualGridGroup.MenuItems.Add(menuManageVirtualGrid);

            // Groups are stored in the order they are added: Virtual Grid first, then
            // Configuration, Insert/Modify Sprinklers and Help.
            dm.MenuGroups.Add(dmVirtualGridGroup);

            // ----------------------------------------------------------------------
            // Group 1
            // ----------------------------------------------------------------------
            DockableMenuItem menuDefaultConfiguration;
            menuDefaultConfiguration = new DockableMenuItem(
                typeof(cDefaultConfiguration).FullName,
                Localization.GetString("menuItemDefaultConfiguration"),
                assemblyPath,
                typeof(cDefaultConfiguration).FullName);

            DockableMenuItem menuReadSprinklersConfiguration;
            menuReadSprinklersConfiguration = new DockableMenuItem(
                typeof(cReadSprinklerConfiguration).FullName,
                Localization.GetString("menuItemReadSprinklerConfiguration"),
                assemblyPath,
                typeof(cReadSprinklerConfiguration).FullName);

            DocableMenuGroup dmConfigurationGroup = new DocableMenuGroup();
            dmConfigurationGroup.Definition.Text = Localization.GetString("labelConfigurationGroup", "Configuration");
            dmConfigurationGroup.MenuItems.Add(menuDefaultConfiguration);
            dmConfigurationGroup.MenuItems.Add(menuReadSprinklersConfiguration);

            dm.MenuGroups.Add(dmConfigurationGroup);

            // ----------------------------------------------------------------------
            // Group 2
            // ----------------------------------------------------------------------
            DocableMenuGroup dmMangeGroup = new DocableMenuGroup();
            // The key labelMangeGroup is used as spelled and has to match the resource name
            // exactly as written.
            dmMangeGroup.Definition.Text = Localization.GetString("labelMangeGroup", "Insert/Modify Sprinklers");
            DockableMenuItem menuConnectSprinklers2MainPipe;
            // The variable name, the label key menuItemInsertPipes and the command type all differ
            // here. The item is tied to cConnectSprinklers2DistributionPipe2 through both
            // type-name arguments, whatever the variable is called.
            menuConnectSprinklers2MainPipe = new DockableMenuItem(typeof(cConnectSprinklers2DistributionPipe2).FullName,
                Localization.GetString("menuItemInsertPipes"),
                assemblyPath,
                typeof(cConnectSprinklers2DistributionPipe2).FullName);
            DockableMenuItem menuReCreatePipesInRange;
            menuReCreatePipesInRange = new DockableMenuItem(typeof(cUpdateRangePipes2).FullName,
                Localization.GetString("menuItemUpdateRangePipes2"),
                assemblyPath,
                typeof(cUpdateRangePipes2).FullName);
            DockableMenuItem menuConnectSprinklers2RangePipes;
            menuConnectSprinklers2RangePipes = new DockableMenuItem(typeof(cConnectSprinklers2RangePipesD).FullName,
                Localization.GetString("menuItemInsertPipesRangeD"),
                assemblyPath,
                typeof(cConnectSprinklers2RangePipesD).FullName);

            DockableMenuItem menuConnectSprinklers2Pipe2;
            menuConnectSprinklers2Pipe2 = new DockableMenuItem(typeof(cConnectSprinklers2PipeD).FullName,
                Localization.GetString("menuItemInsert2PipeRangeD"),
                assemblyPath,
                typeof(cConnectSprinklers2PipeD).FullName);

            DockableMenuItem menuInsertFittings;
            menuInsertFittings = new DockableMenuItem(typeof(cInsertFittings).FullName,
                Localization.GetString("menuItemInsertFittings"),
                assemblyPath,
                typeof(cInsertFittings).FullName);

            DockableMenuItem menuShowElementsSystem;
            menuShowElementsSystem = new DockableMenuItem(typeof(cShowElementsSystem).FullName,
                Localization.GetString("menuItemShowElementsSystem"),
                assemblyPath,
                typeof(cShowElementsSystem).FullName);


            DockableMenuItem menuCalculatePipeSystemDiameters;
            menuCalculatePipeSystemDiameters = new DockableMenuItem(typeof(cCalculatePipeSystemDiameters).FullName,
                Localization.GetString("menuItemCalculatePipeSystemDiameters"),
                assemblyPath,
                typeof(cCalculatePipeSystemDiameters).FullName);

            DockableMenuItem menuCalculateDistributionPipeDiameters;
            menuCalculateDistributionPipeDiameters = new DockableMenuItem(typeof(cCalculateDistributionPipeDiameters).FullName,
                Localization.GetString("menuItemCalculateDistributionPipeDiameters"),
                assemblyPath,
                typeof(cCalculateDistributionPipeDiameters).FullName);

            // The eight items created above are added first, in this order. Up to three
            // interference checks follow, then the two trigger items, for thirteen items when the
            // licenseOK block runs.
            dmMangeGroup.MenuItems.Add(menuConnectSprinklers2MainPipe);
            dmMangeGroup.MenuItems.Add(menuReCreatePipesInRange);
            dmMangeGroup.MenuItems.Add(menuConnectSprinklers2RangePipes);

            dmMangeGroup.MenuItems.Add(menuConnectSprinklers2Pipe2);
            dmMangeGroup.MenuItems.Add(menuInsertFittings);
            dmMangeGroup.MenuItems.Add(menuShowElementsSystem);

            dmMangeGroup.MenuItems.Add(menuCalculatePipeSystemDiameters);
            dmMangeGroup.MenuItems.Add(menuCalculateDistributionPipeDiameters);

            // The three interference-check items are created and added only inside this block, so
            // they sit between the diameter calculations and the trigger items.
            if (licenseOK)
            {
                DockableMenuItem menuInterferenceCheck;
                menuInterferenceCheck = new DockableMenuItem(typeof(cInterferenceCheck).FullName,
                    Localization.GetString("menuItemInterferenceCheck"),
                    assemblyPath,
                    typeof(cInterferenceCheck).FullName);

                DockableMenuItem menuSprinklerInterferenceCheck;
                menuSprinklerInterferenceCheck = new DockableMenuItem(typeof(cSprinklerTypeInterferenceCheck).FullName,
                    Localization.GetString("menuItemSprinklerTypeInterferenceCheck"),
                    assemblyPath,
                    typeof(cSprinklerTypeInterferenceCheck).FullName);

                DockableMenuItem menuSprinklerSystemInterferenceCheck;
                menuSprinklerSystemInterferenceCheck = new DockableMenuItem(typeof(cSprinklerSystemInterferenceCheck).FullName,
                    Localization.GetString("menuItemSprinklerSystemInterferenceCheck"),
                    assemblyPath,
                    typeof(cSprinklerSystemInterferenceCheck).FullName);

                // Add items to group
                dmMangeGroup.MenuItems.Add(menuInterferenceCheck);
                dmMangeGroup.MenuItems.Add(menuSprinklerInterferenceCheck);
                dmMangeGroup.MenuItems.Add(menuSprinklerSystemInterferenceCheck);

            }
            DockableMenuItem menuTrigerOn;
            menuTrigerOn = new DockableMenuItem(typeof(cTriggerOn).FullName,
                Localization.GetString("menuItemTriggerOn"),
                assemblyPath,
                typeof(cTriggerOn).FullName);

            DockableMenuItem menuTrigerOff;
            menuTrigerOff = new DockableMenuItem(typeof(cTriggerOff).FullName,
                Localization.GetString("menuItemTriggerOff"),
                assemblyPath,
                typeof(cTriggerOff).FullName);

            // The trigger items are added after the conditional block, so they are the last two
            // entries of this group whether or not the interference checks were added.
            dmMangeGroup.MenuItems.Add(menuTrigerOn);
            dmMangeGroup.MenuItems.Add(menuTrigerOff);

            dm.MenuGroups.Add(dmMangeGroup);

            // ----------------------------------------------------------------------
            // Group 3
            // ----------------------------------------------------------------------
            DockableMenuItem menuHelpOnline;
            // The two Help items use a five-argument constructor whose last argument is a 16x16
            // image from Properties.Resources; no other item in this menu is given an image.
            menuHelpOnline = new DockableMenuItem(typeof(cEHelp).FullName,
                Localization.GetString("menuItemEHelp"),
                assemblyPath,
                typeof(cEHelp).FullName,
                Properties.Resources.icon_16x16_Help);
            DockableMenuItem menuAbout;
            menuAbout = new DockableMenuItem(typeof(cAbout).FullName,
                Localization.GetString("menuItemAbout"),
                assemblyPath,
                typeof(cAbout).FullName,
                Properties.Resources.icon_16x16_about1);

            DocableMenuGroup dmHelpGroup = new DocableMenuGroup();
            dmHelpGroup.Definition.Text = Localization.GetString("labelHelp", "Help");

            dmHelpGroup.MenuItems.Add(menuHelpOnline);
            dmHelpGroup.MenuItems.Add(menuAbout);

            // The Help group is added last, so it ends the menu.
            dm.MenuGroups.Add(dmHelpGroup);

            return dm;
        }
    }
}
