using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The sensors and switches (sleeping modules) of the network, with their names; Next stores
    /// the names changed.
    /// </summary>
    public class ConfigureSedPage : ConfigWizardPage
    {
        internal ListView lvSeds;

        public ConfigureSedPage()
        {
            lvSeds = new ListView();
            lvSeds.Columns.Add("{Name}", 200);
            lvSeds.Columns.Add("{Type}", 140);
            lvSeds.Dock = DockStyle.Fill;
            lvSeds.FullRowSelect = true;
            // LabelEdit lets the user rename a module in the first column. The edited text is what
            // BeforeNextPage reads.
            lvSeds.LabelEdit = true;
            lvSeds.Name = "lvSeds";
            lvSeds.View = View.Details;
            Controls.Add(lvSeds);
            OnShow += new PWWizardPage.PageHandledEventHandler(ConfigureSedPage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(ConfigureSedPage_BeforeNextPage);
        }

        private void ConfigureSedPage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (!Visible)
                return;
            // Cleared before refilling, so showing the page again gives no duplicate rows. With no
            // network the list stays empty.
            lvSeds.Items.Clear();
            if (Network == null)
                return;
            foreach (PWModule mod in Network.SEDs)
            {
                ListViewItem item = new ListViewItem(new string[] { mod.Name, mod.TypeNameTitle });
                // The module is kept in the tag for BeforeNextPage.
                item.Tag = mod;
                lvSeds.Items.Add(item);
            }
        }

        private void ConfigureSedPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            foreach (ListViewItem item in lvSeds.Items)
            {
                PWModule mod = (PWModule)item.Tag;
                // A blank name is ignored and the old one kept. Only changed names are stored, one
                // Store per module, and Next is never cancelled here.
                if (item.Text.Trim() != "" && item.Text != mod.Name)
                {
                    mod.Name = item.Text.Trim();
                    mod.Store();
                }
            }
        }
    }
}
