using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Utilities.SelectionManager.InterferenceCheck;
using Xunit;

namespace SmartSprinklers.Tests
{
    // Model clashes.rvtxt: sprinkler 600 in wall 500; sprinklers 602, 604 (K80) and 603 (K115) in each other; 605 free;
    // 601 fed by drop 701, elbow 650 and range pipe 700, which runs through wall 501 and crosses pipe 703.
    public class InterferenceCheckTests
    {
        /// <summary>
        /// Runs the job and returns each row's pair of ids joined by "-"; texts, when given, gets
        /// each row's Element text. The window is closed even when reading fails, so the next
        /// lookup by its name cannot find a stale one.
        /// </summary>
        private static string[] RunAndReadForm(JobHarness harness, string action, string answers, List<string> texts = null)
        {
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence(action, answers));
            // The job returns with its window still open; the window is found by its name.
            var form = (FormShowData)Application.OpenForms[InterferenceCheckUtilities.FormName];
            try
            {
                DataRow[] rows = ((DataView)form.dataGrid.DataSource).Table.Rows.Cast<DataRow>().ToArray();
                texts?.AddRange(rows.Select(r => (string)r["Element"]));
                // A row holding elements 600 and 500 gives "600-500".
                return rows.Select(r => string.Join("-", ((Element[])r[LoggerByDataTable.ColumnName_ElementArray]).Select(e => e.Id))).ToArray();
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void InterferenceCheckListsThePickedSprinklersClashesInOneWindowAndSelectsThem()
        {
            var harness = new JobHarness("clashes.rvtxt");
            harness.RunBehindLicence("cInterferenceCheck", "600 602 604 605\n");

            // Only 605 is picked here, yet the first run's clashes are expected, so the window
            // keeps earlier picks. 605 is free and adds no row.
            string[] pairs = RunAndReadForm(harness, "cInterferenceCheck", "605\n");

            Assert.Equal(new[] { "600-500", "602-603", "602-604", "604-603" }, pairs);
            // The first row's pair ends up selected.
            Assert.Equal(new[] { "600", "500" }, harness.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(id => id.ToString()));
        }

        [Fact]
        public void InterferenceCheckSelectsThePairOfTheRowPickedInTheSortedList()
        {
            var harness = new JobHarness("clashes.rvtxt");
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cInterferenceCheck", "600 602\n"));
            var form = (FormShowData)Application.OpenForms[InterferenceCheckUtilities.FormName];
            try
            {
                // After sorting, row 0 must give 602 and 603, so the selection follows the row's
                // own elements, not its place in the table.
                form.dataGrid.Sort(form.dataGrid.Columns["Interference"], ListSortDirection.Ascending);
                form.dataGrid.ClearSelection();
                form.dataGrid.Rows[0].Selected = true;
            }
            finally
            {
                form.Close();
            }

            Assert.Equal(new[] { "602", "603" }, harness.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(id => id.ToString()));
        }

        [Fact]
        public void SprinklerTypeInterferenceCheckKeepsSprinklersOfTheSameType()
        {
            // 602 and 604 are both K80; the 603 pairs and 600's wall clash drop out.
            Assert.Equal(new[] { "602-604" }, RunAndReadForm(new JobHarness("clashes.rvtxt"), "cSprinklerTypeInterferenceCheck", "600 602\n"));
        }

        [Fact]
        public void SprinklerSystemInterferenceCheckListsTheClashesOfTheWholeSystem()
        {
            // Picking 601 walks drop 701, elbow 650 and range 700; only the range's clashes are
            // listed.
            Assert.Equal(new[] { "700-501", "700-703" },
                RunAndReadForm(new JobHarness("clashes.rvtxt"), "menuItemSprinklerSystemInterferenceCheck", "601\n"));
        }

        // Model taps.rvtxt: range pipe 700 (through wall 501) feeds sprinkler 602 from a tap in its middle and sprinkler 601,
        // which reaches into floor 900, from an elbow at its end: from 601 the walk enters 700 at its end and meets the tap point.
        [Fact]
        public void SprinklerSystemInterferenceCheckEntersATapJoinedRangeAtItsEndAndListsTheFloorAbove()
        {
            var texts = new List<string>();

            Assert.Equal(new[] { "601-900", "700-501" },
                RunAndReadForm(new JobHarness("taps.rvtxt"), "menuItemSprinklerSystemInterferenceCheck", "601\n", texts));
            // The first row names sprinkler 601 by category, type and id.
            Assert.Equal("Sprinklers: K80 Pendent [601]", texts[0]);
        }
    }
}
