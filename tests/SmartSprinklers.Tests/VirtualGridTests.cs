using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.Geometry;
using MideLix.Revit.Extentions.InsertElements.Grouping;
using MideLix.Revit.Extentions.InsertElements.HiddenGroup;
using MideLix.Revit.Extentions.InsertElements.VirtualGrid;
using MideLix.Revit.SmartSprinklers.AutoUpdate;
using Xunit;

namespace SmartSprinklers.Tests
{
    public class VirtualGridTests
    {
        [Fact]
        public void InsertVirtualGridLaysSprinklersOutInTheSpaceAlongTheWall()
        {
            var harness = new JobHarness();

            // Each input line is one picked element id, in pick order, as with the single pick in
            // the selection test.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cInsertVirtualGrid", "600\n500\n", SetFields(("SpacingY", 2), ("OffsetY", 1))));

            FamilyInstance hidden = Instances(harness.Document).Single(HiddenGroupUtilities.IsHiddenGroupElement);
            Assert.Equal("M_Sprinkler_Grid_Origin", hidden.Symbol.FamilyName);
            Assert.Equal(new[] { "1.5,1,3", "1.5,3,3", "4.5,1,3", "4.5,3,3" }, Sprinklers(harness.Document, RvtGroup.GetGroup(hidden)).Select(f => Metres(f.GetLocationPointPoint())));
            Assert.Equal(new[] { "Select the virtual grid family type", "Manage Virtual Grid" }, Windows(harness));
        }

        [Fact]
        public void InsertToVirtualGridPutsTheChosenTypeOnTheGridPoints()
        {
            var harness = new JobHarness("grids.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cInsertToVirtualGrid", "611\n", form =>
            {
                if (form.Controls.Find("Symbols", true).FirstOrDefault() is ListBox list)
                {
                    list.SelectedItem = list.Items.Cast<string>().Single(s => s.Contains("Planning"));
                }
                return false;
            }));

            var marks = RvtGroup.GetGroupElements(harness.Document, "A").Where(f => f.Symbol.Id.Value == 141).Select(f => f.GetLocationPointPoint());
            Assert.Equal(Sprinklers(harness.Document, "A").Select(f => f.GetLocationPointPoint().ToString()), marks.Select(p => p.ToString()));
        }

        [Fact]
        public void ManageVirtualGridLaysTheGridOutWithTheNewSpacing()
        {
            var harness = new JobHarness("grids.rvtxt");

            // 6.5617 ft is about 2 m.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cManageVirtualGrid", "611\n", SetFields(("SpacingX", 6.5617M))));

            Assert.Equal(6, Sprinklers(harness.Document, "A").Count);
            // The grid's old sprinklers are replaced, while the other group's sprinkler stays.
            Assert.Null(harness.Document.GetElement(new ElementId(611)));
            Assert.NotNull(harness.Document.GetElement(new ElementId(621)));
        }

        [Fact]
        public void ManageHiddenGroupLaysTheGridOutAtTheNewElevation()
        {
            var harness = new JobHarness("grids.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cManageHiddenGroup", "610\n", SetFields(("Elevation", 8))));

            // Five elements: the hidden origin and its four sprinklers. Z is rounded to absorb
            // float noise.
            Assert.Equal(new[] { 8.0, 8.0, 8.0, 8.0, 8.0 }, RvtGroup.GetGroupElements(harness.Document, "A").Select(f => Math.Round(f.GetLocationPointPoint().Z, 6)));
        }

        [Fact]
        public void AGridLeftWithNoPointInItsSpaceKeepsItsTypeForTheNextLayOut()
        {
            var harness = new JobHarness("grids.rvtxt");

            // Nothing is left in the space at this elevation. The job's result is not checked
            // here; only what it leaves behind is.
            harness.RunBehindLicence("cManageVirtualGrid", "611\n", SetFields(("Elevation", 11)));
            Assert.Empty(Sprinklers(harness.Document, "A"));

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cManageHiddenGroup", "610\n", SetFields(("Elevation", 8))));
            // The new points take the type of the removed sprinklers.
            Assert.Equal(new long[] { 101, 101, 101, 101 }, Sprinklers(harness.Document, "A").Select(f => f.Symbol.Id.Value));
        }

        [Theory]
        [InlineData("cSelectSprinklersByGroup", 610, new long[] { 611, 612, 613, 614 })]
        [InlineData("cSelectAllVGSubcomponents", 611, new long[] { 610, 620 })]
        [InlineData("cSelectSameGroupVgSubcomponents", 611, new long[] { 610 })]
        [InlineData("cSelectAllInSpaces", 630, new long[] { 611, 612, 613, 614, 621, 630, 631 })]
        public void SelectionJobsSelectTheirElements(string action, long picked, long[] selected)
        {
            var harness = new JobHarness("grids.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence(action, picked + "\n"));

            // Selection order is not relied on, so ids are sorted to match the ascending expected
            // arrays.
            Assert.Equal(selected, harness.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(i => i.Value).OrderBy(v => v));
        }

        [Fact]
        public void TriggerOnLaysTheGridsOfAChangedSpaceOutAgain()
        {
            var harness = new JobHarness("grids.rvtxt");
            try
            {
                Assert.Equal(Result.Succeeded, harness.RunBehindLicence("menuItemTriggerOn"));

                // -6.56168 ft is -2 m along X.
                MoveWall(harness.Document, 503, -6.56168);

                Assert.Equal(6, Sprinklers(harness.Document, "A").Count);
                Assert.Equal(new[] { "MideLix" }, Windows(harness));
            }
            finally
            {
                // The updater registry outlives the document, so the updater registered by the
                // trigger is removed even when an assertion fails.
                TrigerUpdater.UnregisterUpdater(harness.Document.Application.ActiveAddInId);
            }
        }

        [Fact]
        public void TriggerOffLeavesTheGridsOfAChangedSpace()
        {
            var harness = new JobHarness("grids.rvtxt");
            // Registered first so that turning the trigger off has something to remove.
            TrigerUpdater.RegisterUpdater(harness.Document.Application.ActiveAddInId);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("menuItemTriggerOff"));
            MoveWall(harness.Document, 503, -6.56168);

            Assert.False(UpdaterRegistry.IsUpdaterRegistered(new TrigerUpdater(harness.Document.Application.ActiveAddInId).GetUpdaterId()));
            // The same ids mean the grid was not laid out again after the wall moved.
            Assert.Equal(new long[] { 611, 612, 613, 614 }, Sprinklers(harness.Document, "A").Select(f => f.Id.Value));
        }

        [Fact]
        public void LoadSprinklerDistributionGridLoadsTheFamilyOfTheModelsUnitsOnce()
        {
            var harness = new JobHarness("grids.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cLoadSprinklerDistributionGrid"));
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cLoadSprinklerDistributionGrid"));

            Family family = new FilteredElementCollector(harness.Document).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == "I_Sprinkler_Distribution_Grid");
            // Loading twice must not add a second family or type.
            Assert.Single(new FilteredElementCollector(harness.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>(), s => s.Family == family);
        }

        [Fact]
        public void GridPointsFillTheSpaceAlongTheWallAndStayInside()
        {
            Document document = new JobHarness("grids.rvtxt").Document;
            string[] Points(long space, long wall)
            {
                var grid = new VirtualGrid(document, (SpatialElement)document.GetElement(new ElementId(space)), null, null);
                var info = new VirtualGridInfo((Wall)document.GetElement(new ElementId(wall)));
                grid.CalculateBoundingRectangle(document, info);
                grid.SetInfo(info);
                grid.RecalculateDiffuserElevation(new XYZ(0, 0, grid.Diffuser_Elevation));
                return grid.GetGridPoints().Select(Metres).ToArray();
            }

            Assert.Equal(new[] { "1.5,1.5,3", "4.5,1.5,3" }, Points(400, 500));
            Assert.Equal(new[] { "1.5,2.5,3", "4.5,2.5,3" }, Points(400, 503));
            Assert.Equal(new[] { "16.74,1.5,3", "16.74,4.5,3", "19.74,1.5,3" }, Points(402, 500));
        }

        [Fact]
        public void GridIsReadBackFromAnyOfItsElements()
        {
            Document document = new JobHarness("grids.rvtxt").Document;
            VirtualGridManager Read(long id) => new VirtualGridManager((FamilyInstance)document.GetElement(new ElementId(id)), new DiffuserInsertManager(),
                (SpatialElement)document.GetElement(new ElementId(400)), true);

            VirtualGridManager a = Read(612);
            // 6.56168 ft is the 2 m Y spacing.
            Assert.Equal(("A", 6.56168, "00000000-0000-0000-0000-000000000000-00000190"), (a.VGridID, a.GridInfo.SpacingY, a.Binding.SpaceUniqueId));
            Assert.Equal(new long[] { 611, 612, 613, 614 }, a.VgElements.Select(e => e.Fi.Id.Value));
            Assert.Equal(new long[] { 621 }, Read(620).VgElements.Select(e => e.Fi.Id.Value));
            // This element belongs to no grid, so no grid info is read.
            Assert.Null(Read(630).GridInfo);
        }

        [Fact]
        public void GroupIdsFallBackToTheElementsOwnId()
        {
            Document document = new JobHarness("grids.rvtxt").Document;
            FamilyInstance[] e = new long[] { 611, 612, 620, 630, 631 }.Select(id => (FamilyInstance)document.GetElement(new ElementId(id))).ToArray();

            Assert.Equal(new[] { "A", "A", "B", "--INVALID--", "-INVALID_GROUP-" }, e.Select(RvtGroup.GetGroup));
            // Group "A" appears once. Elements without a valid group fall back to their own
            // UniqueId, so each stays separate.
            Assert.Equal(new[] { "A", "B", e[3].UniqueId, e[4].UniqueId }, RvtGroup.GetUniqueGroupsFromElements(e.ToList()));
        }

        /// <summary>
        /// Fields are found by name anywhere in the form's control tree, and a name with no
        /// matching NumericUpDown is skipped without error. A value outside the box's Minimum and
        /// Maximum makes the setter throw.
        /// </summary>
        private static Func<Form, bool> SetFields(params (string Name, decimal Value)[] fields) => form =>
        {
            foreach (var field in fields)
            {
                if (form.Controls.Find(field.Name, true).FirstOrDefault() is NumericUpDown box)
                {
                    box.Value = field.Value;
                }
            }
            return false;
        };

        // The windows of the job, not the survey offered every few runs.
        private static IEnumerable<string> Windows(JobHarness harness) => harness.WindowsSeen.Where(t => t != "MideLix Survey");

        private static IEnumerable<FamilyInstance> Instances(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>();

        /// <summary>
        /// Only sprinkler instances count, so a grid's hidden origin element is never included. X
        /// is rounded to 3 places so points in one column with tiny float differences still sort by
        /// Y.
        /// </summary>
        private static List<FamilyInstance> Sprinklers(Document document, string group) =>
            RvtGroup.GetGroupElements(document, group).Where(f => f.Category.BuiltInCategory == BuiltInCategory.OST_Sprinklers)
                .OrderBy(f => Math.Round(f.GetLocationPointPoint().X, 3)).ThenBy(f => f.GetLocationPointPoint().Y).ToList();

        private static void MoveWall(Document document, long wall, double dx)
        {
            var transaction = new Transaction(document, "Move wall");
            transaction.Start();
            ElementTransformUtils.MoveElement(document, new ElementId(wall), new XYZ(dx, 0, 0));
            transaction.Commit();
        }

        /// <summary>
        /// Converts feet to metres (0.3048 per foot) and rounds to 2 places, so 4.92126 ft reads
        /// "1.5". The invariant culture keeps "." as the decimal mark on every machine, since ","
        /// already separates the coordinates.
        /// </summary>
        private static string Metres(XYZ p) =>
            string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v * 0.3048, 2).ToString(CultureInfo.InvariantCulture)));
    }
}
