using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The network to work on. Without networks given by the wizard, the stick ports of the
    /// settings are scanned and the networks found are listed; Next takes the selected one.
    /// </summary>
    public class SelectNetworkPage : ConfigWizardPage
    {
        internal ListBox lbNetworks;
        internal Timer tmScan;

        public SelectNetworkPage()
        {
            lbNetworks = new ListBox();
            lbNetworks.Location = new Point(10, 10);
            lbNetworks.Name = "lbNetworks";
            // The list shows each network's Name.
            lbNetworks.DisplayMember = "Name";
            lbNetworks.Size = new Size(360, 180);
            Controls.Add(lbNetworks);
            tmScan = new Timer();
            tmScan.Interval = 500;
            tmScan.Tick += new EventHandler(tmScan_Tick);
            OnShow += new PWWizardPage.PageHandledEventHandler(SelectNetworkPage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(SelectNetworkPage_BeforeNextPage);
        }

        private void SelectNetworkPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (!Visible)
            {
                // Leaving the page stops polling the scan.
                tmScan.Stop();
                return;
            }
            // Networks already given skip the scan.
            if (Data.Networks == null || Data.Networks.Count == 0)
            {
                Wizard.Status = "{Searching for networks...}";
                ScanPortsThread.StartThread(PWSettings.ComPortNames);
                tmScan.Start();
            }
            else
                ShowNetworks();
        }

        private void tmScan_Tick(object sender, EventArgs e)
        {
            // Polled every 500 ms until the scan thread ends.
            if (ScanPortsThread.IsRunning)
                return;
            tmScan.Stop();
            List<PWNetwork> networks = new List<PWNetwork>();
            // A network that appears more than once in OpenNetworks is listed once.
            foreach (PWNetwork netw in PWCore.OpenNetworks)
                if (!networks.Contains(netw))
                    networks.Add(netw);
            // Kept in Data.Networks, so showing the page again lists them without a new scan.
            Data.Networks = networks;
            Wizard.Status = networks.Count == 0 ? "{No network found.}" : "";
            ShowNetworks();
        }

        private void ShowNetworks()
        {
            lbNetworks.Items.Clear();
            foreach (PWNetwork netw in Data.Networks)
                lbNetworks.Items.Add(netw);
            if (lbNetworks.Items.Count > 0)
                lbNetworks.SelectedIndex = Math.Max(0, Data.Network == null ? 0 : lbNetworks.Items.IndexOf(Data.Network));
        }

        private void SelectNetworkPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // No selection, for example when no network was found, keeps the page.
            if (lbNetworks.SelectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            Network = (PWNetwork)lbNetworks.SelectedItem;
        }
    }
}
