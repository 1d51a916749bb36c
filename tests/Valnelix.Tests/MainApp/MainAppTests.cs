using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Valnelix.Util;
using Valnelix.Util.PWEnum;
using Xunit;
using ZenmeVio;
using ZenmeVio.Wizards;

namespace Valnelix.Tests.MainApp
{
    /// <summary>
    /// The main application (EnergyManager.exe) as its window joins the screens: the top bar's
    /// close button, the schedules screen, and the program started as a user starts it.
    /// </summary>
    [Collection("Database")]
    public class MainAppTests
    {
        private static void Invoke(Control ctrl, string method, EventArgs e)
        {
            // OnClick, OnMouseDown and similar methods are protected. Reflection raises the event
            // as user input would, without a real mouse.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctrl, new object[] { e });
        }

        /// <summary>
        /// The search is depth-first and returns the first match. tag.Equals copes with controls
        /// whose Tag is null.
        /// </summary>
        private static Control FindByTag(Control parent, string tag)
        {
            foreach (Control c in parent.Controls)
            {
                if (tag.Equals(c.Tag))
                    return c;
                Control found = FindByTag(c, tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static Control Find(Control parent, string name)
        {
            // The search covers all descendants. No match throws an index exception, which fails
            // the test right here.
            return parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The same wait as Pump, but in milliseconds.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int ms)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Answers every message box with its default (closes it) and keeps its texts.
        /// </summary>
        private static Timer AnswerMessageBoxes(List<string> texts)
        {
            // A WinForms timer ticks only while a message loop runs. A modal box pumps its own
            // loop, so the box is answered while the call that showed it is still blocked. Callers
            // must Stop the timer.
            Timer answer = new Timer();
            answer.Interval = 100;
            answer.Tick += delegate
            {
                // Boxes are recognised by type name. Every child control's text is kept, so the
                // message text is among them.
                foreach (Form box in Application.OpenForms)
                {
                    if (box.GetType().Name == "MessageForm")
                    {
                        foreach (Control c in box.Controls)
                            texts.Add(c.Text);
                        box.Close();
                        // Closing changes OpenForms, and going on with the foreach would throw.
                        // One box is closed per tick.
                        return;
                    }
                }
            };
            answer.Start();
            return answer;
        }

        /// <summary>
        /// The reports screen shows first; with the personal info confirmed and a tariff for
        /// every day it asks nothing and stays.
        /// </summary>
        private static void ReportsReady()
        {
            // Without this flag the window asks for personal info first.
            PWSetting.GetByName("ConfirmedV2").Bool = true;
            PWTariff tariff = PWTariff.Get(0);
            tariff.Name = "Electricity";
            tariff["TariffType"] = (int)LogDataType.Electricity;
            // The start lies before every date used, so a tariff exists for every day and the
            // reports screen asks for nothing.
            tariff["StartDate"] = new DateTime(2000, 1, 1);
            tariff.Store();
        }

        [Fact]
        public void CloseOnTheTopBarWritesTheStopRequestAndTheWindowClosesOnIt()
        {
            // A fresh id per run keeps register entries left by other runs or processes from being
            // found.
            string id = "mainapptest_" + Guid.NewGuid().ToString("N");
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                PWApplication.ParseCommandArguments(new string[] { "/id=" + id });
                try
                {
                    // True means this instance registered itself rather than showing an earlier
                    // one.
                    Assert.True(PWApplication.RegisterOrShow());
                    MainForm form = new MainForm();
                    form.Show();
                    Application.DoEvents();
                    Assert.False(PWProcess.StopRequested(id));

                    // The close button only writes the stop request; the window does not close on
                    // the click itself.
                    Invoke(FindByTag(form, "close"), "OnClick", EventArgs.Empty);
                    Assert.True(PWProcess.StopRequested(id));
                    // The window is still open until its heartbeat timer finds the request.
                    Assert.True(PumpUntil(() => form.IsDisposed || !form.Visible, 5000));
                }
                finally
                {
                    PWApplication.Unregister();
                    // Restores the default id, the test assembly's name, for the tests that
                    // follow.
                    PWApplication.ParseCommandArguments(new string[] { "/id=" + Path.GetFileNameWithoutExtension(typeof(MainAppTests).Assembly.Location) });
                }
            }
        }

        [Fact]
        public void ScheduleEditedOnTheSchedulesScreenIsStored()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                PWSchedule sched = PWSchedule.Get(0);
                sched.Name = "Night";
                // Seven days of zero slots, so the single value the click sets can be found
                // afterwards.
                sched.ScheduleValues = new int[7 * PWSchedule.VALUES_PER_DAY];
                sched.Store();

                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    MainForm.GotoScreen("btSchedules");
                    ListBox list = (ListBox)Find(form, "lbSchedules");
                    Assert.Same(sched, list.SelectedItem);

                    // A click on the week: the third day row (Wednesday), at the middle of the
                    // columns (12:00).
                    Control week = Find(form, "pnWeek");
                    // Past the 30-pixel day-label column, the grid spans Width-31 pixels. Half of
                    // it is the middle column, and +2 keeps the point off a column border.
                    int x = 30 + (week.Width - 31) / 2 + 2;
                    // Below the 16-pixel header the seven rows share Height-17 pixels. 5/14 is the
                    // middle of the third row: with Height 157, rows are 20 pixels, y = 16 + 50 =
                    // 66, midway between 56 and 76.
                    int y = 16 + (week.Height - 17) * 5 / 14;
                    Invoke(week, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    Find(form, "tbName").Text = "Workday";
                    Invoke(Find(form, "btSave"), "OnClick", EventArgs.Empty);
                    form.Close();
                }

                // Loaded again by id so the values come from the database, not from the object the
                // form edited.
                PWSchedule stored = new PWSchedule(sched.Id);
                Assert.Equal("Workday", stored.Name);
                int[] values = stored.ScheduleValues;
                // Day index 2 is the third row. Slot 48 is the one set by a click at the middle of
                // the columns.
                Assert.Equal(1, values[2 * PWSchedule.VALUES_PER_DAY + 48]);
                // That slot is cleared so the next check proves the click set nothing else.
                values[2 * PWSchedule.VALUES_PER_DAY + 48] = 0;
                Assert.All(values, v => Assert.Equal(0, v));
            }
        }
    
        [Fact]
        public void ScheduleIsNotStoredUnderTheNameOfAnother()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                foreach (string name in new string[] { "Night", "Day" })
                {
                    PWSchedule sched = PWSchedule.Get(0);
                    sched.Name = name;
                    sched.ScheduleValues = new int[7 * PWSchedule.VALUES_PER_DAY];
                    sched.Store();
                }
                List<string> told = new List<string>();
                Timer answer = AnswerMessageBoxes(told);
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        MainForm.GotoScreen("btSchedules");
                        ListBox list = (ListBox)Find(form, "lbSchedules");
                        // The rename targets "Night", while "Day" is already taken by the other
                        // schedule.
                        list.SelectedItem = PWSchedule.GetByName("Night");
                        Find(form, "tbName").Text = "Day";
                        Invoke(Find(form, "btSave"), "OnClick", EventArgs.Empty);
                        Assert.Contains("Name 'Day' is already used.", told);
                        form.Close();
                    }
                }
                finally
                {
                    answer.Stop();
                }
                // Both names survive unchanged, so the save was refused, not stored under the
                // duplicate name.
                Assert.Equal(new[] { "Day", "Night" }, PWSchedule.List.Select(s => new PWSchedule(s.Id).Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void AppliancePopupOpenedFromTheAppliancesListSaves()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = "Fridge";
                appl.Store();
                Timer edit = new Timer();
                edit.Interval = 100;
                // The popup is modal, so the double-click call returns only after it closes. The
                // edit has to be made from this timer while the popup's loop runs.
                edit.Tick += delegate
                {
                    foreach (Form popup in Application.OpenForms)
                    {
                        if (popup is Valnelix.UI.Popups.ApplianceSettingsPopup && popup.Visible)
                        {
                            // Stopped first, so no later tick edits or saves a second time.
                            edit.Stop();
                            Find(popup, "tbName").Text = "Freezer";
                            Invoke(Find(popup, "btSave"), "OnClick", EventArgs.Empty);
                            return;
                        }
                    }
                };
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Invoke(Find(form, "btSettings"), "OnClick", EventArgs.Empty);
                    Invoke(Find(form, "btappliances"), "OnClick", EventArgs.Empty);
                    ListView list = (ListView)Find(Find(form, "pnAppliances"), "lvObjects");
                    list.Items[0].Selected = true;
                    edit.Start();
                    Invoke(list, "OnDoubleClick", EventArgs.Empty);
                    edit.Stop();
                    // The list row shows the new name once the popup has saved.
                    Assert.Equal("Freezer", list.Items[0].Text);
                    form.Close();
                }
                Assert.Equal("Freezer", new PWAppliance(appl.Id).Name);
            }
        }

        [Fact]
        public void TariffEnteredOnTheSettingsScreenIsStored()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Invoke(Find(form, "btSettings"), "OnClick", EventArgs.Empty);
                    Application.DoEvents();
                    Invoke(Find(form, "bttariffs"), "OnClick", EventArgs.Empty);
                    Application.DoEvents();
                    Control tariffs = Find(form, "pnTariffs");
                    Assert.True(tariffs.Visible);

                    Invoke(Find(tariffs, "btNew"), "OnClick", EventArgs.Empty);
                    ((DateTimePicker)Find(tariffs, "dpStartDate")).Value = new DateTime(2024, 1, 1);
                    Find(tariffs, "nbTariff").Text = "0.22";
                    Find(tariffs, "nbPeakTariff").Text = "0.25";
                    Find(tariffs, "nbCO2").Text = "0.5";
                    Invoke(Find(tariffs, "btSave"), "OnClick", EventArgs.Empty);
                    form.Close();
                }

                // The lookup is by date and type, then reloaded by id from the database. Id 0
                // means no tariff matched.
                PWTariff stored = new PWTariff(PWTariff.GetByDate(new DateTime(2024, 6, 1), LogDataType.Electricity).Id);
                Assert.True(stored.Id > 0);
                // Compared to six decimals, since the values are doubles.
                Assert.Equal(0.22, stored.Tariff, 6);
                Assert.Equal(0.25, stored.PeakTariff, 6);
                Assert.Equal(0.5, stored.CO2PerkWh, 6);
                // The day before the start date has no electricity tariff, so the new tariff does
                // not reach back.
                Assert.Equal(0, PWTariff.GetByDate(new DateTime(2023, 12, 31), LogDataType.Electricity).Id);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PersonalInfoConfirmedOnTheSettingsScreenIsStored(bool shareInfo)
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                // These settings are not part of the database folder, so they are restored in
                // finally.
                bool doNotSendInfo = PWSettings.DoNotSendInfo;
                bool doNotSendData = PWSettings.DoNotSendData;
                // Until the info is confirmed the panel asks for it once; the box is answered.
                List<string> asked = new List<string>();
                Timer answer = AnswerMessageBoxes(asked);
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        Invoke(Find(form, "btSettings"), "OnClick", EventArgs.Empty);
                        Application.DoEvents();
                        Invoke(Find(form, "btsupport"), "OnClick", EventArgs.Empty);
                        Control panel = Find(form, "pnPersonalInfo");
                        Assert.True(PumpUntil(() => asked.Contains("Check info and confirm."), 5000));

                        ValdeTor.Controls.PersonalInfoPanel info = (ValdeTor.Controls.PersonalInfoPanel)Find(panel, "ctPersonalInfo");
                        if (shareInfo)
                        {
                            info.InfoControls["SendInfo"].CheckBox.Checked = true;
                            info.InfoControls["FirstName"].TextBox.Text = "Ann";
                            info.InfoControls["PostalCode"].TextBox.Text = "1234AB";
                            info.InfoControls["EmailAddress"].TextBox.Text = "ann@example.org";
                        }
                        else
                        {
                            // Usage data only: the address is asked for the update e-mails.
                            info.InfoControls["SendInfo"].CheckBox.Checked = false;
                            ((ValdeTor.Controls.PersonalInfoPanel)Find(panel, "ctUsageData")).InfoControls["DataPostalCode"].TextBox.Text = "1234AB";
                            ValdeTor.Controls.PersonalInfoPanel updates = (ValdeTor.Controls.PersonalInfoPanel)Find(panel, "ctEmailUpdate");
                            Assert.True(updates.Visible);
                            updates.InfoControls["ReceiveUpdate"].CheckBox.Checked = true;
                            Assert.True(updates.InfoControls["ReceiveUpdate"].CheckBox.Checked);
                            updates.InfoControls["EmailAddress"].TextBox.Text = "ann@example.org";
                        }
                        Invoke(Find(panel, "btSave"), "OnClick", EventArgs.Empty);
                        form.Close();
                    }

                    // Only the chosen path stores its field. ReceiveUpdate is stored as the text
                    // "True".
                    Assert.Equal(shareInfo ? "Ann" : "True", PWPersonalInfo.GetByName(shareInfo ? "FirstName" : "ReceiveUpdate").Value);
                    Assert.Equal("ann@example.org", PWPersonalInfo.GetByName("EmailAddress").Value);
                    // Sending info is switched off exactly when it was not shared.
                    Assert.Equal(!shareInfo, PWSettings.DoNotSendInfo);
                    Assert.True(PWSetting.GetByName("ConfirmedV2").Bool);
                }
                finally
                {
                    answer.Stop();
                    PWSettings.DoNotSendInfo = doNotSendInfo;
                    PWSettings.DoNotSendData = doNotSendData;
                }
            }
        }

        [Fact]
        public void AddModuleWizardOpensOnTheNetworkOfTheStick()
        {
            string portName;
            Process standIn = Valnelix.Tests.Stick.StickFixture.StartStandIn(out portName);
            try
            {
                using (CoreFolder folder = new CoreFolder())
                {
                    folder.OpenNewDatabase("main.db3");
                    ReportsReady();
                    PWCore.OpenAllNetworks();
                    // The add-module wizard is expected to skip the network choice only with a
                    // single network.
                    Assert.Single(PWCore.OpenNetworks);

                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        bool onIdsPage = false;
                        PWNetwork network = null;
                        int seen = 0;
                        Timer look = new Timer();
                        look.Interval = 200;
                        // StartAddModuleWizard shows the wizard modally and blocks. This timer
                        // inspects it and closes it from inside its loop.
                        look.Tick += delegate
                        {
                            AddModuleWizardForm wizard = AddModuleWizardForm.Instance;
                            // Closed a few ticks after it shows, once its dialog loop runs.
                            if (wizard != null && wizard.Visible && ++seen == 3)
                            {
                                look.Stop();
                                onIdsPage = wizard.pgEnterIDsPage.Visible;
                                network = wizard.Network;
                                // Setting DialogResult closes a modal form and lets
                                // StartAddModuleWizard return.
                                wizard.DialogResult = DialogResult.Cancel;
                            }
                        };
                        look.Start();
                        form.StartAddModuleWizard();
                        // One network: the wizard skips the network choice and asks for modules.
                        Assert.True(onIdsPage);
                        Assert.Same(PWCore.OpenNetworks[0], network);
                        form.Close();
                    }
                }
            }
            finally
            {
                PWSettings.ComPortNames.Remove(portName);
                if (!standIn.HasExited) standIn.Kill();
                standIn.Dispose();
            }
        }
    
        [Fact]
        public void MeterWizardOpensInTheWindowWithoutLicencePages()
        {
            bool doNotSendData = PWSettings.DoNotSendData;
            // Restored in finally; the wizard runs with data sending off.
            PWSettings.DoNotSendData = true;
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        LanmeNex.MainForm wizard = null;
                        bool onTree = false;
                        Timer look = new Timer();
                        look.Interval = 200;
                        look.Tick += delegate
                        {
                            foreach (Form f in Application.OpenForms)
                            {
                                if (f is LanmeNex.MainForm && f.Visible)
                                {
                                    look.Stop();
                                    wizard = (LanmeNex.MainForm)f;
                                    onTree = wizard.pgModulesTreePage.Visible;
                                    // Closes the modal wizard so StartMeterWizard returns and the
                                    // checks below can run.
                                    wizard.DialogResult = DialogResult.Cancel;
                                    return;
                                }
                            }
                        };
                        look.Start();
                        form.StartMeterWizard();
                        // Child mode: owned by the window, on the meter tree, no licence, tariff or personal pages.
                        Assert.Same(form, wizard.Owner);
                        Assert.True(onTree);
                        Assert.Null(wizard.pgEnterLicense);
                        Assert.Null(wizard.pgTariffSetupPage);
                        Assert.Null(wizard.pgPersonalInfoPage);
                        form.Close();
                    }
                }
                finally
                {
                    // Runs even when an assertion fails, so no core thread is left running into
                    // the next test.
                    PWCore.StopThreads();
                    PWSettings.DoNotSendData = doNotSendData;
                }
            }
        }

        [Fact]
        public void AddModuleWizardWithoutANetworkSaysSoAndCloses()
        {
            using (CoreFolder folder = new CoreFolder())
            {
                folder.OpenNewDatabase("main.db3");
                ReportsReady();
                List<string> told = new List<string>();
                Timer answer = AnswerMessageBoxes(told);
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        // No stick is started, so no network is open.
                        form.StartAddModuleWizard();
                        Assert.Contains("No NC available.", told);
                        // After saying so, the wizard leaves no instance behind.
                        Assert.Null(AddModuleWizardForm.Instance);
                        form.Close();
                    }
                }
                finally
                {
                    answer.Stop();
                }
            }
        }

        [Fact]
        public void ProgramStartedAsAUserStartsItShowsItsWindowAndStopsOnAStopRequest()
        {
            string id = "mainapptest_" + Guid.NewGuid().ToString("N");
            using (CoreFolder folder = new CoreFolder())
            {
                string db = folder.File("new.db3");
                // The database file does not exist yet; the program makes it from the template at
                // start.
                ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(CoreFolder.Root, "bin", "EnergyManager.exe") + "\" /id=" + id + " /db=" + db);
                // Environment variables can be set only when the shell is not used.
                si.UseShellExecute = false;
                // Makes Mono ignore case and slash differences in paths.
                si.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process proc = Process.Start(si);
                try
                {
                    // The window's heartbeat timer polls the register once it shows; the missing
                    // database was made from the template.
                    Assert.True(PumpUntil(() => PWProcess.IsRegistered(id) && PWProcess.GetHeartBeatAge(id) <= 1 && File.Exists(db), 30000));
                    // A stop request addressed to this instance only. The process must find it,
                    // exit, and remove its own register entry.
                    PWProcess.SetRegisterValue(id, "Stop", PWStop.ThisInstance);
                    Assert.True(proc.WaitForExit(20000));
                    Assert.False(PWProcess.IsRegistered(id));
                }
                finally
                {
                    // Kill on an exited process throws, so the process is killed only while it
                    // still runs.
                    if (!proc.HasExited) proc.Kill();
                    proc.Dispose();
                }
            }
        }
    }
}
