using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.Commands;
using MideLix.Revit.SmartSprinklers.Menu;
using Xunit;

namespace SmartSprinklers.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartupBuildsTheRibbonWithEveryMenuCommand()
        {
            // Starts as the MEP product; the next test covers the unified product.
            var controlled = new UIControlledApplication(new ControlledApplication(ProductType.MEP));

            Assert.Equal(Result.Succeeded, new App().OnStartup(controlled));

            // Exactly one pulldown is expected across all tabs and panels; Single throws
            // otherwise.
            var buttons = controlled.GetRibbonTabNames().SelectMany(t => controlled.GetRibbonPanels(t))
                .SelectMany(p => p.GetItems()).OfType<PulldownButton>().Single().GetItems();
            // No update server answers here, so the update item must be absent from the 20 items.
            Assert.Equal(20, buttons.Count);
            Assert.Contains(buttons, b => b.ClassName == typeof(cConnectSprinklers2DistributionPipe2).FullName && b.ItemText == "Insert Pipes");
            Assert.DoesNotContain(buttons, b => b.ClassName == typeof(commandUpdate).FullName);
        }

        [Fact]
        public void StartupInTheUnifiedRevitProductBuildsTheRibbonToo()
        {
            var controlled = new UIControlledApplication(new ControlledApplication(ProductType.Revit));

            new App().OnStartup(controlled);

            // Exactly one panel is built under the unified product as well.
            Assert.Single(controlled.GetRibbonTabNames().SelectMany(t => controlled.GetRibbonPanels(t)));
        }

        [Fact]
        public void DockableMenuListsTheRibbonCommandsInFourGroups()
        {
            var menu = new DocableAppLauncher().CreateDocableAplicationMenus(new UIApplication(new Application()));

            // Item counts per group, in menu order.
            Assert.Equal(new[] { 3, 2, 13, 2 }, menu.MenuGroups.Select(g => g.MenuItems.Count).ToArray());
        }

        [Fact]
        public void CoreCommandStopsAtTheRefusedLicence()
        {
            var harness = new JobHarness();
            // Counted before the run to prove that the refused licence left the model untouched.
            int before = new FilteredElementCollector(harness.Document).WhereElementIsNotElementType().GetElementCount();
            Result result = Result.Succeeded;
            string message = "";

            // Executed directly, without RunBehindLicence, so the licence check is not passed.
            harness.AnswerWindows(() => result = new cInsertVirtualGrid().Execute(new ExternalCommandData { Application = harness.UiApp }, ref message, new ElementSet()));

            Assert.Equal(Result.Failed, result);
            Assert.Contains("Licence", harness.WindowsSeen);
            Assert.Equal(before, new FilteredElementCollector(harness.Document).WhereElementIsNotElementType().GetElementCount());
        }

        [Fact]
        public void AboutShowsTheAboutBox()
        {
            var harness = new JobHarness();
            string message = "";

            harness.AnswerWindows(() => Assert.Equal(Result.Succeeded, new cAbout().Execute(new ExternalCommandData { Application = harness.UiApp }, ref message, new ElementSet())));

            Assert.Contains(harness.WindowsSeen, t => t.StartsWith("About"));
        }
    }
}
