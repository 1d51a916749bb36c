using System;
using System.ComponentModel;
using System.Collections.Generic;

using System.Windows.Forms;

using Valnelix.Util;
using Valnelix.Images;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Core;
using Valnelix.UI;
using Valnelix.Core.Threads;
using PWModuleType = Valnelix.IO.DataTypes.PWModuleType;
using Valnelix.UI.Controls;

namespace ObteRen.Pages
{
    public class NetworkRebuildPage : UpdateWizardPage
    {
        private System.ComponentModel.IContainer components;
        private PWListView lvModules;
        private System.Windows.Forms.Timer tmStatus;
        private PWRtfBox rtfText;
        internal System.Windows.Forms.Timer tmInfoUpdate;
        /// <summary>
        /// Holds a STAGE as an int so stages can step with ++, -- and offsets. Values outside the
        /// enum, such as the hidden value WAIT_NETWORK + 99 or FINISHED + 1 after closing, match no
        /// case in tmStatus_Tick, so ticks then only refresh rows.
        /// </summary>
        int _status;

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
            this.lvModules = new PWListView();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.rtfText = new PWRtfBox();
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
            this.lvModules.TabIndex = 1;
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
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Rebuilding network if necessary.\\}\\b\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 103);
            this.rtfText.TabIndex = 42;
            // 
            // tmInfoUpdate
            // 
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            // 
            // NetworkRebuildPage
            // 
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "NetworkRebuildPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.NetworkRebuildPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.NetworkRebuildPage_OnShow);
            this.ResumeLayout(false);
        }

        List<PWModule> _mcs = new List<PWModule>();
        List<PWModule> _ncs = new List<PWModule>();
        List<PWModule> _nrs = new List<PWModule>();
        List<PWModule> _seds = new List<PWModule>();
        /// <summary>
        /// Set only in WAIT_NC. Until then, MinValue places no delay on ACCEPT_NODES.
        /// </summary>
        DateTime _modulesActivatedDelay = DateTime.MinValue;

        public NetworkRebuildPage()
        {
            InitializeComponent();
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        private void NetworkRebuildPage_OnShow(object sender, HandledEventArgs e)
        {
            if (this.Visible == false)
            {
                tmStatus.Stop();
                tmInfoUpdate.Tick -= new EventHandler(tmInfoUpdate_Tick);
                // Parks the state machine on a value that no case handles. A late tick then does
                // nothing, and BeforeNextPage treats the page as not rebuilding.
                _status = (int)STAGE.WAIT_NETWORK + 99;
            }
            else
            {
                if (lvModules.Columns.Count == 0)
                {
                    lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left);
                    lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left);
                    lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left);
                    lvModules.Columns.Add("status", _T("{Status}"), 70, HorizontalAlignment.Left);
                    lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left);
                    lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right);
                    lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left);
                    // The network column is added only when multiple networks are enabled.
                    if (PWApplication.F_MultipleNetworks) lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left);
                }

                if (lvModules.LargeImageList == null)
                    lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
                if (lvModules.SmallImageList == null)
                    lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

                // Attached on every show and detached on every hide. Show and hide must stay
                // paired, or the handler runs more than once per tick.
                tmInfoUpdate.Tick += new EventHandler(tmInfoUpdate_Tick);

                // Make categories
                foreach (PWModule mod in Network.Modules)
                {
                    PWPortal.GetFirmwareUpdate(mod);

                    ListViewItem item = Valnelix.UI.Util.AddModuleItem(lvModules, mod);
                    // Only online modules that got a list row are sorted into the type lists.
                    if ((item != null) && (mod.Online == true))
                    {
                        switch ((PWModuleType)mod.Type)
                        {
                            case PWModuleType.RedNodeNET:
                                _mcs.Add(mod);
                                break;
                            case PWModuleType.Circle:
                                _ncs.Add(mod);
                                break;
                            case PWModuleType.RedNode:
                            case PWModuleType.RedNodeSWITCH:
                            case PWModuleType.DarkNode:
                            case PWModuleType.DarkNodeSWITCH:
                                _nrs.Add(mod);
                                break;
                        }
                    }
                }

                // You requested a activate or reset yourself
                FirmwareUpdate mcFirmware = PWPortal.GetFirmwareUpdate(Network.MC);
                FirmwareUpdate ncFirmware = PWPortal.GetFirmwareUpdate(Network.NC);
                // If neither controller is activating, both reset flags are cleared. Otherwise
                // each controller that is not activating is marked for reset. Example: MC
                // activating and NC not gives MC.ReadyForReset = false and NC.ReadyForReset =
                // true.
                if (((mcFirmware == null) || (mcFirmware.ReadyForActivate == false)) && ((ncFirmware == null) || (ncFirmware.ReadyForActivate == false)))
                {
                    if (mcFirmware != null)
                        mcFirmware.ReadyForReset = false;
                    if (ncFirmware != null)
                        ncFirmware.ReadyForReset = false;
                }
                else
                {
                    if (mcFirmware != null)
                        mcFirmware.ReadyForReset = (mcFirmware.ReadyForActivate == false);
                    if (ncFirmware != null)
                        ncFirmware.ReadyForReset = (ncFirmware.ReadyForActivate == false);
                }

                // If a reset is required, reset all the modules.
                if (
                    ((mcFirmware != null) && ((mcFirmware.ReadyForReset == true) || (mcFirmware.ReadyForActivate == true))) ||
                    ((ncFirmware != null) && ((ncFirmware.ReadyForReset == true) || (ncFirmware.ReadyForActivate == true))))
                {
                    // When either controller resets or activates, the whole network is rebuilt.
                    // Every module with update info that is not itself activating is therefore
                    // marked for reset as well.
                    foreach (PWModule mod in Network.Modules)
                    {
                        FirmwareUpdate modFirmware = PWPortal.GetFirmwareUpdate(mod);
                        if ((modFirmware != null) && (modFirmware.ReadyForActivate == false))
                            modFirmware.ReadyForReset = true;
                    }
                }

                // The first tick comes after 500 ms and enables Back. Until then, all navigation
                // is disabled.
                _status = (int)STAGE.WAIT_NETWORK + 0;
                tmStatus.Interval = 500;
                tmStatus.Start();

                Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.None;
            }
        }

        private void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            if ((Visible == true) && (RefreshedModules.Count > 0))
            {
                // Make a copy of the refresheds now to avoid the wrath of the
                // thredes daemons
                List<PWModule> handles;
                // Copies and clears under the lock, then updates rows outside it. Threads adding
                // to RefreshedModules are blocked only for the copy. Modules from other networks
                // are dropped with the clear.
                lock (RefreshedModules)
                {
                    handles = new List<PWModule>(RefreshedModules);
                    RefreshedModules.Clear();
                }

                foreach (PWModule mod in handles)
                {
                    if (mod.Network == Network)
                        PWCore_onModuleInfoUpdate(mod);
                }
            }
        }

        ListViewItem _lastupdateditem;
        private void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            try
            {
                // Kept for CheckWorkingModules, which scrolls to it. It may be null when the
                // module has no row.
                ListViewItem item = _lastupdateditem = Valnelix.UI.Util.RefreshModuleItem(lvModules, mod);
                FirmwareUpdate firmware = PWPortal.GetFirmwareUpdate(mod);
                if ((item == null) || (firmware == null))
                    return;

                // While waiting for the MC, rows of updated modules seen within the last hour are
                // shown in black.
                if ((_status == (int)STAGE.WAIT_MC) && (firmware.Phase == "waiting") &&
                    (mod.LastSeenSeconds < 3600) && (ModulesToUpdate.Contains(mod)))
                {
                    mod.LastSessionInfoDate = DateTime.Now.AddMinutes(-5);
                    item.ForeColor = System.Drawing.Color.Black;
                }
                else if ((_status > (int)STAGE.WAIT_MC) && (firmware.Phase == "waiting") && (mod.Online == true) && (mod.LastSeenSeconds < 60))
                {
                    firmware.Phase = "online";
                    if ((firmware.IsActivated == true) || (firmware.IsReset == true))
                    {
                        if (firmware.WasSwitchedOff == mod.RelayClosed)
                        {
                            SwitchAppliancesThread.SwitchNodeDirect(mod, !firmware.WasSwitchedOff, 3, 2);
                        }

                        // A schedule is resent only to modules that have an appliance and an
                        // active schedule with Id > 0.
                        if ((mod.Appliance != null) && (mod.ActiveSchedule.Id > 0))
                        {
                            SendScheduleThread.AddModuleAndSend(mod);
                        }
                    }
                }
                else if ((mod.IsSED == true) && (mod.Online == false))
                {
                    item.ImageKey = Valnelix.Images.Util.MakeStatusIcon(lvModules.SmallImageList, mod.ImageName, PWEnum.SwitchState.Failure, false);
                }

                if (firmware.Phase == "online")
                {
                    // A module whose new firmware should be running but reports a different
                    // FirmwareDate is shown in red. The return skips the green colour, so the
                    // status text is set here as well.
                    if ((firmware.ReadyForActivate == true) || (firmware.IsActivated == true))
                    {
                        if (firmware.FirmwareDate != mod.FirmwareDate)
                        {
                            item.ForeColor = System.Drawing.Color.Red;
                            item.SubItems["status"].Text = _T("{" + firmware.Phase + "}");
                            return;
                        }
                    }

                    item.ForeColor = System.Drawing.Color.Green;
                }
                item.SubItems["status"].Text = _T("{" + firmware.Phase + "}");
            }
            catch { } // ignore
        }

        private void NetworkRebuildPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // Closing is held back only while the rebuild is running, that is strictly between
            // WAIT_NETWORK and FINISHED. The hidden value (99) and the closed value (FINISHED + 1)
            // fall outside this range, so they close directly.
            if (((_status > (int)STAGE.WAIT_NETWORK) && (_status < (int)STAGE.FINISHED)) && // Stop when we're starting, not when we're done
                ((Network.MC.Online == false) || 
                 (GetOwnershipThread.IsThreadRunning(Network)) ||
                 ((AcceptModulesThread.IsThreadRunning(Network)) && (AcceptModulesThread.GetNotYetOnlineModulesCount(Network) > 0))))
            {
                if (PWMessageBox.Show(this, "{Not all nodes online. Continue?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) 
                    _status = (int)STAGE.WAIT_MC + 6;
                e.Cancel = true;
            }
            else
                (Wizard as MainForm).CloseWindow();
        }

        /// <summary>
        /// Poll the current one module OTA was doing to check for refresh
        /// </summary>
        private void CheckWorkingModules()
        {
            PWModule mod;
            while ((mod = OTAThread.GetCurrentModule(Network)) != null)
            {
                PWCore_onModuleInfoUpdate(mod);

                // Scrolls only when no mouse button is held, so the list does not jump while the
                // user is scrolling or selecting.
                if ((_lastupdateditem != null) && (Control.MouseButtons == MouseButtons.None))
                    _lastupdateditem.EnsureVisible();
            }
        }

        /// <summary>
        /// The order of these members is part of the logic. Stages advance with _status++,
        /// _status-- and offsets such as WAIT_MC + 6 (INITIALIZE), and they are compared with &lt;
        /// and &gt;, so reordering or inserting a member changes which stage runs.
        /// </summary>
        enum STAGE { WAIT_NETWORK, WAIT_MC, LINK_NC, WAIT_NC, NODE_LIST, ACCEPT_NODES, WAIT_NODES, INITIALIZE, SEND_GROUPS, SEND_SCHEDULES, FINISHING, FINISHED }
        int _scheduleSentCount = 0;
        private void tmStatus_Tick(object sender, EventArgs e)
        {
            if ((Visible == true) && (PWMessageBox.IsShowingModal == false))
            {
                FirmwareUpdate fmMC = null;
                FirmwareUpdate fmUpdate = null;
                FirmwareUpdate fmNC = null;

                // The timer is stopped for the whole tick and restarted at the end. The message
                // box and worker calls below can pump messages, and this keeps the handler from
                // running again inside itself. Ticks skipped by the check above leave the timer
                // running, so they are retried at the current interval.
                tmStatus.Stop();
                // Default one-second step. Any stage that sets its own interval below overrides
                // this for the next tick only.
                tmStatus.Interval = 1000;
                try
                {
                    CheckWorkingModules();

                    switch ((STAGE)_status)
                    {
                        //
                        // Startup of the window
                        //
                        case STAGE.WAIT_NETWORK:
                            {
                                Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back;
                                _status++;
                            }
                            break;
                            
                        //
                        // Wait for the Master Controller to come up
                        //
                        case STAGE.WAIT_MC:
                            {
                                foreach (PWModule mod in ModulesToUpdate)
                                {
                                    fmUpdate = PWPortal.GetFirmwareUpdate(mod);
                                    mod.LastSessionInfoDate = DateTime.Now.AddMinutes(-5);
                                    fmUpdate.Phase = "waiting";
                                }

                                fmMC = PWPortal.GetFirmwareUpdate(Network.MC);

                                //
                                // Refresh the network
                                //
                                Network = PWNetwork.Get(Network.Id);
                                tmStatus.Interval = 1000;
                                _status++;
                            }
                            break;

                        //
                        // Link to the Network Coordinator, check to see what should be
                        // done afterwards
                        //
                        case STAGE.LINK_NC:
                            {
                                PWCore.dbgWrite("MC hash={0}, status={1}", Network.MC.GetHashCode(), (Network.MC.Online == true)?"Online":"Offline");
                                // Brings LastSeenDate up to LastInfoDate when the info is newer,
                                // before Online is tested.
                                if (Network.MC.LastSeenDate < Network.MC.LastInfoDate)
                                    Network.MC.LastSeenDate = Network.MC.LastInfoDate;

                                if (Network.MC.Online == false)
                                {
                                    // Steps back to WAIT_MC. That stage marks the modules as
                                    // waiting again and reloads the network before the next
                                    // attempt.
                                    _status--; // WAIT_MC
                                    ReopenNetwork(5);
                                }
                                else
                                    if (Network.StackWasUp == false)
                                        _status = (int)STAGE.FINISHED;
                                    else
                                    {
                                        Wizard.Status = "{Linking to NC...}";

                                        // We still need to trigger a circle after this.
                                        fmMC = PWPortal.GetFirmwareUpdate(Network.MC);
                                        if (fmMC != null)
                                        {
                                            // The NC is re-linked only when the MC was reset or
                                            // activated. Otherwise WAIT_NC finds no ownership
                                            // thread running and moves on at the next tick.
                                            if ((fmMC.ReadyForReset == true) || (fmMC.ReadyForActivate == true))
                                            {
                                                // Ok, we need to do something.
                                                fmNC = PWPortal.GetFirmwareUpdate(Network.NC);
                                                if (fmNC != null)
                                                {
                                                    fmNC.Phase = "linking";
                                                    PWCore_onModuleInfoUpdate(Network.NC);
                                                }

                                                GetOwnershipThread.StartThread(Network, Network.NC.MACAddress, true, false);
                                            }
                                        }
                                        _status = (int)STAGE.LINK_NC + 1;
                                    }
                            }
                            break;

                        //
                        // Wait for the NC to come up
                        //
                        case STAGE.WAIT_NC:
                            {
                                if (GetOwnershipThread.IsThreadRunning(Network) == false)
                                {
                                    // Wait 4 s per updated module before accepting, capped at 20
                                    // s. For example, 3 modules give 12 s and 8 modules give 20 s.
                                    // ACCEPT_NODES does not start before this time.
                                    _modulesActivatedDelay = DateTime.Now.AddSeconds(Math.Min(20, ModulesToUpdate.Count * 4));
                                    Wizard.Status = "{Waiting for NC to come online...}";

                                    fmNC = PWPortal.GetFirmwareUpdate(Network.NC);
                                    if (fmNC != null)
                                    {
                                        fmNC.Phase = "waiting";
                                        // The wait thread is started only when NC update info
                                        // exists. Without it, NODE_LIST sees no thread running and
                                        // checks the NC at once.
                                        WaitForNCOnlineThread.StartThread(Network);
                                    }
                                    _status = (int)STAGE.WAIT_NC + 1;
                                }
                            }
                            break;

                        //
                        // Inform we're getting the NC list.
                        case STAGE.NODE_LIST:
                            {
                                if (WaitForNCOnlineThread.IsThreadRunning(Network) == false)
                                {
                                    // If the NC is still offline while the MC update is still
                                    // flagged, the rebuild restarts from WAIT_NETWORK. These flags
                                    // are cleared only further down, once the NC is online.
                                    if (Network.NC.Online == false)
                                    {
                                        fmMC = PWPortal.GetFirmwareUpdate(Network.MC);
                                        if ((fmMC != null) && ((fmMC.ReadyForReset == true) || (fmMC.ReadyForActivate == true)))
                                        {
                                            _status = (int)STAGE.WAIT_NETWORK;
                                            break;
                                        }
                                    }

                                    Wizard.Status = "{Waiting for nodes...}";
                                    if (Network.NC.Online == false)
                                    {
                                        Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back;
                                        if (PWMessageBox.Show(this, _F("{NC {0} of network {1} not online.\nRetry?}", Network.NC.Name, Network.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                        {
                                            ReopenNetwork(5);
                                            _status = (int)STAGE.WAIT_MC;
                                        }
                                        else
                                        {
                                            UpdateWizardPage.AutoRestartSource = true;
                                            _status = (int)STAGE.FINISHED;
                                        }
                                    }
                                    else
                                    {
                                        fmMC = PWPortal.GetFirmwareUpdate(Network.MC);
                                        // Clearing the flags means a later pass through LINK_NC
                                        // does not re-link the NC. It also stops the offline check
                                        // above from restarting the rebuild.
                                        if (fmMC != null)
                                            fmMC.ReadyForReset = fmMC.ReadyForActivate = false;

                                        fmNC = PWPortal.GetFirmwareUpdate(Network.NC);
                                        if (fmNC != null)
                                        {
                                            fmNC.ReadyForReset = fmNC.ReadyForActivate = false;
                                            fmNC.Phase = "waiting";
                                            PWCore_onModuleInfoUpdate(Network.NC);
                                            // An inventory scan runs only when the NC itself was
                                            // neither activated nor reset.
                                            if ((fmNC.IsActivated == false) && (fmNC.IsReset == false))
                                                InventoryScanThread.StartThread(Network);
                                        }

                                        _status = (int)STAGE.NODE_LIST + 1;
                                    }
                                }
                            }
                            break;

                        //
                        // Put all modules in accept mode
                        //
                        case STAGE.ACCEPT_NODES:
                            {
                                if ((InventoryScanThread.IsThreadRunning(Network) == false) && (DateTime.Now >= _modulesActivatedDelay))
                                {
                                    PWCore.StopNetwork(Network);

                                    AcceptModulesThread.StartThread(Network);

                                    foreach (PWModule mod in ModulesToUpdate)
                                    {
                                        fmUpdate = PWPortal.GetFirmwareUpdate(mod);
                                        if (fmUpdate != null)
                                        {
                                            // Cleared so that an updated module counts as online
                                            // only after it is accepted again. Only modules with
                                            // update info are put on the allowed list.
                                            mod.ClearOnline();

                                            AcceptModulesThread.AddAllowed(Network, mod.MACAddress);
                                            PWCore_onModuleInfoUpdate(mod);
                                        }
                                    }
                                    _status = (int)STAGE.ACCEPT_NODES + 1;
                                    // Poll every 5 s while nodes are being accepted.
                                    tmStatus.Interval = 5000;
                                }
                            }
                            break;

                        //
                        // Refresh modules
                        //
                        case STAGE.WAIT_NODES:
                            {
                                if (AcceptModulesThread.GetNotYetOnlineModulesCount(Network) > 0)
                                {
                                    if (AcceptModulesThread.IsThreadRunning(Network))
                                    {
                                        // Refresh the network
                                        Network.Refresh();

                                        Wizard.Status = _F("{Waiting for nodes: {0} left.}", AcceptModulesThread.GetNotYetOnlineModulesCount(Network));

                                        AcceptModulesThread.GetThreadAge(Network);
                                        // 30 * 60 = 1800, in the units GetThreadAge returns. After
                                        // that, Next is enabled, accepting stops and the page
                                        // returns to NODE_LIST.
                                        if (AcceptModulesThread.GetThreadAge(Network) > 30 * 60)
                                        {
                                            Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.Next;
                                            AcceptModulesThread.StopThread(Network);
                                            _status = (int)STAGE.NODE_LIST;
                                            tmStatus.Interval = 1000;
                                        }
                                    }
                                    else
                                    {
                                        // Nodes are still missing but the accept thread has ended,
                                        // so accept mode is started again.
                                        _status = (int)STAGE.ACCEPT_NODES;
                                    }
                                }
                                else
                                {
                                    AcceptModulesThread.StopThread(Network);

                                    int noton = 0;
                                    foreach (PWModule mod in ModulesToUpdate)
                                    {
                                        PWCore_onModuleInfoUpdate(mod);
                                        if (mod.Online == false) noton++;
                                    }

                                    // Any updated module still offline goes back to WAIT_NC. This
                                    // reruns the NC wait and resets the accept delay.
                                    if (noton > 0)
                                        _status = (int)STAGE.WAIT_NC;
                                    else
                                    {
                                        Wizard.Status = "{All nodes online.}";

                                        noton = 0;
                                        foreach (PWModule mod in ModulesToUpdate)
                                            if (mod.Online == false) noton++;
                                        if (noton > 0)
                                        {
                                            AcceptModulesThread.StopThread(Network);
                                            _status = (int)STAGE.NODE_LIST;
                                            tmStatus.Interval = 20000;
                                        }

                                        _status = (int)STAGE.INITIALIZE;
                                        tmStatus.Interval = 4000;
                                    }
                                }
                            }
                            break;

                        //
                        // Performing last required tasks
                        //
                        case STAGE.INITIALIZE:
                            {
                                Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back;
                                // Losing the MC at this point restarts the rebuild from the
                                // beginning.
                                if (Network.MC.Online == false) _status = (int)STAGE.WAIT_NETWORK;
                                else
                                {
                                    _status = (int)STAGE.SEND_GROUPS;
                                    tmStatus.Interval = 1000;

                                    // Groups are queued here for online modules, and SEND_GROUPS
                                    // starts sending one second later.
                                    foreach (PWModule mod in Network.Modules)
                                        if (mod.Online == true)
                                            SendSwitchGroupThread.AddModule(mod);
                                }
                            }
                            break;
                            
                        //
                        // Sending switch groups
                        //
                        case STAGE.SEND_GROUPS:
                            {
                                SendSwitchGroupThread.KickThread(Network);
                                _status = (int)STAGE.SEND_SCHEDULES;
                                tmStatus.Interval = 4000;
                            }
                            break;

                        //
                        // Sending schedules
                        //
                        case STAGE.SEND_SCHEDULES:
                            {
                                // Schedules are queued only after the switch-group queue is empty,
                                // so groups always go out before schedules.
                                if (SendSwitchGroupThread.ModulesToSendCount(Network) > 0)
                                {
                                    Wizard.Status = _T("{Sending switching groups(s)...}");
                                    tmStatus.Interval = 2000;
                                }
                                else
                                {
                                    foreach (PWModule mod in Network.Modules)
                                        if (mod.Online == true)
                                            SendScheduleThread.AddModule(mod);

                                    tmStatus.Interval = 4000;
                                    _status = (int)STAGE.FINISHING;
                                }
                            }
                            break;

                        //
                        // Wait until done
                        //
                        case STAGE.FINISHING:
                            {
                                if (SendSwitchGroupThread.ModulesToSendCount(Network) > 0)
                                {
                                    Wizard.Status = _T("{Sending switching groups(s)...}");
                                    tmStatus.Interval = 2000;
                                }
                                else if (SendScheduleThread.IsRunning(Network) == true)
                                {
                                    Wizard.Status = _T("{Sending schedule(s)...}");
                                    tmStatus.Interval = 2000;
                                }
                                else if ((++_scheduleSentCount) < 2)
                                {
                                    foreach (PWModule mod in Network.Modules)
                                    {
                                        if (mod.SendBroadcastGroups == true)
                                            SendSwitchGroupThread.AddModule(mod);

                                        if (mod.SendSchedule == true)
                                            SendScheduleThread.AddModule(mod);
                                    }

                                    _status = (int)STAGE.FINISHING;
                                    tmStatus.Interval = 2000;
                                }
                                else
                                    _status = (int)STAGE.FINISHED;
                            }
                            break;

                        //
                        // Done.
                        //
                        case STAGE.FINISHED:
                            {
                                // With the MC offline the whole rebuild starts again from
                                // WAIT_NETWORK.
                                if (Network.MC.Online == false)
                                    _status = (int)STAGE.WAIT_NETWORK;
                                else
                                {
                                    NodeInfoThread.StartThread(Network, true);

                                    // This branch always ends with FINISHED + 1, which no case
                                    // handles. Later ticks then only refresh rows, and
                                    // BeforeNextPage closes directly.
                                    if (_status == (int)STAGE.FINISHED)
                                    {
                                        Wizard.Status = _T("{Ready.}");
                                        _status++;
                                        (Wizard as MainForm).CloseWindow();
                                    }
                                    else
                                    {
                                        Wizard.Status = _T("{Waiting for nodes...}");
                                        _status = (int)STAGE.FINISHED;
                                    }

                                }
                            }
                            break;
                    }
                }
                catch (Exception) { }

                tmStatus.Start();
            }
        }
    }
}
