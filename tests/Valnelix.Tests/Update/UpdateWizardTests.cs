/*
 * Drives the update wizard's MainForm against a ServersStandIn that serves a temporary updates
 * folder. The constructor points the validation, update and upload URLs, the temp path and a new
 * database at that folder. Dispose puts the static settings back. Each test shows the form and
 * pumps the message loop with Pump until a condition holds or time runs out. Message boxes are
 * answered by timers as they appear. The "Database" collection keeps these tests from running
 * alongside others of that collection, since they change shared static settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ObteRen;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Valnelix.Tests.Portal;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Update
{
    /// <summary>
    /// The update wizard (CalberixUpdate) against the portal stand-in, which refuses every
    /// licence.
    /// </summary>
    [Collection("Database")]
    public class UpdateWizardTests : IDisposable
    {
        private readonly CoreFolder _f = new CoreFolder();
        private readonly string _updates;
        private readonly Valnelix.Tests.Portal.ServersStandIn _portal;
        /// <summary>
        /// Field initializers run before the constructor body, so these keep the values from before
        /// the constructor replaces them, for Dispose to restore.
        /// </summary>
        private readonly string _validationUrl = PWSettings.ValidationUrl;
        private readonly string _tempPath = PWSettings.ApplicationTempPath;
        private readonly PWLicense _license = PWPortal.License;

        public UpdateWizardTests()
        {
            _updates = _f.File("updates");
            _portal = new Valnelix.Tests.Portal.ServersStandIn("portal", "0", _updates, _f.File("kept"));
            // The chained assignment gives all three settings the same portal URL.
            PWSettings.ValidationUrl = PWSettings.UpdateUrl = PWSettings.UploadUrl = _portal.Url("portal");
            PWSettings.ApplicationTempPath = _f.File("temp") + "/";
            PWSettings.DatabasePath = PWApplication.Paths.CreateNewDb(_f.File("EnergyManagerData.db3"));
        }

        public void Dispose()
        {
            _portal.Dispose();
            // The core is closed before the folder holding the database is disposed. The update
            // and upload URLs are reset to empty rather than to saved values.
            PWCore.Close();
            PWSettings.ValidationUrl = _validationUrl;
            PWSettings.UpdateUrl = PWSettings.UploadUrl = "";
            PWSettings.ApplicationTempPath = _tempPath;
            PWPortal.License = _license;
            _f.Dispose();
        }

        /// <summary>Runs the message loop until done() or the seconds are over.</summary>
        private static bool Pump(Func<bool> done, int seconds)
        {
            // done() is checked before the deadline, so a condition met on the last round still
            // gives true. Each round pumps messages and then sleeps 50 ms.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Shows the window. Its version label reads the build of the entry assembly, which the
        /// test host does not have; that one error is let pass.
        /// </summary>
        private static void Show(Form form)
        {
            Exception error = null;
            // Catches exceptions thrown in UI event handlers while messages are pumped, and keeps
            // only the last one.
            ThreadExceptionEventHandler h = (o, e) => { error = e.Exception; };
            Application.ThreadException += h;
            try
            {
                form.Show();
                // A condition that never holds just pumps for about one second, and the false it
                // returns is ignored.
                Pump(() => false, 1);
            }
            finally
            {
                Application.ThreadException -= h;
            }
            // Passes when there was no error or the error's stack trace names
            // ApplicationBuildDateUTC. Otherwise the failure message carries the full error.
            Assert.True(error == null || error.StackTrace.Contains("ApplicationBuildDateUTC"), error == null ? "" : error.ToString());
        }

        [Fact]
        public void DownloadedInstallerStartsInTheProgramsFolder()
        {
            // As the update check starts each downloaded installer: in the programs' folder, whose
            // setting ends with a backslash. The stand-in given a database exits with its usage (2).
            PWSettings.ApplicationPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            Process p = PWApplication.StartProgram(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StickStandIn.exe")), PWSettings.DatabasePath, PWSettings.ApplicationPath);
            // Waits up to 30 s, then expects exit code 2 from StickStandIn.exe.
            Assert.True(p.WaitForExit(30000));
            Assert.Equal(2, p.ExitCode);
        }

        [Fact]
        public void TickingAutoRestartSetsTheMainProgramToRestart()
        {
            string restartProg = PWSettings.RestartProg;
            bool autoRestart = UpdateWizardData.AutoRestartSourceAfterPreparation;
            // Cleared first, so the later assert can only pass if ticking the box set the restart
            // program.
            PWSettings.RestartProg = null;
            MainForm form = new MainForm();
            try
            {
                Show(form);
                Assert.True(Pump(() => form.pgWelcomePage.Visible, 20));
                form.GotoPage(form.pgPreparationPage);
                ((CheckBox)form.pgPreparationPage.Controls.Find("ckAutoStartSource", true)[0]).Checked = true;
                // The setting is read after GoBack leaves the preparation page with the box
                // ticked.
                form.GoBack();
                Assert.Equal(PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName, PWSettings.RestartProg);
            }
            finally
            {
                form.Close();
                form.Dispose();
                PWSettings.RestartProg = restartProg;
                UpdateWizardData.AutoRestartSourceAfterPreparation = autoRestart;
            }
        }

        [Fact]
        public void AMissingDatabaseIsReportedAndTheWindowClosesOnLoad()
        {
            PWSettings.DatabasePath = _f.File("missing.db3");
            List<string> boxes = new List<string>();
            System.Windows.Forms.Timer watch = FirmwareCheckTests.AnswerBoxes(boxes);
            // Started before the constructor, because the assert right after it expects the one
            // box already answered. That works only because the box's modal loop lets the timer
            // tick.
            watch.Start();
            MainForm form = new MainForm();
            try
            {
                Assert.Contains("missing.db3", Assert.Single(boxes));
                Show(form);
                // After Show, the form must be disposed or hidden within 5 s.
                Assert.True(Pump(() => form.IsDisposed || !form.Visible, 5));
            }
            finally
            {
                watch.Dispose();
                form.Close();
                form.Dispose();
            }
        }

        [Fact]
        public void UpdateCheckReportsThatThePortalRefusesTheLicence()
        {
            // Not a licence: a hash that no portal knows, so that the check goes to the portal,
            // which refuses it.
            PWCore.InitDatabase();
            // The hash is written to a freshly initialised database, and the core is closed again
            // so the form opens it itself. Clearing PWPortal.License drops any licence an earlier
            // test left in memory.
            PWSetting.GetByName("LicenseHash").String = new string('0', 64);
            PWCore.Close();
            PWPortal.License = null;

            string shown = null;
            string status = null;
            MainForm form = new MainForm();
            // Every box is answered Retry, so the wizard stays on the licence check.
            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();
            watch.Interval = 100;
            watch.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name != "MessageForm" || !f.Visible) continue;
                    // Only the first box's texts and the form status at that moment are kept.
                    // Every later box is still answered.
                    if (shown == null)
                    {
                        shown = "";
                        foreach (Control c in f.Controls) shown += c.Text + "|";
                        status = form.Status;
                    }
                    ((Button)f.AcceptButton).PerformClick();
                    return;
                }
            };
            try
            {
                Show(form);
                Assert.True(Pump(() => form.pgWelcomePage.Visible, 20));
                watch.Start();
                form.ToNextPage();
                // The update check page shows at once after Next, before the portal has answered.
                Assert.True(form.pgUpdateCheckPage.Visible);
                Assert.True(Pump(() => shown != null, 60));
                Assert.Contains(PWTranslate.T("{registererror_2}"), shown);
                Assert.Equal(PWTranslate.T("{Checking license...}"), status);
                // The refused licence leaves LicenseConfirmed false in the database.
                Assert.False(PWSetting.GetByName("LicenseConfirmed").Bool);
            }
            finally
            {
                form.Close();
                watch.Dispose();
                form.Dispose();
            }
        }
    }
}
