/*
 * Runs an over-the-air firmware update of a network's modules as a wizard page. On show it drops
 * modules that have no session info after the firmware epoch and are offline, sorts the rest by
 * type into one ordered work list and resets their update records, then starts tmStatus. Each
 * tmStatus tick stops the timer, repaints the modules the OTA thread is working on and advances
 * the _status state machine: check stored firmware, send firmware, retry or prompt, then final
 * preparation. It restarts the timer at the end unless the window is being closed. tmInfoUpdate
 * repaints rows for modules queued in RefreshedModules, and BeforeNextPage holds navigation back
 * while the MC or NC still needs an image.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Valnelix.UI;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Util;
using Valnelix.Core.Threads;
using PWModuleType = Valnelix.IO.DataTypes.PWModuleType;
using Valnelix.Images;
using System.Threading;
using System.Drawing;
using Valnelix.UI.Wizard.Forms;

namespace ObteRen.Pages
{
    public class FirmwareUpdatePage : UpdateWizardPage
    {
        /// <summary>
        /// Owns both timers, so disposing it in Dispose also disposes tmStatus and tmInfoUpdate.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Valnelix.UI.Controls.PWListView lvModules;
        private System.Windows.Forms.Timer tmStatus;
        private Valnelix.UI.Controls.PWRtfBox rtfText;
        /// <summary>
        /// Enabled from construction but has no Tick handler here; OnShow attaches
        /// tmInfoUpdate_Tick and the hide branch detaches it.
        /// </summary>
        internal System.Windows.Forms.Timer tmInfoUpdate;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvModules = new Valnelix.UI.Controls.PWListView();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
            this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvModules
            // 
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new System.Drawing.Point(4, 103);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(492, 167);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 0;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = System.Windows.Forms.View.Details;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // rtfText
            // 
            this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfText.ForeColor = System.Drawing.Color.Black;
            this.rtfText.Location = new System.Drawing.Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Updating nodes with new firmware\\fs16 .\\}\\b\\fs17\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 103);
            this.rtfText.TabIndex = 43;
            // 
            // tmInfoUpdate
            // 
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            // 
            // FirmwareUpdatePage
            // 
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "FirmwareUpdatePage";
            this.BeforeNextPage += new PageCancelEventHandler(this.FirmwareUpdatePage_BeforeNextPage);
            this.OnShow += new PageHandledEventHandler(this.FirmwareUpdatePage_OnShow);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Modules keyed by Name per type, so a duplicate name is kept only once; ResetList clears
        /// these three lists and fills them.
        /// </summary>
        SortedList<string, PWModule> _updatemcs = new SortedList<string, PWModule>();
        SortedList<string, PWModule> _updatencs = new SortedList<string, PWModule>();
        SortedList<string, PWModule> _updatenrs = new SortedList<string, PWModule>();
        SortedList<string, PWModule> _updateseds = new SortedList<string, PWModule>();
        /// <summary>
        /// The OTA work list, built by ResetList in NR-group, NC, MC order; state 5 may replace it
        /// with only the modules that still need work.
        /// </summary>
        List<PWModule> _updatemods = new List<PWModule>();

        DateTime _starttime = DateTime.Now;

        public FirmwareUpdatePage()
        {
            InitializeComponent();
            // Row icons come from the 32 and 20 pixel image lists.
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        /// <summary>
        /// Runs on both show and hide; _status is reset first, so every new show restarts the state
        /// machine at the firmware check.
        /// </summary>
        void FirmwareUpdatePage_OnShow(object sender, System.ComponentModel.HandledEventArgs e)
        {
            _status = 0;
            if (!this.Visible)
            {
                tmStatus.Stop();
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                tmInfoUpdate.Tick -= new EventHandler(this.tmInfoUpdate_Tick);
                return;
            }

            // Columns are added only once; their keys are the names that PWCore_onModuleInfoUpdate
            // uses to look up subitems.
            if (lvModules.Columns.Count == 0)
            {
                lvModules.Columns.Add("address", _T("{Module}"), 75);
                lvModules.Columns.Add("type", _T("{Type}"), 70);
                lvModules.Columns.Add("appliance", _T("{Appliance}"), 70);
                lvModules.Columns.Add("status", _T("{Status}"), 120);
                lvModules.Columns.Add("firmware", _T("{Firmware}"), 70);
                lvModules.Columns.Add("newfirmware", _T("{New}"), 70);
                lvModules.Columns.Add("room", _T("{Room}"), 120);
                lvModules.Columns.Add("time", _T("{Time}"), 80, HorizontalAlignment.Right);
                if (PWApplication.F_MultipleNetworks)
                    lvModules.Columns.Add("network", _T("{Network}"), 65);
            }
            this.tmInfoUpdate.Tick += new System.EventHandler(this.tmInfoUpdate_Tick);

            // Loops over a copy because matching modules are removed from ModulesToUpdate inside
            // the loop.
            foreach (PWModule module in new List<PWModule>(ModulesToUpdate))
            {
                // A module that is offline and has no session info after the epoch is flagged
                // NotInNetWork and dropped from both the page list and the portal's update
                // records.
                if(!module.Online && module.LastSessionInfoDate <= Constant.VALNELIX_FW2EPOCH)
                {
                    module.NotInNetWork = true;
                    ModulesToUpdate.Remove(module);
                    PWPortal.FirmwareUpdates.Remove(module);
                }
            }

            this.ResetList();
            this.tmStatus.Interval = 500;
            this.tmStatus.Start();
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
        }

        /// <summary>
        /// Gives every module a FirmwareUpdate record, clears its ready flags and marks it as
        /// needing an image, so the later stages start from a known state.
        /// </summary>
        private void ResetList()
        {
            _updatemcs.Clear();
            _updatencs.Clear();
            _updatenrs.Clear();

            List<PWModule> modules = new List<PWModule>(ModulesToUpdate);
            foreach (PWModule module in modules)
            {
                FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(module);
                if (fu == null)
                    PWPortal.FirmwareUpdates.Add(module, fu = new FirmwareUpdate(module));
                // Records whether the relay was open before the update starts.
                fu.WasSwitchedOff = !module.RelayClosed;
                fu.ReadyForActivate = fu.ReadyForReset = false;
                fu.NeedsImage = true;

                // Module types not listed here get a row but are put in no list, so no OTA stage
                // is run for them.
                switch ((PWModuleType)module.Type)
                {
                    case PWModuleType.MC:
                        if (!_updatemcs.ContainsKey(module.Name))
                            _updatemcs.Add(module.Name, module);
                        break;
                    case PWModuleType.NC:
                        if (!_updatencs.ContainsKey(module.Name))
                            _updatencs.Add(module.Name, module);
                        break;
                    case PWModuleType.STEAL:
                    case PWModuleType.NS:
                    case PWModuleType.NR:
                    case PWModuleType.NE_USB:
                        if (!_updatenrs.ContainsKey(module.Name))
                            _updatenrs.Add(module.Name, module);
                        break;
                }
                this.PWCore_onModuleInfoUpdate(module);
            }
            // NR-group modules come first in the work list, followed by NCs and then MCs.
            this._updatemods = new List<PWModule>(this._updatenrs.Values);
            this._updatemods.AddRange(this._updatencs.Values);
            this._updatemods.AddRange(this._updatemcs.Values);
        }

        /// <summary>
        /// Repaints modules that were queued as refreshed, but only those that belong to this
        /// page's Network.
        /// </summary>
        void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            // Count is read without the lock only as a quick way to skip the tick; the real
            // snapshot is taken under the lock.
            if (!this.Visible || RefreshedModules.Count == 0)
                return;

            List<PWModule> refreshedmods;
            lock (RefreshedModules)
            {
                // Copying and clearing under the same lock means an entry queued between the two
                // steps cannot be lost.
                refreshedmods = new List<PWModule>(RefreshedModules);
                RefreshedModules.Clear();
            }
            foreach (PWModule m in refreshedmods)
                if (m.Network == Network)
                    this.PWCore_onModuleInfoUpdate(m);
        }

        /// <summary>
        /// Adds or updates the module's row from its FirmwareUpdate record and chooses a colour by
        /// priority: green when idle and ready or already current, then red for "failed", then blue
        /// or black when online, and light gray otherwise.
        /// </summary>
        void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            try
            {
                // Modules with no session info after the epoch get no row.
                if (mod.LastSessionInfoDate <= Constant.VALNELIX_FW2EPOCH)
                    return;

                // The row is remembered so CheckWorkingModules can scroll it into view.
                ListViewItem i = _lastupdateditem = Valnelix.UI.Util.AddModuleItem(lvModules, mod);

                FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(mod);
                if (fu == null)
                {
                    i.ForeColor = Color.LightGray;
                    i.ImageKey = lvModules.SmallImageList.MakeStatusIcon(mod.ImageName, PWEnum.SwitchState.Off, false);
                    return;
                }
                i.SubItems["newfirmware"].Text = fu.FirmwareDate;
                // Progress is shown only mid-transfer: phase "send" at 45 gives the translated
                // phase plus " 45%", while 0 or 100 gives the phase alone.
                i.SubItems["status"].Text = (fu.Progress > 0 && fu.Progress < 100) ? string.Format("{0} {1}%", _T("{" + fu.Phase + "}"), fu.Progress) : _T("{" + fu.Phase + "}");
                // A duration of 125 seconds is shown as "2:05".
                if (fu.Duration.TotalSeconds > 0)
                    i.SubItems["time"].Text = string.Format("{0}:{1:00}", fu.Duration.Minutes, fu.Duration.Seconds);
                // Green needs Progress at 0 or 100 as well as one of the ready or up-to-date
                // conditions, so a module that is partway through a transfer never shows green.
                if ((fu.Progress == 0 || fu.Progress == 100) && (fu.ReadyForReset || (mod.FirmwareDate == fu.FirmwareDate && fu.IsUpToDate) || fu.ReadyForActivate))
                    i.ForeColor = Color.Green;
                else if (fu.Phase == "failed")
                    i.ForeColor = Color.Red;
                else if (mod.Online)
                    i.ForeColor = fu.NeedsImage ? Color.Blue : Color.Black;
                else
                    i.ForeColor = Color.LightGray;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drains the OTA thread's current modules for this network until none is returned,
        /// repainting each one.
        /// </summary>
        void CheckWorkingModules()
        {
            PWModule mod;
            while ((mod = OTAThread.GetCurrentModule(Network)) != null)
            {
                PWCore_onModuleInfoUpdate(mod);
                // Auto-scrolling is skipped while any mouse button is held, so it does not fight
                // the user scrolling or dragging.
                if (_lastupdateditem != null && System.Windows.Forms.Control.MouseButtons == 0)
                    _lastupdateditem.EnsureVisible();
            }
        }

        /// <summary>
        /// Counts automatic retries in state 5; an automatic retry happens only while the
        /// incremented value stays below 5.
        /// </summary>
        int _failedretrycnt = 0;
        /// <summary>
        /// State machine step: 0 check, 1 wait for check, 2 send, 3 wait for send, 4 pass, 5 retry
        /// decision, 6 count prepared modules, 7 finish; 8 and above match no case.
        /// </summary>
        int _status = 0;
        ListViewItem _lastupdateditem = null;

        void tmStatus_Tick(object sender, EventArgs e)
        {
            if (!this.Visible || PWMessageBox.IsShowingModal)
                return;

            // The timer is stopped while a step runs, so a message box shown inside the step
            // cannot let another tick start the step again.
            this.tmStatus.Stop();
            CheckWorkingModules();
            if (OTAThread.NetworkNeedsReopend(Network))
                ReopenNetwork(10);
            switch (_status)
            {
                case 0:
                    _starttime = DateTime.Now;
                    Wizard.Status = "{Checking stored firmware on nodes...}";
                    // The first poll comes 30 seconds after the check thread starts; state 1 then
                    // polls every second.
                    OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.CheckFirmware);
                    this._status++;
                    tmStatus.Interval = 30000;
                    break;
                case 1:
                    tmStatus.Interval = 1000;
                    if (OTAThread.IsThreadRunning(Network))
                        this.Wizard.Status = _F("{Checking stored firmware on nodes: {0} left.}", OTAThread.GetModulesToLeftToDo(Network));
                    else
                        _status++;
                    break;
                case 2:
                    // Counts modules still flagged NeedsImage after the check; if there are none,
                    // the thread is stopped and sending is skipped.
                    int cnt = 0;
                    foreach (PWModule module in ModulesToUpdate)
                    {
                        FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(module);
                        if (fu != null && fu.NeedsImage)
                            cnt++;
                    }
                    if (cnt > 0)
                    {
                        Wizard.Status = "{Sending firmware to nodes...}";
                        OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.SendFirmware);
                        OTAThread.KickThread(Network);
                    }
                    else OTAThread.StopThread(Network);
                    _status++;
                    break;
                case 3:
                    if (OTAThread.IsThreadRunning(Network))
                    {
                        OTAThread.KickThread(Network);
                        Wizard.Status = _F("{Sending firmware to nodes: {0} left.}", OTAThread.GetModulesToLeftToDo(Network));
                    }
                    else
                        if (!Network.MC.Online)
                        {
                            PWMessageBox.Show(this, _F("{Problems with MC '{0}' of network '{1}', please reconnect.}", Network.MC.Name, Network.Name), MessageBoxButtons.OK, MessageBoxIcon.Error, 30*24 , DialogResult.None);
                            ReopenNetwork(10);
                            _status = 2;
                        }
                        else
                            this._status++;
                    break;
                case 4:
                    _status++;
                    break;
                case 5:
                    // Collects modules that failed or still need an image without being ready,
                    // clearing their phase, flags and failure count so they can run again.
                    List<PWModule> todos = new List<PWModule>();
                    foreach (PWModule module in this.ModulesToUpdate)
                    {
                        FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(module);
                        if (fu != null && (fu.FailedCount > 0 || (fu.NeedsImage && !fu.ReadyForReset && !fu.ReadyForActivate)))
                        {
                            todos.Add(module);
                            fu.Phase = "";
                            fu.ReadyForActivate = fu.ReadyForReset = false;
                            fu.FailedCount = 0;
                        }
                    }
                    if (todos.Count > 0)
                    {
                        // In an auto mode the first four passes retry at once with only these
                        // modules as the work list and without ResetList; the fifth pass asks the
                        // user.
                        if (++_failedretrycnt<5 && (UpdateWizardPage.AutoRestartSourceAfterPreparation || UpdateWizardPage.AutoActivate || UpdateWizardPage.AutoUpdate))
                        {
                            _updatemods = todos;
                            _status = 0;
                            break;
                        }
                        // The prompt times out to Retry after 10*60 in the auto-update or
                        // auto-restart modes, and waits with no timeout otherwise.
                        int td = UpdateWizardPage.AutoUpdate || UpdateWizardPage.AutoRestartSourceAfterPreparation || UpdateWizardPage.AutoRestartSource ? 10 * 60 : 0;
                        switch (PWMessageBox.Show(this, "{Not all nodes updated. Retry?}", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning, td, DialogResult.Retry))
                        {
                            case DialogResult.Retry:
                                ReopenNetwork(5);
                                // A manual Retry rebuilds the full list from ModulesToUpdate, not
                                // only the failed modules.
                                this.ResetList();
                                _status = 0;
                                break;
                            case DialogResult.Ignore:
                                _status++;
                                break;
                            // Abort closes the window and returns before the timer is restarted.
                            default:
                                ((MainForm)this.Wizard).CloseWindow();
                                return;
                        }
                    }
                    else _status++;
                    break;
                case 6:
                    int cnt2 = 0;
                    foreach (PWModule module in this.ModulesToUpdate)
                    {
                        this.PWCore_onModuleInfoUpdate(module);
                        FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(module);
                        if (fu != null && (fu.ReadyForReset || fu.ReadyForActivate))
                            cnt2++;
                    }
                    tmStatus.Interval = 1000;
                    if (cnt2 == 0)
                    {
                        Wizard.Status = "{No update required.}";
                        // The "no need" message and Terminate apply only when MainForm.Count is 0
                        // and no auto-restart mode is set; the window is closed in either case.
                        if (MainForm.Count == 0 && !UpdateWizardPage.AutoRestartSourceAfterPreparation && !UpdateWizardPage.AutoRestartSource)
                        {
                            PWMessageBox.Show(this, "{No need for update. Exit.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            UpdateWizardPage.Terminate = true;
                        }
                        ((MainForm)this.Wizard).CloseWindow();
                    }
                    else
                    {
                        Wizard.Status = "{All nodes prepared.}";
                        // If the NC's record is neither current nor ready, another CheckFirmware
                        // pass is run, and state 7 waits for it.
                        FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(Network.NC);
                        if(fu != null && !fu.IsUpToDate && !fu.ReadyForActivate && !fu.ReadyForReset)
                            OTAThread.StartThread(Network, _updatemods, PWPortal.FirmwareUpdates, OTAThread.OTASTAGE.CheckFirmware);
                        _status++;
                    }
                    break;
                case 7:
                    // Once the thread is idle, the window is closed in
                    // auto-restart-after-preparation mode or when Finished is set; otherwise the
                    // wizard moves on with AutoActivate, or starts a node info refresh.
                    if (!OTAThread.IsThreadRunning(Network))
                    {
                        bool refresh = false;
                        if(UpdateWizardPage.AutoRestartSourceAfterPreparation || this.Finished)
                        {
                            ((MainForm)this.Wizard).CloseWindow();
                            return;
                        }
                        if (UpdateWizardPage.AutoActivate)
                            this.Wizard.ToNextPage();
                        else
                            refresh = true;
                        if(refresh)
                            NodeInfoThread.StartThread(Network, true, false);
                        Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.Back;
                        // Moves to state 8, which matches no case, so later ticks only repaint
                        // working modules and reopen the network when needed.
                        this._status++;
                    }
                    break;
            }
            tmStatus.Start();
        }

        /// <summary>
        /// Checks the modules before the wizard leaves the page: unfinished ordinary modules can be
        /// dropped as failed after the user confirms, and an unfinished MC or NC always cancels
        /// navigation.
        /// </summary>
        void FirmwareUpdatePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int cnt = 0;
            bool mcsell = false;
            bool ncsell = false;

            List<PWModule> todos = new List<PWModule>();
            foreach (PWModule module in this.ModulesToUpdate)
            {
                this.PWCore_onModuleInfoUpdate(module);
                FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(module);

                // An MC or NC that still needs an image sets its flag and skips the rest of the
                // loop, unless it is the module the OTA thread is currently working on, in which
                // case it falls through to the general check.
                if (fu.NeedsImage && !fu.ReadyForReset && !fu.ReadyForActivate && module != OTAThread.CurrentModule(Network))
                {
                    switch ((PWModuleType)module.Type)
                    {
                        case PWModuleType.MC:
                            mcsell = true;
                            continue;
                        case PWModuleType.NC:
                            ncsell = true;
                            continue;
                    }
                }

                if (fu != null && fu.NeedsImage && !fu.ReadyForReset && !fu.ReadyForActivate)
                {
                    todos.Add(module);
                    cnt++;
                }
            }
            if (cnt > 0)
            {
                if (PWMessageBox.Show(this, "{Not all nodes updated. Continue?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                // Confirmed modules are removed from both lists, marked failed with zero progress,
                // and their rows are grayed over the colour that was just painted.
                foreach (PWModule m in todos)
                {
                    _updatemods.Remove(m);
                    this.ModulesToUpdate.Remove(m);
                    FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(m);
                    fu.Phase = "failed";
                    fu.Progress = 0;
                    this.PWCore_onModuleInfoUpdate(m);
                    ListViewItem i = Valnelix.UI.Util.GetItem(this.lvModules, m);
                    if (i != null)
                        i.ForeColor = Color.Gray;
                }
            }
            // Navigation is cancelled even if the user already confirmed the prompt above; state 2
            // then sends firmware again on the next tick.
            if (mcsell || ncsell)
            {
                OTAThread.StopThread(Network);
                PWMessageBox.Show(this, "{Please wait until the MC and/or NC have been updated.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this._status = 2;
                e.Cancel = true;
            }
        }
    }
}
