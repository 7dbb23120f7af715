using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.Geometry;
using MideLix.Revit.Extentions.AppVerCheckUtils;
using MideLix.Revit.SmartSprinklers;
using MideLix.Revit.SmartSprinklers.Commands;
using Xunit;

namespace SmartSprinklers.Tests
{
    public class StartUpAndLibraryTests
    {
        [Fact]
        public void HelpOpensTheComponentsHelpLink()
        {
            var harness = new JobHarness();

            string link = OpenedLink(() => new cEHelp().Start(harness.UiApp));

            Assert.Equal("http://www.help.example/Smart-Sprinklers-E-Help-001/", link);
        }

        [Fact]
        public void UpdateItemAppearsForANewerBuildOnlyAndOpensItsLink()
        {
            // An answer naming the same build adds no item; a higher build adds exactly one.
            Assert.Empty(UpdateItemsAtStartup("1.0.0 http://updates.example/SmartSprinklers-1.0.0.zip"));
            Assert.Equal("Update", UpdateItemsAtStartup("1.0.1 http://updates.example/SmartSprinklers-1.0.1.zip").Single().ItemText);

            Assert.Equal("http://updates.example/SmartSprinklers-1.0.1.zip", OpenedLink(() => new commandUpdate().Start(new JobHarness().UiApp)));
        }

        [Fact]
        public void ManageVirtualGridHostsAFaceBasedGridOnOneTemporaryFloorAtItsElevation()
        {
            var harness = new JobHarness("grids.rvtxt");

            // Both grids are placed. The single-floor check below proves they share one temporary
            // floor.
            Assert.Equal(Result.Succeeded, harness.RunBehindLicence("cManageVirtualGrid", "641\n", form => false));
            harness.RunBehindLicence("cManageVirtualGrid", "640\n", form => false);

            Floor floor = new FilteredElementCollector(harness.Document).OfClass(typeof(Floor)).Cast<Floor>().Single();
            // Rounded to four places because the floor height is a feet value with floating-point
            // noise.
            Assert.Equal((8.2021, 1L), (Math.Round(floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 4), floor.LevelId.Value));
            // Element 640 is excluded; every other member of group "C" must be hosted by the
            // floor.
            Assert.All(MideLix.Revit.Extentions.InsertElements.Grouping.RvtGroup.GetGroupElements(harness.Document, "C").Where(f => f.Id.Value != 640),
                f => Assert.Equal(floor.Id, f.Host.Id));
        }

        [Fact]
        public void LineComparerDistinctDropsAReversedDuplicate()
        {
            XYZ a = new XYZ(0, 0, 0), b = new XYZ(10, 2, 3);
            // The third line differs only in the end's Z value, so it must be kept.
            var lines = new[] { Line.CreateBound(a, b), Line.CreateBound(b, a), Line.CreateBound(a, new XYZ(10, 2, 4)) };

            // 3 lines → 2: only the reversed copy of the first line is dropped.
            Assert.Equal(2, lines.Distinct(new LineComparer()).Count());
        }

        private static List<PushButton> UpdateItemsAtStartup(string serverAnswer)
        {
            // Port 0 lets the OS choose a free port. It is released at once so the update server
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = UpdateServer.UpdateServer.Start(server, serverAnswer);
            // Points the version check at the local server. Cleared in finally so later tests do
            // not inherit it.
            Environment.SetEnvironmentVariable(VersionCheck.UpdateServerVariable, server);
            try
            {
                var controlled = new UIControlledApplication(new ControlledApplication(ProductType.MEP));
                new App().OnStartup(controlled);
                return controlled.GetRibbonTabNames().SelectMany(t => controlled.GetRibbonPanels(t)).SelectMany(p => p.GetItems())
                    .OfType<PulldownButton>().Single().GetItems().Where(b => b.ClassName == typeof(commandUpdate).FullName).ToList();
            }
            finally
            {
                Environment.SetEnvironmentVariable(VersionCheck.UpdateServerVariable, null);
                listener.Close();
            }
        }

        // Runs the command on a machine with no link handler, where the link launcher prints the link it opens.
        private static string OpenedLink(Func<Result> command)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            // An empty PATH leaves no link handler, so the launcher prints the link instead. PATH
            // is restored in finally.
            Environment.SetEnvironmentVariable("PATH", "");
            Console.SetOut(output);
            try
            {
                Assert.Equal(Result.Succeeded, command());
            }
            finally
            {
                Console.SetOut(oldOut);
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // Exactly one "Link: " line is expected; Substring(6) strips that six-character
            // prefix.
            return output.ToString().Split('\n').Single(l => l.StartsWith("Link: ")).Substring(6).Trim();
        }
    }
}
