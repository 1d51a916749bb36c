using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The IDs entered whose modules did not join. Back returns to the IDs; Next goes on without
    /// them.
    /// </summary>
    public class UnknownModulesPage : ConfigWizardPage
    {
        internal Label lbText;
        internal ListBox lbModules;

        public UnknownModulesPage()
        {
            lbText = new Label();
            lbText.AutoSize = false;
            lbText.Location = new Point(10, 10);
            lbText.Name = "lbText";
            lbText.Size = new Size(380, 40);
            lbText.Text = "{These modules were not found. Check the IDs and that the modules are plugged in.}";
            lbModules = new ListBox();
            lbModules.Location = new Point(10, 54);
            lbModules.Name = "lbModules";
            lbModules.Size = new Size(200, 130);
            Controls.Add(lbText);
            Controls.Add(lbModules);
            OnShow += new PWWizardPage.PageHandledEventHandler(UnknownModulesPage_OnShow);
        }

        /// <summary>
        /// Read on each show and listed in their short mac form.
        /// </summary>
        public List<string> UnknownMacAddresses = new List<string>();

        private void UnknownModulesPage_OnShow(object sender, PageHandledEventArgs e)
        {
            // The list is refilled only while the page is visible.
            if (!Visible)
                return;
            // Cleared first so that showing the page again does not list the IDs twice.
            lbModules.Items.Clear();
            foreach (string mac in UnknownMacAddresses)
                lbModules.Items.Add(PWFormat.ToShortMac(mac));
        }
    }
}
