using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.ElementUtils;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using Xunit;
using Serializer = MideLix.Revit.Extentions.Utilities.Serializer;

namespace SmartSprinklers.Tests
{
    // Issue 7: update ranges, connect sprinklers to ranges and pipes, delete ranges; ranges.rvtxt is Insert Pipes' output.
    public class RangeTests : UserSettingsTests
    {
        /// <summary>
        /// The trailing separator is kept because this path is handed to SprinklerManager as the
        /// library folder in that form.
        /// </summary>
        private static readonly string Library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library", "Metric") + Path.DirectorySeparatorChar;
        private static readonly string Sample = Path.Combine(Library, "Normatives", "Sample");

        // The user's configuration as the Configuration window saves it: pipe types, sprinkler pipe size and the range table.
        private RuleParameterSetSet Configure(JobHarness harness, string sprinklerPipe = "0.082021")
        {
            // The configuration file read on the next line is expected to exist after this call,
            // so it must run first.
            new SprinklerManager(harness.UiApp, Library, "Configuration").SetParametersDefault(false);
            var configuration = RuleParameterSetSet.Deserialize(File.ReadAllText(Path.Combine(_settings, "MideLix", "Configurations", "_SprinklerManagerParameters14.xml")));
            RuleParameterSet common = configuration.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
            common.GetRuleParameter("SprinklerPipeType").KeyString = "Steel - Tee";
            common.GetRuleParameter("RangePipeType").KeyString = "Steel - Tee";
            // The diameter is in feet: 0.082021 × 304.8 = 25 mm, the size AssertArmOver expects by
            // default.
            common.GetRuleParameter("Diameter").ValueString = sprinklerPipe;
            common.GetRuleParameter("RangePipeConnectionType").ValueString = "C";
            common.GetRuleParameter(GlobalConstantsSS.StandardMain_Name).KeyString = "Sample";
            common.GetRuleParameter(GlobalConstantsSS.StandardMain_Name).ValueString = Sample;
            common.GetRuleParameter(GlobalConstantsSS.Standard_Name).KeyString = "Steel.csv";
            common.GetRuleParameter(GlobalConstantsSS.Standard_Name).ValueString = Path.Combine(Sample, "RPD", "Steel.csv");
            // Saved under the same name so the commands run afterwards read these settings instead
            // of the defaults.
            configuration.Serialize("_SprinklerManagerParameters14");
            return configuration;
        }

        // As Insert Pipes stores its configuration on a range sprinkler.
        private static void Store(Document document, long sprinkler, RuleParameterSetSet configuration, string range = null)
        {
            // Writing extensible storage changes the document, so it needs an open transaction.
            using (var transaction = new Transaction(document, "Insert Pipes"))
            {
                transaction.Start();
                Element element = document.GetElement(new ElementId(sprinkler));
                // A range name and "d700" are stored only when a range is given. The whole
                // configuration is embedded as XML in the element data.
                var data = new ElementData(element.UniqueId, range, null, range == null ? null : "d700", Serializer.SerializeXml(configuration));
                SchemaUtils.SetSchemaEntity(SprinklerManager.GetOrCreateSchema(document), element, GlobalConstantsSS.ElementData_FieldName, Serializer.SerializeXml(data));
                transaction.Commit();
            }
        }

        /// <summary>
        /// Preselects the elements so commands that act on the current selection find them without
        /// asking for a pick.
        /// </summary>
        private static JobHarness Selected(string model, params long[] ids)
        {
            var harness = new JobHarness(model);
            harness.UiApp.ActiveUIDocument.Selection.SetElementIds(ids.Select(id => new ElementId(id)).ToList());
            return harness;
        }

        /// <summary>
        /// Only elements with an id at or above fromId are kept, so callers can tell the elements a
        /// command created from those already in the model file.
        /// </summary>
        private static List<T> Of<T>(Document document, long fromId = 0) where T : Element =>
            new FilteredElementCollector(document).OfClass(typeof(T)).WhereElementIsNotElementType().Cast<T>().Where(e => e.Id.Value >= fromId).ToList();

        /// <summary>
        /// Coordinates are in feet, with a match tolerance of 0.001. This returns null when no
        /// instance is there and throws when two are; the callers' casts then fail the test either
        /// way.
        /// </summary>
        private static FamilyInstance At(Document document, double x, double y, double z) =>
            Of<FamilyInstance>(document).SingleOrDefault(f => ((LocationPoint)f.Location).Point.DistanceTo(new XYZ(x, y, z)) < 0.001);

        /// <summary>
        /// True only when every connector is joined, so any open end on the element fails the
        /// check.
        /// </summary>
        private static bool Connected(Element element) =>
            (element is Pipe pipe ? pipe.ConnectorManager : ((FamilyInstance)element).MEPModel.ConnectorManager).Connectors.Cast<Connector>().All(c => c.IsConnected);

        /// <summary>
        /// There are 304.8 mm in a foot. Rounding makes 0.082021 ft read as exactly 25.
        /// </summary>
        private static int Mm(double feet) => (int)Math.Round(feet * 304.8);

        // The arm-over of a sprinkler (drop from its adapter, elbow, branch) ends in a tee on the pipe under it.
        private static void AssertArmOver(Document document, long sprinkler, double x, double y, double pipeX, double pipeY, int mm = 25)
        {
            Assert.True(Connected(document.GetElement(new ElementId(sprinkler))));
            // The elbow sits at the branch height, above the lower height where the sprinkler pipe
            // must end.
            Assert.Equal(PartType.Elbow, ((Autodesk.Revit.DB.Mechanical.MechanicalFitting)At(document, x, y, 10.4987).MEPModel).PartType);
            FamilyInstance tee = At(document, pipeX, pipeY, 10.4987);
            Assert.Equal(PartType.Tee, ((Autodesk.Revit.DB.Mechanical.MechanicalFitting)tee.MEPModel).PartType);
            Assert.True(Connected(tee));
            // Only pipes with an id from 1000 count. Either end of the pipe may sit under the
            // sprinkler at the lower height.
            Assert.Contains(Of<Pipe>(document, 1000), p => Mm(p.Diameter) == mm && new[] { 0, 1 }.Any(i => ((LocationCurve)p.Location).Curve.GetEndPoint(i).DistanceTo(new XYZ(x, y, 9.8425)) < 0.001));
        }

        // Delete Range on a sprinkler of r1 leaves only the distribution pipes and range r2 with its fittings and the taps.
        private static void AssertDeleteRangeLeavesR2(JobHarness harness, long sprinkler)
        {
            harness.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { new ElementId(sprinkler) });
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cDeleteRange"));
            // The remaining pipes are listed in full by id, so any extra pipe left behind or any
            // of these removed fails the test.
            Assert.Equal(new long[] { 700, 701, 1008, 1009, 1010, 1011, 1012 }, Of<Pipe>(harness.Document).Select(p => p.Id.Value).OrderBy(id => id).ToArray());
            Assert.Equal(7, Of<FamilyInstance>(harness.Document, 1000).Count);
        }

        [Fact]
        public void UpdateRangePipes2RebuildsThePickedRangeSizedByTheSprinklersEachPieceFeeds()
        {
            var harness = new JobHarness("sizing.rvtxt");
            Configure(harness);

            // Each answer line is one pick, and the empty line ends picking.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cUpdateRangePipes2", "712\n\n"));

            Document document = harness.Document;
            Assert.Contains("System Element Walker", harness.WindowsSeen);
            // The old range pipes and fittings must be gone: the range is rebuilt, not resized in
            // place.
            Assert.All(new long[] { 710, 711, 715, 810, 811, 815 }, id => Assert.Null(document.GetElement(new ElementId(id))));
            // Ordered by midpoint Y so the diameters read along the range.
            List<Pipe> range = Of<Pipe>(document, 1000).OrderBy(p => ((LocationCurve)p.Location).Curve.Evaluate(0.5, true).Y).ToList();
            // The pieces feeding 6, 5, 4, 3, 2 and 1 sprinklers take the table's sizes; where a tee reduces, the reducer sits one diameter after it.
            Assert.Equal(new[] { 50, 50, 40, 40, 40, 32, 32, 25, 25 }, range.Select(p => Mm(p.Diameter)).ToArray());
            // Three reducers match the three size drops above: 50→40, 40→32 and 32→25.
            Assert.Equal(3, Of<FamilyInstance>(document, 1000).Count(f => ((Autodesk.Revit.DB.Mechanical.MechanicalFitting)f.MEPModel).PartType == PartType.Transition));
            // Element 800 is included so the rebuilt range must also be joined at that end.
            Assert.All(range.Cast<Element>().Concat(Of<FamilyInstance>(document, 1000)).Append(document.GetElement(new ElementId(800))), e => Assert.True(Connected(e)));
        }

        [Fact]
        public void UpdateRangePipes1RebuildsTheRangeWithThePickedSprinklersConfigurationReducingAtItsSplitDistance()
        {
            var harness = new JobHarness("ranges.rvtxt");
            RuleParameterSetSet configuration = Configure(harness);
            RuleParameterSet common = configuration.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
            common.GetRuleParameter("RangePipeSplitType").ValueString = "D";
            // These settings exist only on sprinkler 600. The global file is deleted next, so the
            // split can only come from the sprinkler's stored configuration.
            common.GetRuleParameter("RangePipeSplitDistance").ValueDouble = 1;
            Store(harness.Document, 600, configuration, "r1");
            File.Delete(Path.Combine(_settings, "MideLix", "Configurations", "_SprinklerManagerParameters14.xml"));

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cUpdateRangePipes1", "600\n1001\n\n"));

            Document document = harness.Document;
            Assert.All(new long[] { 1000, 1001, 1002, 1003, 1004, 1013, 1014, 1015, 1016 }, id => Assert.Null(document.GetElement(new ElementId(id))));
            // Ids from 1028 are the pieces this command created.
            List<Pipe> range = Of<Pipe>(document, 1028).OrderBy(p => ((LocationCurve)p.Location).Curve.Evaluate(0.5, true).Y).ToList();
            Assert.Equal(new[] { 25, 25, 25, 32, 32 }, range.Select(p => Mm(p.Diameter)).ToArray());
            // The reducer sits at the split distance along the range.
            Assert.Equal(PartType.Transition, ((Autodesk.Revit.DB.Mechanical.MechanicalFitting)At(document, 3, 7, 10.4987).MEPModel).PartType);
            Assert.All(range.Cast<Element>().Concat(Of<FamilyInstance>(document, 1028)), e => Assert.True(Connected(e)));
            Assert.All(new long[] { 600, 601, 602, 1025, 1026 }, id => Assert.True(Connected(document.GetElement(new ElementId(id)))));
            // Delete Range must still find the range after it has been rebuilt.
            AssertDeleteRangeLeavesR2(harness, 600);
        }

        [Fact]
        public void ConnectSprinklers2RangePipesDConnectsTheSelectedSprinklerToTheNearestPipeOfTheRange()
        {
            JobHarness harness = Selected("ranges.rvtxt", 607);
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2RangePipesD", "1009\n"));

            AssertArmOver(harness.Document, 607, 10.5, 5, 9, 5);
            // The new piece must carry the range-pipe flag so the range commands treat it as part
            // of the range.
            Assert.True(Of<Pipe>(harness.Document, 1028).Single(p => Math.Abs(((LocationCurve)p.Location).Curve.Evaluate(0.5, true).Y - 6) < 0.01).GetParameterValueAsBooleanNotNullable(GlobalConstantsSS.RangePipe_ParameterName));
        }

        [Fact]
        public void ConnectSprinklers2RangePipesConnectsEachPickedSprinklerUntilEsc()
        {
            var harness = new JobHarness("ranges.rvtxt");
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2RangePipes", "1009\n607\n\n"));

            AssertArmOver(harness.Document, 607, 10.5, 5, 9, 5);
        }

        [Fact]
        public void ConnectSprinklers2PipeDConnectsTheSelectedSprinklersToThePickedPipe()
        {
            JobHarness harness = Selected("sample.rvtxt", 600, 601);
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2RangePipeD", "700\n"));

            AssertArmOver(harness.Document, 600, 4.9213, 3.2808, 4.9213, 14.7638);
            AssertArmOver(harness.Document, 601, 14.7638, 3.2808, 14.7638, 14.7638);
        }

        [Fact]
        public void ConnectSprinklers2PipeTakesTheSprinklersOwnConfiguration()
        {
            JobHarness harness = Selected("sample.rvtxt", 602);
            // The stored configuration asks for 20 mm (0.065617 ft). The global file is then reset
            // to 25 mm, so a 20 mm arm-over proves the sprinkler's own configuration wins.
            Store(harness.Document, 602, Configure(harness, "0.065617"));
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2RangePipe", "700\n"));

            AssertArmOver(harness.Document, 602, 4.9213, 9.8425, 4.9213, 14.7638, 20);
        }

        [Fact]
        public void ConnectSprinkler2RangeSplitsTheStoredRangeUnderTheSprinkler()
        {
            JobHarness harness = Selected("ranges.rvtxt", 606, 1003);
            Store(harness.Document, 606, Configure(harness), "r1");

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinkler2Range"));

            Document document = harness.Document;
            // The pipe under the sprinkler is split, so the original element no longer exists.
            Assert.Null(document.GetElement(new ElementId(1004)));
            AssertArmOver(document, 606, 4.5, 9.5, 3, 9.5);
            Assert.True(Connected(document.GetElement(new ElementId(1015))) && Connected(document.GetElement(new ElementId(1025))));
            // The two pieces of the split pipe keep the range-pipe flag.
            Assert.Equal(2, Of<Pipe>(document, 1028).Count(p => p.GetParameterValueAsBooleanNotNullable(GlobalConstantsSS.RangePipe_ParameterName)));
            AssertDeleteRangeLeavesR2(harness, 606);
        }

        [Fact]
        public void ConnectSprinkler2PipeConnectsTheSelectedSprinklerToTheSelectedPipe()
        {
            JobHarness harness = Selected("sample.rvtxt", 600, 700);
            Configure(harness);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinkler2Pipe"));

            AssertArmOver(harness.Document, 600, 4.9213, 3.2808, 4.9213, 14.7638);
        }

        [Fact]
        public void DeleteRangeDeletesThePipesAndFittingsOfTheSelectedSprinklersRange()
        {
            // No Configure here: deleting a range is expected to work without user settings.
            JobHarness harness = Selected("ranges.rvtxt", 600);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cDeleteRange"));

            Document document = harness.Document;
            Assert.Equal(new long[] { 700, 701, 1008, 1009, 1010, 1011, 1012 }, Of<Pipe>(document).Select(p => p.Id.Value).OrderBy(id => id).ToArray());
            Assert.Equal(7, Of<FamilyInstance>(document, 1000).Count);
            // The model's own eight instances below id 1000 must survive.
            Assert.Equal(8, Of<FamilyInstance>(document).Count(f => f.Id.Value < 1000));
        }

        [Fact]
        public void DeleteRangesDeletesEveryRangeOfTheInsertion()
        {
            // A single element of the insertion is enough to reach every range.
            JobHarness harness = Selected("ranges.rvtxt", 1009);

            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cDeleteRanges"));

            Assert.Empty(Of<Pipe>(harness.Document, 1000));
            Assert.Equal(new long[] { 1024, 1025 }, Of<FamilyInstance>(harness.Document, 1000).Select(f => f.Id.Value).OrderBy(id => id).ToArray());
        }
    }
}
