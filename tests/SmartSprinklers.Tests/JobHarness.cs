using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SprinklerCore = MideLix.Revit.SmartSprinklers.Core.Core;

namespace SmartSprinklers.Tests
{
    // Plays Revit and the user for a job: opens a model, answers the selection prompts on standard input and
    // the windows that open (each by a handler, else OK), and runs the job behind the licence as the commands do.
    internal sealed class JobHarness
    {
        public UIApplication UiApp { get; }
        public Document Document => UiApp.ActiveUIDocument.Document;
        /// <summary>
        /// Titles of the windows the timer met, in order.
        /// </summary>
        public List<string> WindowsSeen { get; } = new List<string>();

        public JobHarness(string model = "sample.rvtxt")
        {
            UiApp = new UIApplication(new RevitApplication());
            UiApp.OpenAndActivateDocument(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", model));
        }

        public Result RunBehindLicence(string action, string answers = "", Func<Form, bool> onWindow = null)
        {
            // The core reads these static fields, so every run sets them again; a later harness
            // overwrites them.
            SprinklerCore.uiApp = UiApp;
            SprinklerCore.TransactionGroupName = action;
            var core = new SprinklerCore { action = action };
            AnswerWindows(() => core.StartProtected(), answers, onWindow);
            return core.Result;
        }

        // Runs the call on this thread while a timer answers each window that opens: the handler may act on it
        // and returns true when it closed it itself; otherwise the window is closed with OK.
        public void AnswerWindows(Action call, string answers = "", Func<Form, bool> onWindow = null)
        {
            TextReader oldIn = Console.In;
            // Each line of answers replies to one prompt: "701\n600\n" answers two.
            Console.SetIn(new StringReader(answers));
            // A WinForms timer ticks on this thread, so windows are answered only while the job
            // pumps messages, as a modal dialog does.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Copied first, since closing a form changes OpenForms. Hidden forms are left
                // alone.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    WindowsSeen.Add(form.Text);
                    if (onWindow == null || !onWindow(form))
                    {
                        // Set before closing, so a caller waiting on ShowDialog gets OK.
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                // Undone even on failure, so no timer closes later tests' windows and no later
                // prompt reads these answers.
                timer.Stop();
                timer.Dispose();
                Console.SetIn(oldIn);
            }
        }
    }

    // Tests whose jobs keep the user's settings in a fresh folder, deleted afterwards.
    public abstract class UserSettingsTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance keeps one test's settings out of another's.
        /// </summary>
        protected readonly string _settings = Path.Combine(Path.GetTempPath(), "SmartSprinklersTests-" + Guid.NewGuid());

        protected UserSettingsTests()
        {
            // The variable is process-wide; tests running at the same time would share it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _settings);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            if (Directory.Exists(_settings))
            {
                Directory.Delete(_settings, true);
            }
        }
    }
}
