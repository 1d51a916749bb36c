/*
 * Wizard page that collects the updatable SED modules of this page's Network into ModulesToUpdate,
 * sets each to wait with a wake-up interval of 3, and lists them with their status until they are
 * configured. When the page is shown, it fills that list and starts two timers. tmInfoUpdate turns
 * the shared RefreshedModules list into row refreshes. tmStatus steps through a three-stage
 * sequence held in _status: it starts the accept-modules thread, counts down the waiting SEDs and
 * then stops the thread. Pressing Next while SEDs still wait asks the user first, and if the user
 * agrees, their firmware updates are marked skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace ObteRen.Pages
{
    public class SedCheckPage : UpdateWizardPage 
    {
        /// <summary>
        /// Owns both timers, so disposing it in Dispose also disposes them.
        /// </summary>
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
            this.lvModules = new Valnelix.UI.Controls.PWListView();
            this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // rtfText
            //
            this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfText.ForeColor = System.Drawing.Color.Black;
            this.rtfText.Location = new System.Drawing.Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Configuring Switches. Please press e" +
                    "ach Switch.\\}\\b\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 127);
            this.rtfText.TabIndex = 46;
            // 
            // lvModules
            // 
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new System.Drawing.Point(4, 127);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(492, 143);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 45;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = System.Windows.Forms.View.Details;
            this.lvModules.DoubleClick += new System.EventHandler(this.lvModules_DoubleClick);
            // 
            // tmInfoUpdate
            //
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            this.tmInfoUpdate.Tick += new System.EventHandler(this.tmInfoUpdate_Tick);
            // 
            // tmStatus
            //
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // SedCheckPage
            //
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "SedCheckPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.SwitchCheckPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.SwitchCheckPage_OnShow);
            this.ResumeLayout(false);
        }
        #endregion

        public SedCheckPage()
        {
            InitializeComponent();

            // The small list also receives the status icons that PWCore_onModuleInfoUpdate builds
            // for rows.
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        private void SwitchCheckPage_OnShow(object sender, HandledEventArgs e)
        {
            // Resetting the step to 0 makes every showing restart the tmStatus sequence from the
            // thread restart.
            _status = 0;
            // When the event arrives while the page is not visible, the status timer stops and the
            // tick handler added further down is removed again.
            if (!Visible)
            {
                tmStatus.Stop();
                tmInfoUpdate.Tick -= new EventHandler(tmInfoUpdate_Tick);
                return;
            }

            // Columns are built only once; their keys such as "status" and "newfirmware" are the
            // names the row refresh looks up in SubItems.
            if (lvModules.Columns.Count == 0)
            {
                lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("newfirmware", _T("{New}"), 70, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
                lvModules.Columns.Add("status", _T("{Status}"), 80, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
                if (Valnelix.Core.PWApplication.F_MultipleNetworks)
                {
                    lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
                }
            }

            lvModules.Items.Clear();
            // ModulesToUpdate is rebuilt from scratch, keeping only SED modules of this page's
            // Network.
            ModulesToUpdate.Clear();
            foreach (Valnelix.Dal.PWModule mod in AllUpdatableModules)
                if (mod.Network == Network && mod.IsSED)
                    ModulesToUpdate.Add(mod);

            tmInfoUpdate.Tick += new EventHandler(tmInfoUpdate_Tick);
            foreach (Valnelix.Dal.PWModule mod in ModulesToUpdate)
            {
                if (mod.IsSED)
                {
                    // Removing and re-adding each module registers it as waiting again with the
                    // new wake-up interval of 3, and then its row is drawn at once.
                    Valnelix.Core.PWCore.RemoveWaitingSED(mod);
                    mod.WakeUpInterval = 3;
                    Valnelix.Core.PWCore.AddWaitingSED(mod);
                    PWCore_onModuleInfoUpdate(mod);
                }
            }

            // With no SED to handle, the wizard moves straight to the next page.
            if (ModulesToUpdate.Count == 0)
            {
                // nothing to update
                this.Wizard.ToNextPage();
            }


            // Overrides the designer interval of 400 ms.
            tmStatus.Interval = 500;
            tmStatus.Start();

            Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Back | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next;
        }

        /// <summary>
        /// Every 200 ms, refreshes rows for modules queued in RefreshedModules, skipping other
        /// networks and non-SED modules.
        /// </summary>
        private void tmInfoUpdate_Tick(object sender, EventArgs e)
        {
            if (!Visible || RefreshedModules.Count == 0)
                return;

            List<Valnelix.Dal.PWModule> list;
            // The list is copied and cleared under its lock, and rows are refreshed from the copy
            // outside it, so the lock is held only briefly and entries added meanwhile wait for
            // the next tick.
            lock (RefreshedModules)
            {
                list = new List<Valnelix.Dal.PWModule>(RefreshedModules);
                RefreshedModules.Clear();
            }

            foreach (Valnelix.Dal.PWModule mod in list)
            {
                if (mod.IsSED && mod.Network == Network)
                    PWCore_onModuleInfoUpdate(mod);
            }
        }

        /// <summary>
        /// Adds or updates the list row of one module; modules that are not SED or not in
        /// ModulesToUpdate are ignored.
        /// </summary>
        private void PWCore_onModuleInfoUpdate(Valnelix.Dal.PWModule mod)
        {
            // Any exception while refreshing is swallowed, so a failing row does not propagate
            // into the timer or the caller.
            try
            {
                if (!mod.IsSED || !ModulesToUpdate.Contains(mod))
                    return;

                ListViewItem listItem = Valnelix.UI.Util.AddModuleItem(lvModules, mod);
                if (listItem == null)
                    return;

                // An offline module with a wake-up interval above zero shows as waiting with an
                // Off status icon; otherwise the row turns green and reads waiting or ready
                // depending only on that interval.
                if (mod.WakeUpInterval > 0 && !mod.Online)
                {
                    listItem.SubItems["status"].Text = _T("{waiting}");
                    listItem.ImageKey = Valnelix.Images.Util.MakeStatusIcon(lvModules.SmallImageList, mod.ImageName, Valnelix.Util.PWEnum.SwitchState.Off, false);
                }
                else
                {
                    if (mod.WakeUpInterval > 0)
                        listItem.SubItems["status"].Text = _T("{waiting}");
                    else
                        listItem.SubItems["status"].Text = _T("{ready}");

                    Valnelix.Core.FirmwareUpdate fu = Valnelix.Core.PWPortal.GetFirmwareUpdate(mod);
                    // The New column gets the firmware date only when an update with a non-empty
                    // image exists.
                    if (fu != null && fu.ImageSize > 0)
                        listItem.SubItems["newfirmware"].Text = fu.FirmwareDate;

                    listItem.ForeColor = Color.Green;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs before leaving via Next; PWCore's waiting count for this network decides whether
        /// the user must confirm.
        /// </summary>
        private void SwitchCheckPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int count = Valnelix.Core.PWCore.GetWaitingSEDCount(Network);
            if (count > 0)
            {
                // Example: 2 still waiting out of 5 gives "2 of 5 SEDs not configured"; Yes marks
                // the update skipped for each module whose wake-up interval is still above zero,
                // and No cancels the page change.
                if (Valnelix.UI.PWMessageBox.Show(this, _F("{{0} of {1} SEDs not configured. Continue update?}", count, ModulesToUpdate.Count), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    // skip them
                    foreach (Valnelix.Dal.PWModule mod in ModulesToUpdate)
                    {
                        Valnelix.Core.FirmwareUpdate fu = Valnelix.Core.PWPortal.GetFirmwareUpdate(mod);
                        if (fu != null && mod.WakeUpInterval > 0)
                            fu.IsSkipped = true;
                    }
                    return;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Drives the sequence in _status; while a modal message box is showing, the tick does
        /// nothing but the timer keeps running.
        /// </summary>
        private void tmStatus_Tick(object sender, EventArgs e)
        {
            if (!Visible || Valnelix.UI.PWMessageBox.IsShowingModal)
                return;

            // The timer is stopped during the work and restarted at the end, so the next tick
            // comes a full interval after this one finishes, whichever step ran.
            tmStatus.Stop();

            switch (_status)
            {
                case 0:
                    // Stopping first lets StartThread begin fresh for this network; then each
                    // module's MAC address is allowed and its row redrawn.
                    Valnelix.Core.Threads.AcceptModulesThread.StopThread(Network);

                    Wizard.Status = "{Configuring SEDs...}";
                    Valnelix.Core.Threads.AcceptModulesThread.StartThread(Network, true);
                    foreach (Valnelix.Dal.PWModule mod in ModulesToUpdate)
                    {
                        Valnelix.Core.Threads.AcceptModulesThread.AddAllowed(Network, mod.MACAddress);
                        PWCore_onModuleInfoUpdate(mod);
                    }

                    _queryStartTime = DateTime.Now;
                    _status++;
                    break;

                case 1:
                    int total = ModulesToUpdate.Count;
                    int remaining = Valnelix.Core.PWCore.GetWaitingSEDCount(Network);
                    // Example: 5 modules with 2 still waiting shows "3 of 5 done".
                    Wizard.Status = _F("{Configuring SEDs, {0} of {1} done...}", (total - remaining), total);

                    // After 60 seconds in this step, the Scan button is enabled in addition to
                    // Back and Next.
                    if (DateTime.Now.Subtract(_queryStartTime).TotalSeconds > 60)
                    {
                        Wizard.EnabledNavigationButtons |= Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Scan;
                    }

                    if (Valnelix.Core.PWCore.GetWaitingSEDCount(Network) <= 0)
                    {
                        Wizard.Status = "{All SEDs configured.}";
                        _status++;
                    }

                    break;

                // This final step repeats on every tick: the thread is stopped again and, with
                // AutoUpdate set, the wizard advances.
                case 2:
                    Valnelix.Core.Threads.AcceptModulesThread.StopThread(Network);
                    Wizard.EnabledNavigationButtons |= Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Scan;
                    if (ObteRen.Pages.UpdateWizardPage.AutoUpdate == true)
                        Wizard.ToNextPage();
                    break;
            }
            tmStatus.Start();
        }

        #region Members

        #region Controls

        private Valnelix.UI.Controls.PWRtfBox rtfText;
        private Valnelix.UI.Controls.PWListView lvModules;
        internal System.Windows.Forms.Timer tmInfoUpdate;
        private System.Windows.Forms.Timer tmStatus;

        #endregion

        /// <summary>
        /// Step of the tmStatus sequence: 0 starts the thread, 1 counts waiting SEDs, 2 finishes.
        /// </summary>
        private int _status;
        /// <summary>
        /// Set when step 0 finishes; step 1 measures its 60 second wait from this time.
        /// </summary>
        private DateTime _queryStartTime;

        #endregion

        private void lvModules_DoubleClick(object sender, EventArgs e)
        {
        }
    }

}
