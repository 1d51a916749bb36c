using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The IDs (MAC addresses, short or full) of the modules to add. Next lets only these
    /// modules join the network and waits until they are online; those that don't come within
    /// the wait time are shown on the unknown modules page.
    /// </summary>
    public class EnterIDsPage : ConfigWizardPage
    {
        internal Label lbIDs;
        internal TextBox tbIDs;
        internal Timer tmWait;
        private List<string> _macs = new List<string>();
        private DateTime _started;
        /// <summary>
        /// Set once the wait has ended, so the next Next passes without joining again.
        /// </summary>
        private bool _done;

        /// <summary>
        /// Seconds to wait for the modules to join.
        /// </summary>
        public int WaitSeconds = 120;

        public EnterIDsPage()
        {
            lbIDs = new Label();
            lbIDs.AutoSize = true;
            lbIDs.Location = new Point(10, 10);
            lbIDs.Name = "lbIDs";
            lbIDs.Text = "{Enter the IDs of the modules to add, one per line:}";
            tbIDs = new TextBox();
            tbIDs.Location = new Point(10, 34);
            tbIDs.Multiline = true;
            tbIDs.Name = "tbIDs";
            tbIDs.ScrollBars = ScrollBars.Vertical;
            tbIDs.Size = new Size(200, 150);
            Controls.Add(lbIDs);
            Controls.Add(tbIDs);
            tmWait = new Timer();
            tmWait.Interval = 1000;
            tmWait.Tick += new EventHandler(tmWait_Tick);
            OnShow += new PWWizardPage.PageHandledEventHandler(EnterIDsPage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(EnterIDsPage_BeforeNextPage);
        }

        /// <summary>
        /// The full MAC addresses of the IDs entered.
        /// </summary>
        public List<string> MacAddresses
        {
            get { return _macs; }
        }

        private void EnterIDsPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                // Showing the page again clears the flag, so Next waits anew.
                _done = false;
                tbIDs.Enabled = true;
            }
        }

        private void EnterIDsPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            if (_done)
                return;
            // Next is held until the wait ends, and the timer moves on from there. Only an empty
            // list lets it pass at once.
            e.Cancel = true;
            // A Next pressed during the wait does nothing.
            if (tmWait.Enabled)
                return;
            _macs.Clear();
            // IDs may be split by spaces, commas, semicolons, tabs or line breaks; empty pieces
            // are dropped.
            foreach (string id in tbIDs.Text.Split(new char[] { ' ', ',', ';', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string mac = id.Trim().ToUpper();
                // Each ID is at most 16 hex digits. One bad ID stops the whole list, and no module
                // is allowed to join.
                if (mac.Length > 16 || !PWBin.IsHex(mac))
                {
                    Wizard.Status = _F("{'{0}' is not a valid ID.}", id);
                    return;
                }
                // ToMac completes a short ID using the MC's MAC address. The same MAC entered
                // twice is kept once.
                mac = PWFormat.ToMac(Network.MC.MACAddress, mac);
                if (!_macs.Contains(mac))
                    _macs.Add(mac);
            }
            // Without IDs, Next goes on at once and nothing is waited for.
            if (_macs.Count == 0)
            {
                e.Cancel = false;
                return;
            }
            AcceptModulesThread.StartThread(Network, true);
            foreach (string mac in _macs)
                AcceptModulesThread.AddAllowed(Network, mac);
            // The box stays locked during the wait, so it matches the MACs being waited for.
            tbIDs.Enabled = false;
            _started = DateTime.Now;
            tmWait.Start();
        }

        private void tmWait_Tick(object sender, EventArgs e)
        {
            int left = AcceptModulesThread.GetNotYetOnlineModulesCount(Network);
            Wizard.Status = _F("{Waiting for modules: {0} left.}", left);
            // Checked once a second. The wait ends when all modules are online or after
            // WaitSeconds; with 120, that is up to about 121 s after Next.
            if (left > 0 && DateTime.Now.Subtract(_started).TotalSeconds < WaitSeconds)
                return;
            tmWait.Stop();
            AcceptModulesThread.StopThread(Network);
            tbIDs.Enabled = true;
            _done = true;
            List<string> unknown = new List<string>();
            foreach (string mac in _macs)
            {
                PWModule mod = PWModule.GetByAddress(mac);
                // A module that joined is known by its MAC only; its info gives its type.
                if (mod.Id == 0 || !mod.Online || !PWCore.QueryInfoWait(mod, 5, 1))
                    unknown.Add(mac);
            }
            Wizard.Status = "";
            if (unknown.Count > 0)
            {
                // Without that page, the unknown MACs are not shown and the wizard just goes on.
                UnknownModulesPage page = Wizard.Controls["UnknownModulesPage"] as UnknownModulesPage;
                if (page != null)
                {
                    page.UnknownMacAddresses = unknown;
                    Wizard.GotoPage(page);
                    return;
                }
            }
            Wizard.ToNextPage();
        }
    }
}
