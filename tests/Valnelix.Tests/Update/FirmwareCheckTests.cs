using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// The update wizard's firmware update against the portal stand-in and the stick stand-in. The
    /// portal refuses every licence, so the check starts behind it: what the update check does
    /// after the licence (NC, inventory, module info, update list, download) with
    /// PWSettings.UpdateUrl pointed at the stand-in, then the wizard's pages from Preparation on.
    /// </summary>
    [Collection("Database")]
    public class FirmwareCheckTests : IDisposable
    {
        private readonly CoreFolder _f = new CoreFolder();
        private readonly string _updates;
        private readonly Valnelix.Tests.Portal.ServersStandIn _portal;
        private readonly string _validationUrl = PWSettings.ValidationUrl;
        private readonly string _tempPath = PWSettings.ApplicationTempPath;
        private readonly PWLicense _license = PWPortal.License;
        private Process _stick;

        public FirmwareCheckTests()
        {
            _updates = _f.File("updates");
            Directory.CreateDirectory(Path.Combine(_updates, "firmware", PWModule.TYPE_NR.ToString()));
            _portal = new Valnelix.Tests.Portal.ServersStandIn("portal", "0", _updates, _f.File("kept"));
            PWSettings.ValidationUrl = PWSettings.UpdateUrl = PWSettings.UploadUrl = _portal.Url("portal");
            PWSettings.ApplicationTempPath = _f.File("temp") + "/";
            PWSettings.DatabasePath = PWApplication.Paths.CreateNewDb(_f.File("EnergyManagerData.db3"));
        }

        public void Dispose()
        {
            _portal.Dispose();
            if (_stick != null)
            {
                if (!_stick.HasExited) _stick.Kill();
                _stick.Dispose();
            }
            PWSettings.ComPortNames.Clear();
            PWCore.Close();
            PWSettings.ValidationUrl = _validationUrl;
            PWSettings.UpdateUrl = PWSettings.UploadUrl = "";
            PWSettings.ApplicationTempPath = _tempPath;
            PWPortal.License = _license;
            PWPortal.UpdateFiles.Clear();
            PWPortal.FirmwareFiles.Clear();
            PWPortal.FirmwareUpdates.Clear();
            UpdateWizardData.AllUpdatableModules.Clear();
            _f.Dispose();
        }

        /// <summary>Starts the stick stand-in on a free loopback port and lists its port name.</summary>
        private void StartStick()
        {
            string portName;
            _stick = Valnelix.Tests.Stick.StickFixture.StartStandIn(out portName);
        }

        /// <summary>Runs the message loop until done() or the seconds are over.</summary>
        private static bool Pump(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }

        private static void WaitWhile(Func<bool> running, int seconds)
        {
            Assert.True(Pump(() => !running(), seconds), "still running");
        }

        /// <summary>A timer, to be started, that notes the texts of each message box shown and
        /// answers it with its default button.</summary>
        internal static System.Windows.Forms.Timer AnswerBoxes(List<string> boxes)
        {
            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();
            watch.Interval = 100;
            watch.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name != "MessageForm" || !f.Visible) continue;
                    boxes.Add(string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text)));
                    ((Button)f.AcceptButton).PerformClick();
                    return;
                }
            };
            return watch;
        }

        [Fact]
        public void FirmwareUpdateBringsTheStickCirclesTheUpdateFolderImage()
        {
            StartStick();
            // The wizard's window opens the database and the stick's network (PWCore.Init).
            MainForm form = new MainForm();
            List<string> boxes = new List<string>();
            // Every box is answered with its default button (Yes to the activation warning).
            System.Windows.Forms.Timer watch = AnswerBoxes(boxes);
            try
            {
                form.Show();
                watch.Start();
                List<PWModule> circles = CheckAndDownload();

                // The pages after the update check, which leaves the modules it found.
                form.GotoPage(form.pgPreparationPage);
                form.ToNextPage();
                Assert.True(Pump(() => form.pgFinishPage.Visible, 600), form.Status);
                Assert.All(boxes, b => Assert.Contains(PWTranslate.T("{During activation, the nodes will switch off and on again!}"), b));
                DateTime? built = PWPortal.GetFirmwareUpdate(circles[0]).ImageTimeStamp;

                // The database holds the Circles' new firmware as the rebuild left it, read
                // afresh; then the Circles of the stand-in report it.
                PWCore.Close();
                PWCore.Init(false, true);
                foreach (PWModule c in circles)
                {
                    PWModule m = PWModule.GetByAddress(c.MACAddress);
                    Assert.Equal(built, m.FirmwareVersion);
                    Assert.True(QueryNodeThread.QueryNodeInfoDirect(m, 10, 2), m.MACAddress);
                    Assert.Equal(built, m.FirmwareVersion);
                }
            }
            finally
            {
                watch.Dispose();
                form.Close();
                form.Dispose();
            }
        }

        [Fact]
        public void NextWaitsWhileOnlyTheNCStillNeedsItsImage()
        {
            MainForm form = new MainForm();
            PWNetwork netw = PWNetwork.Get(0);
            netw.Store();
            PWModule nc = PWModule.Get(0);
            nc.MACAddress = "000D6F0000000002";
            nc.Type = PWModule.TYPE_NC;
            nc.Store();
            nc.LastSessionInfoDate = DateTime.Now;
            PWPortal.FirmwareUpdates.Add(nc, new FirmwareUpdate(nc, "", "2099-01-01", "nc.bin", 8));
            ((UpdateWizardData)form.WizardData).Network = netw;
            ((UpdateWizardData)form.WizardData).ModulesToUpdate.Add(nc);
            List<string> boxes = new List<string>();
            System.Windows.Forms.Timer watch = AnswerBoxes(boxes);
            try
            {
                form.Show();
                form.GotoPage(form.pgFirmwareUpdatePage);
                watch.Start();
                form.ToNextPage();
                Assert.True(form.pgFirmwareUpdatePage.Visible);
                Assert.Contains(PWTranslate.T("{Please wait until the MC and/or NC have been updated.}"), Assert.Single(boxes));
            }
            finally
            {
                watch.Dispose();
                form.Close();
                form.Dispose();
            }
        }

        /// <summary>
        /// The update check behind the licence: NC online, inventory, module info, the portal's
        /// list as PWPortal keeps it and the download of its images; gives the Circles.
        /// </summary>
        private List<PWModule> CheckAndDownload()
        {
            PWNetwork netw = Assert.Single(PWCore.OpenNetworks);

            // As the update check does after the licence (its states 11 to 14): the stack is up,
            // the NC online, then the inventory, and the info of every module found.
            Assert.True(PWCore.IsStackUp(netw));
            netw.StackWasUp = true;
            WaitForNCOnlineThread.StartThread(netw);
            WaitWhile(() => WaitForNCOnlineThread.IsAnyRunning, 120);
            Assert.True(netw.NC.Online, "NC online");
            InventoryScanThread.ClearFoundModules();
            InventoryScanThread.StartThread(netw);
            WaitWhile(() => InventoryScanThread.IsAnyRunning, 180);
            // The stick, the Circle+, the two Circles and the sleeping Switch, Sense and Scan, each
            // asked for its info as the check does (on a new database the sleeping ones too).
            List<PWModule> found = InventoryScanThread.AllFoundModules.ToList();
            Assert.Equal(7, found.Count);
            UpdateWizardData.AllUpdatableModules.AddRange(found);
            foreach (PWModule m in found)
            {
                Assert.True(PWCore.QueryInfoWait(m, 3, 1), m.MACAddress);
            }
            List<PWModule> circles = found.Where(m => m.Type == PWModule.TYPE_NR).ToList();
            Assert.Equal(2, circles.Count);

            // The update folder holds an image for Circles, built after their firmware.
            DateTime built = circles.Max(m => m.FirmwareVersion).AddDays(1);
            built = new DateTime(built.Year, built.Month, built.Day, 12, 0, 0, DateTimeKind.Utc);
            uint seconds = (uint)(built - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            File.WriteAllBytes(Path.Combine(_updates, "firmware", PWModule.TYPE_NR.ToString(), "circle.bin"),
                new byte[] { (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds, 0x55, 0xAA, 0x01, 0x02 });

            // The firmware check behind the licence: the portal's list, as PWPortal keeps it, and
            // the download of its images.
            XmlDocument reply = new PWLicense().PostRequest(PWSettings.UpdateUrl, PWPortal.BuildUpdateRequest(PWEnum.UpdateType.Firmware, found, false), null);
            foreach (XmlElement update in reply.SelectNodes("/UpdateResponse/Updates/NodeUpdate"))
            {
                string name = update.GetAttribute("FileName");
                if (name.EndsWith("readme.rtf")) continue;
                PWModule mod = PWModule.GetByAddress(update.GetAttribute("MACID"));
                PWPortal.FirmwareUpdates.Add(mod, new FirmwareUpdate(mod, update.GetAttribute("HWVersion"), update.GetAttribute("NewFWVersion"),
                    PWPortal.StripName(name), int.Parse(update.GetAttribute("FileSize"))));
                if (!PWPortal.UpdateFiles.Exists(n => ((XmlElement)n).GetAttribute("FileName") == name)) PWPortal.UpdateFiles.Add(update);
            }
            Assert.Equal(circles.Select(m => m.MACAddress).OrderBy(m => m), PWPortal.FirmwareUpdates.Keys.Select(m => m.MACAddress).OrderBy(m => m));
            PWPortal.DownloadFirmware();
            foreach (FirmwareUpdate fu in PWPortal.FirmwareUpdates.Values)
            {
                Assert.Equal(built, fu.ImageTimeStamp);
                Assert.False(fu.IsUpToDate);
            }
            return circles;
        }
    }
}
