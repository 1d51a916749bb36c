using System;
using System.Collections.Generic;
using Valnelix.UI.Wizard.Controls;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Dal;
using Valnelix.Core;
using PWModuleType = Valnelix.IO.DataTypes.PWModuleType;
using System.Drawing;
using Valnelix.Images;
using Valnelix.UI.Wizard;

namespace ObteRen.Pages
{
    public class FirmwareActivatePage : UpdateWizardPage
    {
        /// <summary>
        /// Stages run in this order, and _status holds the value as an int. A value outside the
        /// enum, such as 99 on hide or 7 after FINISHED, matches no case in tmStatus_Tick, so the
        /// state machine stays idle.
        /// </summary>
        private enum STAGE
        {
            START = 0,
            GET_LOGDATA = 1,
            ACTIVATE_SEDS = 2,
            ACTIVATE_NRS = 3,
            ACTIVATE_NC = 4,
            ACTIVATE_MC = 5,
            FINISHED = 6
        }

        private System.ComponentModel.IContainer components = null;
        private Valnelix.UI.Controls.PWListView lvModules;
        private System.Windows.Forms.Timer tmStatus;
        private Valnelix.UI.Controls.PWRtfBox rtfText;
        internal System.Windows.Forms.Timer tmInfoUpdate;

        private DateTime _starttime = DateTime.Now;
        private List<PWModule> _mcs = new List<PWModule>();
        private List<PWModule> _ncs = new List<PWModule>();
        private List<PWModule> _nrs = new List<PWModule>();
        private List<PWModule> _seds = new List<PWModule>();
        private int _status = 0;
        private DateTime _rebuildDelay = DateTime.Now;
        private ListViewItem _lastupdateditem = null;

        public FirmwareActivatePage()
        {
            InitializeComponent();

            this.lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(IconSize.Small32);
            this.lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(IconSize.Small20);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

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
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Activating new firmware.\\}\\b\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 103);
            this.rtfText.TabIndex = 42;
            // 
            // tmInfoUpdate
            // 
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            // 
            // FirmwareActivatePage
            // 
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "FirmwareActivatePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FirmwareActivatePage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FirmwareActivatePage_OnShow);
            this.ResumeLayout(false);
        }

        #endregion

        private void FirmwareActivatePage_OnShow(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (!this.Visible)
            {
                this.tmStatus.Stop();
                // This detach must pair with the attach below. Otherwise every reshow adds another
                // handler, and each info tick refreshes rows once per handler.
                this.tmInfoUpdate.Tick -= new EventHandler(this.tmInfoUpdate_Tick);
                // 99 is no STAGE, so any tick still queued does nothing until OnShow resets the
                // stage to START.
                this._status = 99;
                return;
            }
            // Columns are only created on the first show. The "status" key is read back in
            // PWCore_onModuleInfoUpdate, so renaming it breaks the status text.
            if (this.lvModules.Columns.Count == 0)
            {
                // Add columns
                this.lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
                this.lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
                this.lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left, null);
                this.lvModules.Columns.Add("status", _T("{Status}"), 70, HorizontalAlignment.Left, null);
                this.lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
                this.lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
                this.lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
                if (PWApplication.F_MultipleNetworks)
                {
                    this.lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
                }
            }

            this.tmInfoUpdate.Tick += new EventHandler(this.tmInfoUpdate_Tick);

            // Every module gets a row. Only online modules of the listed types go into the
            // per-type lists; offline modules and other types are shown but not sorted into any
            // list.
            foreach (PWModule Mod in this.ModulesToUpdate)
            {
                ListViewItem Itm = Valnelix.UI.Util.AddModuleItem(this.lvModules, Mod);
                if (Itm != null && Mod.Online)
                {
                    switch ((PWModuleType)Mod.Type)
                    {
                        case PWModuleType.CIRCLE:
                            this._mcs.Add(Mod);
                            break;
                        case PWModuleType.STEALTH:
                            this._ncs.Add(Mod);
                            break;
                        case PWModuleType.ROUTER:
                            this._nrs.Add(Mod);
                            break;
                        case PWModuleType.SCAN:
                        case PWModuleType.SWITCH:
                        case PWModuleType.SENSE:
                            this._seds.Add(Mod);
                            break;
                    }
                }
            }
            // The first tick comes after 500 ms. tmStatus_Tick then sets 1000 ms by default.
            this._status = (int)STAGE.START;
            this.tmStatus.Interval = 500;
            this.tmStatus.Start();

            // Only Close stays enabled while activation runs. The last stage moves the wizard on
            // by itself.
            this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Close;
        }

        private void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            if (!this.Visible || this.RefreshedModules.Count == 0)
            {
                return;
            }

            List<PWModule> RefreshedModules;
            // The list is copied and cleared under the lock on the list itself, so rows are
            // refreshed without holding it. Modules added meanwhile wait for the next tick.
            lock (this.RefreshedModules)
            {
                RefreshedModules = new List<PWModule>(this.RefreshedModules);
                this.RefreshedModules.Clear();
            }

            foreach (PWModule Mod in RefreshedModules)
            {
                // Only modules of this page's network are refreshed.
                if (Mod.Network == this.Network)
                {
                    this.PWCore_onModuleInfoUpdate(Mod);
                }
            }
        }

        private void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            // Exceptions are swallowed here. This keeps a failing refresh from escaping
            // tmStatus_Tick before the timer is restarted, which would leave it stopped.
            try
            {
                // The last refreshed item is remembered even when no update exists, so
                // CheckWorkingModules can scroll to it.
                ListViewItem Itm = this._lastupdateditem = Valnelix.UI.Util.RefreshModuleItem(this.lvModules, mod);

                FirmwareUpdate update = Valnelix.Core.PWPortal.GetFirmwareUpdate(mod);
                if (Itm == null || update == null)
                {
                    return;
                }

                // Phases other than "online" and "waiting" keep the current colour.
                if (update.Phase == "online")
                {
                    Itm.ForeColor = Color.Green;
                }
                else if (update.Phase == "waiting")
                {
                    Itm.ForeColor = Color.Black;
                }
                // The phase is wrapped in braces to form the translation key, for example "online"
                // becomes "{online}".
                Itm.SubItems["status"].Text = _T("{" + update.Phase + "}");
            }
			catch {}
        }

        private void FirmwareActivatePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Forward navigation is only intercepted while the NC stage still has a pass running.
            // e.Cancel is set for Retry and Ignore. Abort returns first and leaves the navigation
            // uncancelled.
            if (Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network) && this._status == (int)STAGE.ACTIVATE_NC)
            {
                int nrCount = Valnelix.Core.Threads.OTAThread.GetModulesToLeftToDo(this.Network) - 2;

                DialogResult Res = PWMessageBox.Show(this, _F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", nrCount, this.Network.NC.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning, 600, DialogResult.Ignore);
                switch (Res)
                {
                    case DialogResult.Retry:
                        this.ReopenNetwork(5);
                        this.tmStatus.Interval = 1000;
                        // After the thread stops, the next tick in ACTIVATE_NRS sees no running
                        // thread and starts the non-router pass again.
                        this._status = (int)STAGE.ACTIVATE_NRS;
                        Valnelix.Core.Threads.OTAThread.StopThread(this.Network);

                        this.Wizard.Status = "{Retrying failed nodes...}";
                        break;
                    case DialogResult.Abort:
                        ((MainForm)this.Wizard).CloseWindow();
                        return;
                    default:
                        Valnelix.Core.Threads.OTAThread.ClearTimeout(this.Network);
                        // Ignore keeps the NC stage. With the thread stopped, the next tick takes
                        // the branch that checks the routers.
                        this._status = (int)STAGE.ACTIVATE_NC;

                        Valnelix.Core.Threads.OTAThread.StopThread(this.Network);
                        break;
                }

                e.Cancel = true;
            }
        }

        private void CheckWorkingModules()
        {
            PWModule Mod;
            // All modules the OTA thread reports as current are drained in one go. The loop ends
            // on null.
            while ((Mod = Valnelix.Core.Threads.OTAThread.GetCurrentModule(this.Network)) != null)
            {
                this.PWCore_onModuleInfoUpdate(Mod);
                // The list only scrolls when no mouse button is held, so it does not jump while
                // the user is working in it.
                if (this._lastupdateditem != null && MouseButtons == System.Windows.Forms.MouseButtons.None)
                {
                    this._lastupdateditem.EnsureVisible();
                }
            }
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // The check comes before the Stop call, so the timer keeps running and tries again
            // after the message box closes.
            if (!this.Visible || PWMessageBox.IsShowingModal)
            {
                return;
            }
            FirmwareUpdate nc = null, mc = null;
            // The timer is stopped for the length of the tick because the message boxes below pump
            // messages and could otherwise re-enter this handler. It restarts at the end; every
            // early return leaves it stopped.
            this.tmStatus.Stop();
            // 1000 ms is the default for the next tick. Branches below may override it.
            this.tmStatus.Interval = 1000;

            this.CheckWorkingModules();

            switch ((STAGE)this._status)
            {
                case STAGE.START:
                    this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Close;
                    this.Wizard.Status = "{Activating firmware on nodes...}";

                    mc = Valnelix.Core.PWPortal.GetFirmwareUpdate(this.Network.NC);
                    // A controller that is neither up to date nor ready to activate or reset ends
                    // the wizard. A null update lets the run continue.
                    if (mc != null && !mc.IsUpToDate && !mc.ReadyForActivate && !mc.ReadyForReset)
                    {
                        PWMessageBox.Show(this, _F("{NC '{0}' is not updated. Exit}", this.Network.NC.Name), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ((MainForm)this.Wizard).CloseWindow();
                        return;
                    }
                    nc = Valnelix.Core.PWPortal.GetFirmwareUpdate(this.Network.MC);
                    if (nc != null && !nc.IsUpToDate && !nc.ReadyForActivate && !nc.ReadyForReset)
                    {
                        PWMessageBox.Show(this, _F("{MC '{0}' is not updated. Exit}", this.Network.NC.Name), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ((MainForm)this.Wizard).CloseWindow();
                        return;
                    }

                    // With AutoActivate set, no confirmation is asked.
                    if (!AutoActivate && PWMessageBox.Show(this, "{During activation, the nodes will switch off and on again!}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        ((MainForm)this.Wizard).CloseWindow();
                        return;
                    }
                    this._status = (int)STAGE.GET_LOGDATA;
                    break;
                case STAGE.GET_LOGDATA:
                    this.Wizard.Status = "{Retrieving last log data...}";
                    // A status pass runs first. ACTIVATE_SEDS waits until it has ended before it
                    // starts activation.
                    Valnelix.Core.Threads.OTAThread.StartThread(this.Network, this.ModulesToUpdate, Valnelix.Core.PWPortal.FirmwareUpdates, Valnelix.Core.Threads.OTAThread.OTASTAGE.GET_STATUS);
                    this._status = (int)STAGE.ACTIVATE_SEDS;
                    break;
                case STAGE.ACTIVATE_SEDS:
                    if (!Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network))
                    {
                        this.Wizard.Status = "{Activating firmware on nodes...}";
                        Valnelix.Core.Threads.OTAThread.StartThread(this.Network, this.ModulesToUpdate, Valnelix.Core.PWPortal.FirmwareUpdates, Valnelix.Core.Threads.OTAThread.OTASTAGE.ACTIVATE_END_DEVICES);
                        this._status = (int)STAGE.ACTIVATE_NRS;
                    }
                    break;
                // Wait until the activation has been completed on the network
                case STAGE.ACTIVATE_NRS:
                    this.Wizard.Status = "{Activating firmware on nodes...}";
                    // While a pass runs, the thread is polled every 4 s. Once it has ended, the
                    // non-router pass starts and the stage moves on.
                    if (Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network))
                    {
                        if (Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network))
                        {
                            int nrCount = Valnelix.Core.Threads.OTAThread.GetModulesToLeftToDo(this.Network);
                            Valnelix.Core.Threads.OTAThread.StopThread(this.Network);

                            // Retry is the default button. Any result other than Retry or Abort
                            // leaves the stage unchanged with the thread stopped, so the next tick
                            // starts the non-router pass.
                            DialogResult Res = PWMessageBox.Show(this, _F("{'{0}' SEDs of network '{1}' not activated or reset. Retry, Ignore or Exit?}", nrCount, this.Network.NC.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, DialogResult.Retry);
                            switch (Res)
                            {
                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 1000;
                                    // Back in ACTIVATE_SEDS, the end-device pass is restarted once
                                    // the thread is seen stopped.
                                    this._status = (int)STAGE.ACTIVATE_SEDS;
                                    
                                    this.Wizard.Status = "{Retrying failed nodes...}";
                                    break;
                                case DialogResult.Abort:
                                    ((MainForm)this.Wizard).CloseWindow();
                                    return;
                            }
                        }
                        this.tmStatus.Interval = 4000;
                    }
                    else
                    {
                        Valnelix.Core.Threads.OTAThread.StartThread(this.Network, this.ModulesToUpdate, Valnelix.Core.PWPortal.FirmwareUpdates, Valnelix.Core.Threads.OTAThread.OTASTAGE.ACTIVATE_NON_ROUTERS);
                        this._status = (int)STAGE.ACTIVATE_NC;
                    }
                    break;
                case STAGE.ACTIVATE_NC:
                    if (Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network))
                    {
                        // When the pass has not timed out, the break below keeps waiting in this
                        // stage. Ignore sets skip and falls through to NC activation.
                        bool skip = false;
                        if (Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network))
                        {
                            int nrCount = Valnelix.Core.Threads.OTAThread.GetModulesToLeftToDo(this.Network) - 2;
                            Valnelix.Core.Threads.OTAThread.StopThread(this.Network);

                            DialogResult Res = PWMessageBox.Show(this, _F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", nrCount, this.Network.NC.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, DialogResult.Retry);
                            switch (Res)
                            {
                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 1000;
                                    this._status = (int)STAGE.ACTIVATE_NRS;
                                    
                                    this.Wizard.Status = "{Retrying failed nodes...}";
                                    break;
                                case DialogResult.Abort:
                                    ((MainForm)this.Wizard).CloseWindow();
                                    return;
                                default:
                                    skip = true;
                                    break;
                            }
                        }

                        if (!skip)
                        {
                            break;
                        }
                    }
                    else
                    {
                        //check if there are still NRs do update and they are not yet active
                        int nrCount = 0;
                        // Routers still count as pending while they are ready to activate or reset
                        // but not yet activated or reset. Example: three routers, one of which is
                        // still pending, gives 1.
                        List<PWModule> nrsToCheck = new List<PWModule>(this._nrs);
                        foreach (PWModule Mod in nrsToCheck)
                        {
                            FirmwareUpdate Upd = Valnelix.Core.PWPortal.GetFirmwareUpdate(Mod);
                            if (Upd != null && ((Upd.ReadyForActivate && !Upd.IsActivated) || (Upd.ReadyForReset && !Upd.IsReset)))
                            {
                                nrCount++;
                            }
                        }

                        // With nothing pending, or after Ignore, control falls through to starting
                        // the NC pass.
                        if (nrCount > 0)
                        {
                            bool skip = false;
                            DialogResult Res = DialogResult.Retry;
                            Res = PWMessageBox.Show(this, _F("{'{0}' modules of network '{1}' not activated or reset. Retry, Ignore or Exit?}", nrCount, this.Network.NC.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, 600, Res);
                            switch (Res)
                            {
                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 1000;
                                    this._status = (int)STAGE.ACTIVATE_NRS;
                                    
                                    this.Wizard.Status = "{Retrying failed nodes...}";
                                    break;
                                case DialogResult.Abort:
                                    ((MainForm)this.Wizard).CloseWindow();
                                    return;
                                default:
                                    Valnelix.Core.Threads.OTAThread.ClearTimeout(this.Network);
                                    skip = true;
                                    break;
                            }
                            if (!skip)
                            {
                                break;
                            }
                        }
                    }
                    // The NC pass only starts if the NC is ready. The stage moves to ACTIVATE_MC
                    // either way.
                    nc = Valnelix.Core.PWPortal.GetFirmwareUpdate(Network.NC);
                    if (nc != null && (nc.ReadyForActivate || nc.ReadyForReset))
                    {
                        Valnelix.Core.Threads.OTAThread.StartThread(this.Network, null, null, Valnelix.Core.Threads.OTAThread.OTASTAGE.ACTIVATE_NC);
                    }
                    this._status = (int)STAGE.ACTIVATE_MC;
                    break;
                case STAGE.ACTIVATE_MC:
                    // While the NC pass runs, it is only stopped on timeout. The outcome is judged
                    // once the thread has ended.
                    if (Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network))
                    {
                        if (Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network))
                        {
                            Valnelix.Core.Threads.OTAThread.StopThread(this.Network);
                        }
                    }
                    else
                    {
                        nc = Valnelix.Core.PWPortal.GetFirmwareUpdate(this.Network.NC);
                        // This only asks when the pass timed out and the NC shows none of up to
                        // date, activated or reset.
                        if (nc != null && Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network) && !nc.IsUpToDate && !nc.IsActivated && !nc.IsReset)
                        {
                            DialogResult Res = PWMessageBox.Show(this, _F("{NC '{0}' of network '{1}' not activated or reset. Retry, Ignore or Exit?}", nc.Module.Name, this.Network.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation);
                            switch (Res)
                            {
                                case DialogResult.Retry:
                                    this.ReopenNetwork(5);
                                    this.tmStatus.Interval = 1000;
                                    // Retry goes back to ACTIVATE_NC, which restarts the NC pass
                                    // if the NC is still ready.
                                    this._status = (int)STAGE.ACTIVATE_NC;
                                    
                                    this.Wizard.Status = "{Retrying failed nodes...}";
                                    break;
                                case DialogResult.Abort:
                                    ((MainForm)this.Wizard).CloseWindow();
                                    return;
                                case DialogResult.Ignore:
                                    // Ignore keeps the stage, so the check runs again on the next
                                    // tick.
                                    Valnelix.Core.Threads.OTAThread.ClearTimeout(this.Network);
                                    break;
                            }
                        }
                        else
                        {
                            mc = Valnelix.Core.PWPortal.GetFirmwareUpdate(this.Network.MC);
                            if (mc != null)
                            {
                                if (mc.ReadyForReset || mc.ReadyForActivate)
                                {
                                    Valnelix.Core.Threads.OTAThread.StartThread(this.Network, null, null, Valnelix.Core.Threads.OTAThread.OTASTAGE.ACTIVATE_MC);
                                }
                            }
                            this.tmStatus.Interval = 1000;
                            // The MC checks are held back for 60 s. Example: at 1000 ms ticks,
                            // about 60 ticks pass before FINISHED looks at the MC again.
                            this._rebuildDelay = DateTime.Now.AddSeconds(60);
                            this._status = (int)STAGE.FINISHED;
                        }
                    }
                    break;
                case STAGE.FINISHED:
                    if (this._rebuildDelay <= DateTime.Now)
                    {
                        if (Valnelix.Core.Threads.OTAThread.IsThreadRunning(this.Network))
                        {
                            if (Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network))
                            {
                                Valnelix.Core.Threads.OTAThread.StopThread(this.Network);
                            }
                        }
                        else
                        {
                            //wait until the MC indeed restarted
                            mc = Valnelix.Core.PWPortal.GetFirmwareUpdate(this.Network.MC);
                            // The same rule as for the NC. Retry goes back to ACTIVATE_MC, which
                            // restarts the MC pass if the MC is ready.
                            if (mc != null && Valnelix.Core.Threads.OTAThread.HasTimedOut(this.Network) && !mc.IsUpToDate && !mc.IsActivated && !mc.IsReset)
                            {
                                switch (PWMessageBox.Show(this, _F("{MC '{0}' of network '{1}' not activated or reset. Retry, Ignore or Exit?}", mc.Module.Name, this.Network.Name), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation))
                                {
                                    case DialogResult.Retry:
                                        this.ReopenNetwork(5);
                                        this.tmStatus.Interval = 1000;
                                        this._status = (int)STAGE.ACTIVATE_MC;

                                        this.Wizard.Status = "{Retrying failed nodes...}";
                                        break;
                                    case DialogResult.Abort:
                                        ((MainForm)this.Wizard).CloseWindow();
                                        return;
                                    case DialogResult.Ignore:
                                        Valnelix.Core.Threads.OTAThread.ClearTimeout(this.Network);
                                        break;
                                }
                            }
                            else
                            {
                                this.Wizard.Status = _T("{Ready.}");
                                this.Wizard.ToNextPage();
                                // This moves to 7, which matches no case, so later ticks only
                                // refresh the rows.
                                this._status++;
                            }
                        }
                    }
                    break;
            }
            this.tmStatus.Start();
        }
    }
}
