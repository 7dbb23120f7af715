using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.SprinklerManager;
using MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities.SerializationUtils;
using Xunit;

namespace SmartSprinklers.Tests
{
    // Issue 6: Insert Pipes (three variants), Insert Fittings and cvz, and the rules they rest on.
    public class PipingTests : UserSettingsTests
    {
        // The user's configuration: the pipe types, the cap and a lengthening of the range pipes past their last sprinkler.
        private void Configure(JobHarness harness)
        {
            string library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library", "Metric") + Path.DirectorySeparatorChar;
            // Writes the default configuration into the test's settings folder; it is then read
            // back, edited and saved under the same name.
            new SprinklerManager(harness.UiApp, library, "Configuration").SetParametersDefault(false);
            RuleParameterSetSet configuration = RuleParameterSetSet.Deserialize(File.ReadAllText(Path.Combine(_settings, "MideLix", "Configurations", "_SprinklerManagerParameters14.xml")));
            RuleParameterSet common = configuration.GetRuleParameterSet(GlobalConstantsSS.Common_Name);
            common.GetRuleParameter("SprinklerPipeType").KeyString = "Steel - Tee";
            common.GetRuleParameter("RangePipeType").KeyString = "Steel - Tee";
            common.GetRuleParameter("Cap").KeyString = "Pipe Cap: Standard";
            // Feet: 0.082021 × 304.8 ≈ 25 mm.
            common.GetRuleParameter("Diameter").ValueString = "0.082021";
            common.GetRuleParameter("RangePipeLengthen").ValueDouble = 100;
            common.GetRuleParameter("RangePipeConnectionType").ValueString = "C";
            common.GetRuleParameter(GlobalConstantsSS.StandardMain_Name).KeyString = "Sample";
            common.GetRuleParameter(GlobalConstantsSS.StandardMain_Name).ValueString = Path.Combine(library, "Normatives", "Sample");
            common.GetRuleParameter(GlobalConstantsSS.Standard_Name).KeyString = "Steel.csv";
            common.GetRuleParameter(GlobalConstantsSS.Standard_Name).ValueString = Path.Combine(library, "Normatives", "Sample", "RPD", "Steel.csv");
            configuration.Serialize("_SprinklerManagerParameters14");
        }

        [Fact]
        public void InsertPipesConnectsEverySprinklerOfTheSpacesToTheDistributionPipe()
        {
            var harness = new JobHarness("insert.rvtxt");
            Configure(harness);
            // Two picked sprinklers; the job takes every sprinkler of their spaces.
            harness.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { new ElementId(600), new ElementId(603) });

            // The answer picks distribution pipe 700.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cConnectSprinklers2DistributionPipe2", "700\n"));

            Document document = harness.Document;
            List<Pipe> ranges = Of<Pipe>(document).Where(p => p.LookupParameter(GlobalConstantsSS.RangePipe_ParameterName)?.AsInteger() == 1).ToList();
            // Diameters are in feet; × 304.8 gives millimetres. Seven range pipes, one of 32 mm.
            Assert.Equal(new[] { 25, 25, 25, 32, 25, 25, 25 }, ranges.Select(p => (int)Math.Round(p.Diameter * 304.8)).ToArray());
            // Ids above 701 are the pipes the job made; range flag 0 marks the drops.
            Assert.Equal(5, Of<Pipe>(document).Count(p => p.Id.Value > 701 && p.LookupParameter(GlobalConstantsSS.RangePipe_ParameterName)?.AsInteger() == 0));
            // Spuds go after the other fittings and caps last, each group by enum value, so the
            // order of creation does not matter.
            Assert.Equal(new[] { PartType.Tee, PartType.Tee, PartType.Tee, PartType.Tee, PartType.Tee, PartType.Transition, PartType.Transition, PartType.Transition,
                PartType.Transition, PartType.Transition, PartType.SpudPerpendicular, PartType.SpudPerpendicular, PartType.Cap, PartType.Cap },
                Fittings(document).Select(f => ((MechanicalFitting)f.MEPModel).PartType).OrderBy(t => t == PartType.SpudPerpendicular ? 1 : t == PartType.Cap ? 2 : 0).ThenBy(t => t).ToArray());
            // Every fitting connector is joined: no open ends are left.
            Assert.All(Fittings(document).SelectMany(f => f.MEPModel.ConnectorManager.Connectors.Cast<Connector>()), c => Assert.True(c.IsConnected));
            Assert.All(Of<FamilyInstance>(document).Where(f => f.Id.Value >= 600 && f.Id.Value <= 604), s => Assert.True(s.MEPModel.ConnectorManager.Lookup(0).IsConnected));
            Schema schema = SprinklerManager.GetOrCreateSchema(document, false);
            // Count of instances that carry element data.
            Assert.Equal(17, Of<FamilyInstance>(document).Count(f => !string.IsNullOrEmpty(SchemaUtils.GetEntityValueString(schema, f, GlobalConstantsSS.ElementData_FieldName))));
            // The job's whole data is stored as XML on distribution pipe 700.
            var stored = (SMData)Serializer.DeserializeXml(SchemaUtils.GetEntityValueString(schema, document.GetElement(new ElementId(700)), GlobalConstantsSS.AllData_FieldName), typeof(SMData));
            Assert.Equal(24, stored.GetAllElementsUids().Count);
        }

        [Fact]
        public void InsertPipesWithItsWindowPutsRangeAndDropPipesWithTransitionsAndACap()
        {
            var harness = new JobHarness("insert.rvtxt");

            Result result = InsertPipesWithItsWindow(harness, new Dictionary<string, string>());

            Assert.Equal(Result.Succeeded, result);
            Document document = harness.Document;
            // Pipes the job made, in millimetres.
            Assert.Equal(new[] { 25, 32, 25, 25, 25 }, Of<Pipe>(document).Where(p => p.Id.Value > 701).Select(p => (int)Math.Round(p.Diameter * 304.8)).ToArray());
            Assert.DoesNotContain(Of<Pipe>(document), p => p.IsPlaceholder);
            Assert.Equal(new[] { PartType.Transition, PartType.Transition, PartType.Transition, PartType.Cap },
                Fittings(document).Select(f => ((MechanicalFitting)f.MEPModel).PartType).OrderBy(t => t).ToArray());
            Assert.All(Of<FamilyInstance>(document).Where(f => f.Id.Value >= 600 && f.Id.Value <= 602), s => Assert.True(s.MEPModel.ConnectorManager.Lookup(0).IsConnected));
        }

        // With a vertical offset and a range offset for pendent sprinklers, the riser meets the end of the offset range pipe.
        [Fact]
        public void InsertPipesWithOffsetsRisesFromTheEndOfTheOffsetRangePipe()
        {
            var harness = new JobHarness("insert.rvtxt");

            // The window takes millimetres.
            Result result = InsertPipesWithItsWindow(harness, new Dictionary<string, string> { { "DeltaVertical", "300" }, { "DeltaRangeHorizontalDown", "100" } });

            // The window's set and the offsets stay for the next Insert Pipes: back to none.
            GlobalConstantsSS.SprinklerManeger_RuleParameterSet = null;
            // Reset before the asserts, so a failing assert cannot leave the offsets set for later
            // tests.
            GlobalConstantsSS.DeltaVertical = GlobalConstantsSS.DeltaRangeHorizontalDown = 0;
            Assert.Equal(Result.Succeeded, result);
            List<Curve> curves = Of<Pipe>(harness.Document).Where(p => p.Id.Value > 701).Select(p => ((LocationCurve)p.Location).Curve).ToList();
            // The riser is picked by the height of its end; exactly one pipe may end there, within
            // 0.001 ft.
            Curve riser = curves.Single(c => Math.Abs(c.GetEndPoint(1).Z - 10.4987) < 0.001);
            // Another pipe ends where the riser starts.
            Assert.Contains(curves, c => c != riser && c.GetEndPoint(1).IsAlmostEqualTo(riser.GetEndPoint(0)));
        }

        [Fact]
        public void InsertPipesWithPlaceholdersJoinsThemWithTeesBeforeConvertingThem()
        {
            var harness = new JobHarness("insert.rvtxt");
            // The values an earlier Insert Pipes window left: this variant has no window.
            GlobalConstantsSS.Delta = 100 / 304.8;
            GlobalConstantsSS.Diameter = 25 / 304.8;
            GlobalConstantsSS.Cap_FamilySymbol = (FamilySymbol)harness.Document.GetElement(new ElementId(121));

            // Answers: distribution pipe 701, then sprinkler 600.
            Result result = harness.RunBehindLicence("cConnectSprinklers2DistributionPipe1", "701\n600\n");

            Assert.Equal(Result.Succeeded, result);
            Document document = harness.Document;
            Assert.Equal(new[] { 25, 25, 32, 32, 25, 25, 25 }, Of<Pipe>(document).Where(p => p.Id.Value > 701).Select(p => (int)Math.Round(p.Diameter * 304.8)).ToArray());
            Assert.DoesNotContain(Of<Pipe>(document), p => p.IsPlaceholder);
            Assert.Equal(new[] { PartType.Tee, PartType.Tee, PartType.Tee, PartType.Transition, PartType.Transition, PartType.Transition, PartType.Cap },
                Fittings(document).Select(f => ((MechanicalFitting)f.MEPModel).PartType).OrderBy(t => t).ToArray());
            Assert.All(Fittings(document).SelectMany(f => f.MEPModel.ConnectorManager.Connectors.Cast<Connector>()), c => Assert.True(c.IsConnected));
        }

        [Fact]
        public void InsertFittingsSplitsThePickedPipeWithTeesAndCrossesOrPutsTaps()
        {
            var harness = new JobHarness("fittings.rvtxt");

            // Two separate runs, one picked pipe each.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cInsertFittings", "700\n"));
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cInsertFittings", "710\n"));

            // Not sorted: compared in the order the collector returns the fittings.
            Assert.Equal(new[] { PartType.Elbow, PartType.Cross, PartType.Tee, PartType.Transition, PartType.SpudPerpendicular, PartType.SpudPerpendicular },
                Fittings(harness.Document).Select(f => ((MechanicalFitting)f.MEPModel).PartType).ToArray());
            // 0.2 ft × 304.8 ≈ 61 mm, so only the wider pipes count.
            Assert.Equal(4, Of<Pipe>(harness.Document).Count(p => p.PipeType.Name == "Steel - Tee" && p.Diameter > 0.2));
            Assert.All(Fittings(harness.Document).SelectMany(f => f.MEPModel.ConnectorManager.Connectors.Cast<Connector>()), c => Assert.True(c.IsConnected));
        }

        [Fact]
        public void CvzRemovesTheDropAndSetsTheSprinklerOnItsTap()
        {
            var harness = new JobHarness("drop.rvtxt");
            harness.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { new ElementId(600) });

            // No answers: the job works on the preselected sprinkler.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cvz"));

            Assert.Null(harness.Document.GetElement(new ElementId(701)));
            Connector tapBranch = ((FamilyInstance)harness.Document.GetElement(new ElementId(620))).MEPModel.ConnectorManager.Lookup(0);
            // The tap's branch connector has exactly one partner left.
            Assert.Equal(610, tapBranch.AllRefs.Cast<Connector>().Single().Owner.Id.Value);
            // Compared to 6 decimal places.
            Assert.Equal(10, ((FamilyInstance)harness.Document.GetElement(new ElementId(600))).MEPModel.ConnectorManager.Lookup(0).Origin.Z, 6);
        }

        [Fact]
        public void SprinklersMakeALinePerProjectionOnTheDistributionPipeAndARangePerSideFarthestFirst()
        {
            var harness = new JobHarness("insert.rvtxt");
            InsertData data = InsertData.Init(harness.UiApp, null, (Pipe)harness.Document.GetElement(new ElementId(700)), "", null);

            Of<FamilyInstance>(harness.Document).Where(f => f.Id.Value >= 600 && f.Id.Value <= 605).ToList().ForEach(f => data.AddItem(((LocationPoint)f.Location).Point, f));
            // Groups the added sprinklers into lines and ranges.
            data.CorrectData();

            // One line per projection on the pipe, at X 3 and 9 ft.
            Assert.Equal(new[] { 3.0, 9.0 }, data.Items.Select(i => i.ItemPoint.X).ToArray());
            // Each range lists its sprinklers farthest first; 605 alone makes a range.
            Assert.Equal(new[] { "605", "600,601,602", "603,604" }, data.Items.SelectMany(i => i.ItemsRanges)
                .Select(r => string.Join(",", r.ItemSprinklers.Select(x => x.Sprinkler.Id.Value))).ToArray());
            // The sign of Y is the side: 605's range lies on the other side.
            Assert.Equal(new[] { -1.0, 1.0, 1.0 }, data.Items.SelectMany(i => i.ItemsRanges).Select(r => r.RangeVector.Y).ToArray());
        }

        [Fact]
        public void EverySpaceGetsItsLeadingPoint()
        {
            InsertData data = Lines("insert.rvtxt", 700, 600, 604);
            // Must hold before leading points are asked for.
            Assert.True(data.CheckConturesSprinklersSpaces());

            Assert.Equal(new[] { 3.0, 9.0 }, data.GetLeadingPoints(SprinklerDirectionEnum.Down).Select(p => p.Point.X).ToArray());
        }

        [Fact]
        public void RangesOnBothSidesOfOnePointGiveNoSpacingButNoFailure()
        {
            // An empty result, not an exception.
            Assert.Empty(Lines("sizing.rvtxt", 701, 606, 610).GetLeadingPoints(SprinklerDirectionEnum.Down));
        }

        [Fact]
        public void WithAMainLineTheRangesTakeOnlyTheOtherRangesNearThem()
        {
            WithMainLine(0, () =>
            {
                InsertData data = Lines("insert.rvtxt", 700, 600, 605);
                data.CorrectLinesData();

                Assert.All(data.Items.SelectMany(i => i.ItemsRanges), r => Assert.Null(r.SuperItem));
            });
        }

        [Fact]
        public void WithAMainLineAndAVerticalDeltaTheMainLineSprinklersMakeLines()
        {
            WithMainLine(0.5, () => Assert.Equal(2, Lines("insert.rvtxt", 700, 600, 605).Items.Count));
        }

        /// <summary>
        /// Builds the lines on the given pipe from the sprinklers whose ids lie from first to last,
        /// both included.
        /// </summary>
        private static InsertData Lines(string model, long pipe, long firstSprinkler, long lastSprinkler)
        {
            var harness = new JobHarness(model);
            InsertData data = InsertData.Init(harness.UiApp, null, (Pipe)harness.Document.GetElement(new ElementId(pipe)), "", null);
            Of<FamilyInstance>(harness.Document).Where(f => f.Id.Value >= firstSprinkler && f.Id.Value <= lastSprinkler).ToList().ForEach(f => data.AddItem(((LocationPoint)f.Location).Point, f));
            data.CorrectData();
            return data;
        }

        // Main line of pendent sprinklers ("D"), as the configuration sets it, for the call only.
        private static void WithMainLine(double deltaVertical, Action call)
        {
            // Saved and restored in finally, so a failing call cannot leave the main line set for
            // other tests.
            string direction = GlobalConstantsSS.MainLineSprinklerDirection;
            double delta = GlobalConstantsSS.DeltaVertical;
            GlobalConstantsSS.MainLineSprinklerDirection = "D";
            GlobalConstantsSS.DeltaVertical = deltaVertical;
            try
            {
                call();
            }
            finally
            {
                GlobalConstantsSS.MainLineSprinklerDirection = direction;
                GlobalConstantsSS.DeltaVertical = delta;
            }
        }

        [Fact]
        public void TheEndsMeetingAtAPointChooseTheFitting()
        {
            Document document = new JobHarness("fittings.rvtxt").Document;
            // Creating elements needs an open transaction; it is rolled back at the end.
            var transaction = new Transaction(document, "Fittings");
            transaction.Start();
            // Level 1 and system 300; pipe type 200 unless given.
            Pipe New(double x0, double y0, double x1, double y1, double diameter, long type = 200) =>
                MepCurveUtils.NewPipe((PipeType)document.GetElement(new ElementId(type)), new ElementId(1), new ElementId(300), new XYZ(x0, y0, 10), new XYZ(x1, y1, 10), diameter);
            // Null when no fitting was placed.
            PartType? At(double x, double y)
            {
                FamilyInstance fitting = null;
                SprinklerManager.AddFittings(document, new XYZ(x, y, 10), ref fitting);
                return (fitting?.MEPModel as MechanicalFitting)?.PartType;
            }

            // All at Z 10. At (5,30) two ends meet at a right angle. At (15,30) a 0.1 and a 0.2
            // pipe meet in line. At (30,30) three ends meet. At (15,20) a type 201 pipe ends
            // alone.
            New(0, 30, 5, 30, 0.1);
            New(5, 30, 5, 35, 0.1);
            New(10, 30, 15, 30, 0.1);
            New(15, 30, 20, 30, 0.2);
            New(25, 30, 30, 30, 0.1);
            New(30, 30, 35, 30, 0.1);
            New(30, 30, 30, 35, 0.1);
            New(15, 25, 15, 20, 0.1, 201);

            Assert.Equal(new PartType?[] { PartType.Elbow, PartType.Transition, PartType.Tee, PartType.SpudPerpendicular }, new[] { At(5, 30), At(15, 30), At(30, 30), At(15, 20) });
            transaction.RollBack();
        }

        // The adaptor's rule goes first for the fitting and the pipe type's own rules come back, also when it fails.
        [Fact]
        public void ASprinklerMeetsItsPipeWithTheHeadAdaptorAndThePipeTypeKeepsItsTransitions()
        {
            Document document = new JobHarness("fittings.rvtxt").Document;
            var transaction = new Transaction(document, "Adaptor");
            transaction.Start();
            // Static; cleared in finally so other tests place no adaptor.
            GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol = (FamilySymbol)document.GetElement(new ElementId(123));
            XYZ Place(double x, long type)
            {
                document.Create.NewFamilyInstance(new XYZ(x, 40, 9), (FamilySymbol)document.GetElement(new ElementId(101)), (Level)document.GetElement(new ElementId(1)), Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                // The pipe starts where the sprinkler's connector is met; Place returns that
                // point.
                MepCurveUtils.NewPipe((PipeType)document.GetElement(new ElementId(type)), new ElementId(1), new ElementId(300), new XYZ(x, 40, 9.164), new XYZ(x, 40, 10), 0.1);
                return new XYZ(x, 40, 9.164);
            }
            FamilyInstance At(double x, long type)
            {
                FamilyInstance fitting = null;
                SprinklerManager.AddFittings(document, Place(x, type), ref fitting);
                return fitting;
            }
            InsertDataItemLine Range(double x, long type)
            {
                var line = new InsertDataItemLine();
                line.AddRange().ItemPointData = new List<PointData> { new PointData(Place(x, type), InserPipeType.MainPipe) };
                return line;
            }
            long[] Transitions(long type)
            {
                RoutingPreferenceManager rules = ((PipeType)document.GetElement(new ElementId(type))).RoutingPreferenceManager;
                return Enumerable.Range(0, rules.GetNumberOfRules(RoutingPreferenceRuleGroupType.Transitions)).Select(i => rules.GetRule(RoutingPreferenceRuleGroupType.Transitions, i).MEPPartId.Value).ToArray();
            }

            try
            {
                // Pipe type 202 takes the adaptor; type 203 gets no fitting.
                Assert.Equal(123, At(0, 202).Symbol.Id.Value);
                Assert.Null(At(5, 203));
                InsertDataItemLine line = Range(10, 202);
                Assert.True(SprinklerManager.AddFittings(document, new List<InsertDataItemLine> { line }, null));
                Assert.Equal(123, line.ItemsRanges[0].ItemsFittings.Single().Symbol.Id.Value);
                // The range form fails too with type 203.
                Assert.False(SprinklerManager.AddFittings(document, new List<InsertDataItemLine> { Range(15, 203) }, null));
            }
            finally
            {
                GlobalConstantsSS.SprinklerHeadAdaptor_FamilySymbol = null;
            }

            // After the calls, 202 still has its transitions 119 and 125 in order, and 203 only
            // 119, even after the failed calls.
            Assert.Equal(new long[] { 119, 125 }, Transitions(202));
            Assert.Equal(new long[] { 119 }, Transitions(203));
            transaction.RollBack();
        }

        // Insert Pipes through its window on insert.rvtxt: the cap, a lengthening and the sprinkler pipe size, then the given values.
        private static Result InsertPipesWithItsWindow(JobHarness harness, Dictionary<string, string> values)
        {
            // These three are always set, overriding any same-named given values; sizes in
            // millimetres.
            values["Cap"] = "0";
            values["Delta"] = "100";
            values["Diameter"] = "25";
            return harness.RunBehindLicence("cConnectSprinklers2DistributionPipe", "701\n600\n", form =>
            {
                if (form is FormRuleParameters window)
                {
                    foreach (DataGridViewRow row in window.Controls.OfType<RuleParameterSetControl>().Single().dataGrid.Rows)
                    {
                        // Rows are matched by the rule parameter's name; the value goes into the
                        // Value cell.
                        string name = ((RuleParameter)row.Cells["RuleParameter"].Value).Name;
                        if (values.ContainsKey(name))
                        {
                            row.Cells["Value"].Value = values[name];
                        }
                    }
                }

                // False lets the harness close the window with OK.
                return false;
            });
        }

        /// <summary>
        /// Instances only, no element types.
        /// </summary>
        private static List<T> Of<T>(Document document) where T : Element =>
            new FilteredElementCollector(document).OfClass(typeof(T)).WhereElementIsNotElementType().Cast<T>().ToList();

        /// <summary>
        /// Fittings are family instances whose MEP model is a mechanical fitting.
        /// </summary>
        private static List<FamilyInstance> Fittings(Document document) =>
            Of<FamilyInstance>(document).Where(f => f.MEPModel is MechanicalFitting).ToList();
    }
}
