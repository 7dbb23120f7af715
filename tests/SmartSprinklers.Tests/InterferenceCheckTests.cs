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
        private static string[] RunAndReadForm(JobHarness harness, string action, string answers)
        {
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence(action, answers));
            var form = (FormShowData)Application.OpenForms[InterferenceCheckUtilities.FormName];
            try
            {
                return ((DataView)form.dataGrid.DataSource).Table.Rows.Cast<DataRow>()
                    .Select(r => string.Join("-", ((Element[])r[LoggerByDataTable.ColumnName_ElementArray]).Select(e => e.Id))).ToArray();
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

            string[] pairs = RunAndReadForm(harness, "cInterferenceCheck", "605\n");

            Assert.Equal(new[] { "600-500", "602-603", "602-604", "604-603" }, pairs);
            Assert.Equal(new[] { "600", "500" }, harness.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(id => id.ToString()));
        }

        [Fact]
        public void SprinklerTypeInterferenceCheckKeepsSprinklersOfTheSameType()
        {
            Assert.Equal(new[] { "602-604" }, RunAndReadForm(new JobHarness("clashes.rvtxt"), "cSprinklerTypeInterferenceCheck", "600 602\n"));
        }

        [Fact]
        public void SprinklerSystemInterferenceCheckListsTheClashesOfTheWholeSystem()
        {
            Assert.Equal(new[] { "700-501", "700-703" },
                RunAndReadForm(new JobHarness("clashes.rvtxt"), "menuItemSprinklerSystemInterferenceCheck", "601\n"));
        }
    }
}
