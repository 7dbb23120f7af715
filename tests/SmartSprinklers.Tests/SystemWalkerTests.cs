using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.DataManagers;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using Xunit;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace SmartSprinklers.Tests
{
    // Issue 8: the system tree jobs, design points and pipe sizing on Models/system.rvtxt (distribution 700-702, ranges 710-715, sprinklers 600-605).
    public class SystemWalkerTests : UserSettingsTests
    {
        private static readonly string Library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library", "Metric") + Path.DirectorySeparatorChar;

        // The configuration as a user leaves it in its window: the sample tables, "Steel - Tee" ranges and "Steel - Tap" distribution pipes.
        private static void Configure(JobHarness harness, string distributionPipeType = "Steel - Tap")
        {
            new SprinklerManager(harness.UiApp, Library, "Configuration").SetParametersDefault(false);
            // XDG_CONFIG_HOME must be set, or Path.Combine throws on the null value.
            string file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "MideLix", "Configurations", "_SprinklerManagerParameters14.xml");
            RuleParameterSetSet configuration = RuleParameterSetSet.Deserialize(File.ReadAllText(file));
            RuleParameterSet common = configuration.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
            // Both tables point at the sample Steel.csv.
            foreach (string table in new[] { "RPD", "DPD" })
            {
                common.GetRuleParameter("Standard" + table).KeyString = "Steel.csv";
                common.GetRuleParameter("Standard" + table).ValueString = Path.Combine(Library, "Normatives", "Sample", table, "Steel.csv");
            }
            common.GetRuleParameter("Standard").KeyString = "Sample";
            common.GetRuleParameter("Standard").ValueString = Path.Combine(Library, "Normatives", "Sample");
            common.GetRuleParameter("RangePipeType").KeyString = "Steel - Tee";
            common.GetRuleParameter("DistributionPipeType").KeyString = distributionPipeType;
            // 0.082021 ft × 304.8 = 25 mm.
            common.GetRuleParameter("Diameter").ValueString = "0.082021";
            configuration.Serialize("_SprinklerManagerParameters14");
        }

        private static List<T> Of<T>(Document document) where T : Element =>
            new FilteredElementCollector(document).OfClass(typeof(T)).WhereElementIsNotElementType().Cast<T>().ToList();

        /// <summary>
        /// An MEPCurve uses its own connectors; anything else is cast to FamilyInstance and throws
        /// if it isn't one.
        /// </summary>
        private static IEnumerable<Connector> Connectors(Element element) =>
            ((element as MEPCurve)?.ConnectorManager ?? ((FamilyInstance)element).MEPModel.ConnectorManager).Connectors.Cast<Connector>();
        /// <summary>
        /// Flattens the tree parent first, then children, in display order.
        /// </summary>
        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        private static List<string> RunTree(JobHarness harness, string action, string answers, string check = null)
        {
            var texts = new List<string>();
            // Runs inside the window before it closes: it checks the matching nodes and records
            // every node's text. Returning false closes the window.
            Result result = harness.RunBehindLicence(action, answers, form =>
            {
                List<TreeNode> nodes = form.Controls.OfType<TreeView>().SelectMany(t => Nodes(t.Nodes)).ToList();
                // With a null check, no node is checked.
                nodes.Where(n => check != null && n.Text.Contains(check)).ToList().ForEach(n => n.Checked = true);
                texts.AddRange(nodes.Select(n => n.Text));
                return false;
            });
            Assert.Equal(Result.Succeeded, result);
            return texts;
        }

        /// <summary>
        /// Pipes starting at x on one side: side 1 takes Y &gt; 0 and -1 takes Y &lt; 0. They are
        /// ordered outward from Y = 0 and sized in mm.
        /// </summary>
        private static int[] Sizes(List<Pipe> pipes, double x, int side) =>
            pipes.Where(p => Math.Abs(((LocationCurve)p.Location).Curve.GetEndPoint(0).X - x) < 0.001 && ((LocationCurve)p.Location).Curve.Evaluate(0.5, true).Y * side > 0)
                .OrderBy(p => Math.Abs(((LocationCurve)p.Location).Curve.Evaluate(0.5, true).Y)).Select(p => (int)Math.Round(p.Diameter * 304.8)).ToArray();

        /// <summary>
        /// Ids are sorted so the comparison ignores selection order.
        /// </summary>
        private static string Selection(JobHarness harness) => string.Join(" ", harness.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(id => id.Value).OrderBy(id => id));

        [Fact]
        public void ShowElementsSystemShowsTheTreeWithItsRangesAndRules()
        {
            List<string> texts = RunTree(new JobHarness("system.rvtxt"), "cShowElementsSystem", "700\n");

            // 24 nodes, the same whole-system count as the tree built directly below.
            Assert.Equal(24, texts.Count);
            Assert.Equal("Pipes [700]: Distribution, sprinklers 6", texts[0]);
            Assert.Contains("Pipe Fittings Standard [800]: Range connection, sprinklers 6, Centre range 3, number 2", texts);
            Assert.Contains("Pipe Fittings Standard [801]: Range connection, sprinklers 3, Side range 3, number 1, max 18", texts);
            Assert.Contains("Pipe Fittings Standard [813]: Range, Elbow, sprinklers 1", texts);
        }

        [Fact]
        public void ShowRangeElementsSystemShowsTheRangeFromItsDistributionFitting()
        {
            var harness = new JobHarness("system.rvtxt");
            List<string> texts = RunTree(harness, "cShowRangeElementsSystem", "711\n");

            // The range is listed from fitting 800 out to its sprinklers. Splitting on the
            // brackets picks out each id.
            Assert.Equal(new[] { "800", "710", "810", "711", "811", "715", "815", "605", "601", "600" }, texts.Select(t => t.Split('[', ']')[1]));
            Assert.Equal("Pipe Fittings Standard [800]: Range connection, sprinklers 6, Centre range 3, number 2", texts[0]);
            texts = RunTree(harness, "cShowRangeElementsSystem", "712\n");
            Assert.Equal("Pipe Fittings Standard [801]: Range connection, sprinklers 3, Side range 3, number 1", texts[0]);
            Assert.Contains(texts, t => t.Contains("[604]"));
        }

        [Fact]
        public void SelectElementsSystemSelectsTheWholeSystem()
        {
            var harness = new JobHarness("system.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cSelectElementsSystem", "701\n"));

            Assert.Equal("600 601 602 603 604 605 700 701 702 710 711 712 713 714 715 800 801 802 810 811 812 813 814 815", Selection(harness));
        }

        [Fact]
        public void SelectElementsSystemWithoutEndsLeavesOutSprinklersAndCaps()
        {
            var harness = new JobHarness("system.rvtxt");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cSelectElementsSystemWithoutEnds", "700\n"));

            // Compared with the whole system, only 600–605 and 802 are left out.
            Assert.Equal("700 701 702 710 711 712 713 714 715 800 801 810 811 812 813 814 815", Selection(harness));
        }

        [Fact]
        public void SetDesignPointsKeepsTheCheckedSprinkler()
        {
            var harness = new JobHarness("system.rvtxt");

            RunTree(harness, "cSetDesignPoints", "700\n", "[604]");

            Element marked = harness.Document.GetElement(new ElementId(604));
            // The checked sprinkler 604 gets exactly one schema entity with DesignPoint set. The
            // unchecked 603 gets none.
            Assert.True(marked.GetEntity(Schema.Lookup(marked.GetEntitySchemaGuids().Single())).Get<bool>("DesignPoint"));
            Assert.Empty(harness.Document.GetElement(new ElementId(603)).GetEntitySchemaGuids());
        }

        [Fact]
        public void TreeCountsSprinklersDownstreamAndTellsRangesFromDistribution()
        {
            Document document = new JobHarness("system.rvtxt").Document;
            var pipe = (Pipe)document.GetElement(new ElementId(700));
            SystemTreeElement root = new SystemManager().BuildLineTree(pipe, null, false, false);
            // Must run before the fitting info below is read.
            new AdditionalDataManager(root, null).CollectAdditionalData();
            var all = new List<SystemTreeElement>();
            root.CollectElements(ref all);
            SystemTreeElement Node(long id) => all.Single(e => e.Id.Value == id);

            Assert.Equal(24, all.Count);
            Assert.Equal(new[] { 6, 3, 0, 3, 1 }, new long[] { 700, 701, 702, 710, 714 }.Select(id => Node(id).PipeFixtureInformation.SK));
            SystemTreeElementAdditionalInfo tee = Node(800).SystemTreeElementAdditionalInfo, cross = Node(801).SystemTreeElementAdditionalInfo;
            Assert.Equal((FittingType.RangeFitting, RangeConnectionType.One, 3, 2), (tee.FittingType, tee.RangeConnectionType, tee.RangeSprinklerCount, tee.RangeNumber));
            Assert.Equal((FittingType.RangeFitting, RangeConnectionType.Two, 3, 1), (cross.FittingType, cross.RangeConnectionType, cross.RangeSprinklerCount, cross.RangeNumber));
            Assert.Equal(new[] { PipeAssignedType.PipeDistribution, PipeAssignedType.RangePipe, PipeAssignedType.RangePipe, PipeAssignedType.Sprinkler },
                new long[] { 701, 711, 811, 600 }.Select(id => Node(id).SystemTreeElementAdditionalInfo.PipeAssignedType).ToArray());

            var walker = new SystemManager();
            // Cancelling at pipes whose "Range Pipe" is 0 stops the walk at distribution pipes, so
            // only the range reached from 712 is collected.
            walker.ElementValidationHandler += (s, e) => e.Cancel = ((SystemTreeElement)s).Element is Pipe p && p.LookupParameter("Range Pipe").AsInteger() == 0;
            var range = new List<SystemTreeElement>();
            walker.BuildLineTree((Pipe)document.GetElement(new ElementId(712)), null, false, false).CollectElements(ref range);
            Assert.Equal(new long[] { 712, 801, 714, 814, 604, 812, 713, 813, 603, 602 }, range.Select(e => e.Id.Value));
        }

        [Fact]
        public void CalculatePipeSystemDiametersRebuildsEveryRangeFromTheRangeTable()
        {
            var harness = new JobHarness("sizing.rvtxt");
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cCalculatePipeSystemDiameters", "700\n"));

            // "Range Pipe" = 1 marks range pipes.
            List<Pipe> ranges = Of<Pipe>(harness.Document).Where(p => p.LookupParameter("Range Pipe").AsInteger() == 1).ToList();
            // Each range's pieces from its distribution fitting out: the range of 6, of 3 and 2 at the cross, of 1; a reducer one diameter after a reducing tee.
            Assert.Equal(new[] { 50, 50, 40, 40, 40, 32, 32, 25, 25 }, Sizes(ranges, 10, 1));
            Assert.Equal(new[] { 32, 32, 25, 25 }, Sizes(ranges, 20, 1));
            Assert.Equal(new[] { 25, 25 }, Sizes(ranges, 20, -1));
            Assert.Equal(new[] { 25 }, Sizes(ranges, 26, 1));
            // Every range pipe must carry a new id, meaning every old range was rebuilt.
            Assert.DoesNotContain(ranges, p => p.Id.Value < 1000);
            // The sprinklers and fittings 800 and 801 must be joined again after the rebuild.
            Assert.All(new long[] { 600, 601, 602, 603, 604, 605, 800, 801 }, id => Assert.All(Connectors(harness.Document.GetElement(new ElementId(id))), c => Assert.True(c.IsConnected)));
        }

        [Fact]
        public void CalculateDistributionPipeDiametersRebuildsTheDistributionWithItsFittings()
        {
            var harness = new JobHarness("sizing.rvtxt");
            Configure(harness, "Steel - Tee");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cCalculateDistributionPipeDiameters", "700 0 0 10.5\n"));

            List<Pipe> distribution = Of<Pipe>(harness.Document).Where(p => p.PipeType.Name == "Steel - Tee" && p.Id.Value >= 1000).ToList();
            List<FamilyInstance> fittings = Of<FamilyInstance>(harness.Document).Where(f => f.Id.Value > 1000).ToList();
            // 12 sprinklers, then 6, 1 and none: 65 mm up to a reducer half way to the cross, 50 mm after it.
            Assert.Equal(new[] { 65, 65, 50, 50, 50 }, distribution.OrderBy(p => ((LocationCurve)p.Location).Curve.Evaluate(0.5, true).X).Select(p => (int)Math.Round(p.Diameter * 304.8)));
            // The reducer at 15 sits half way between the tee at 10 and the cross at 20.
            Assert.Equal(new[] { 10.0, 15, 20, 26 }, distribution.Select(p => ((LocationCurve)p.Location).Curve.GetEndPoint(1).X).OrderBy(x => x).Take(4).Select(x => Math.Round(x, 3)));
            Assert.Equal(new[] { PartType.Tee, PartType.Transition, PartType.Cross, PartType.Tee }, fittings.OrderBy(f => ((LocationPoint)f.Location).Point.X).Select(f => ((MechanicalFitting)f.MEPModel).PartType).ToArray());
            Assert.All(fittings.Concat(new[] { harness.Document.GetElement(new ElementId(802)) }).SelectMany(Connectors), c => Assert.True(c.IsConnected));
            // The command must leave the selection empty.
            Assert.Empty(harness.UiApp.ActiveUIDocument.Selection.GetElementIds());
        }

        [Fact]
        public void CalculatePipeSystemDiametersRebuildsTheRangesThatInsertPipesJoinedWithTaps()
        {
            var harness = new JobHarness("insert.rvtxt");
            Configure(harness);
            RuleParameterSetSet configuration = RuleParameterSetSet.Deserialize(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "MideLix", "Configurations", "_SprinklerManagerParameters14.xml")));
            configuration.GetRuleParameterSet(GlobalConstantsSS.Common_Name).GetRuleParameter("SprinklerPipeType").KeyString = "Steel - Tee";
            configuration.Serialize("_SprinklerManagerParameters14");
            harness.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { new ElementId(600), new ElementId(603) });
            // Insert Pipes runs first so the ranges it joins with taps exist to be resized.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2DistributionPipe2", "700\n"));
            // Records the inserted range pipes to prove later that sizing replaced every one.
            List<long> inserted = Of<Pipe>(harness.Document).Where(p => p.LookupParameter("Range Pipe").AsInteger() == 1).Select(p => p.Id.Value).ToList();

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cCalculatePipeSystemDiameters", "700\n"));

            List<Pipe> ranges = Of<Pipe>(harness.Document).Where(p => p.LookupParameter("Range Pipe").AsInteger() == 1).ToList();
            Assert.NotEmpty(ranges);
            Assert.DoesNotContain(ranges, p => inserted.Contains(p.Id.Value));
            Assert.All(Of<FamilyInstance>(harness.Document).Where(f => f.Id.Value > 1000 || f.Id.Value < 605).SelectMany(Connectors), c => Assert.True(c.IsConnected));

            // The highest id before sizing, so the elements created by the next command are those
            // above it.
            long last = Of<Element>(harness.Document).Max(e => e.Id.Value);
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cCalculateDistributionPipeDiameters", "700 0 11 10.5\n"));
            List<Pipe> distribution = Of<Pipe>(harness.Document).Where(p => p.Id.Value > last).ToList();
            // Lengths in feet, rounded.
            Assert.Equal(new[] { 4.0, 4, 6 }, distribution.Select(p => Math.Round(((LocationCurve)p.Location).Curve.Length)).OrderBy(l => l));
            // Every new distribution pipe is 50 mm, to three decimal places.
            Assert.All(distribution, p => Assert.Equal(50, p.Diameter * 304.8, 3));
            List<FamilyInstance> tees = Of<FamilyInstance>(harness.Document).Where(f => f.Id.Value > last).ToList();
            Assert.Equal(new[] { PartType.Tee, PartType.Tee }, tees.Select(f => ((MechanicalFitting)f.MEPModel).PartType).ToArray());
            Assert.All(tees.SelectMany(Connectors), c => Assert.True(c.IsConnected));
        }
    }
}
