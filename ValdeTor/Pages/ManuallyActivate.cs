using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Without a connection from this computer: the user activates the licence key at the
    /// activation address from another computer; Next validates the licence again.
    /// </summary>
    public class ManuallyActivate : ConfigWizardPage
    {
        internal Label lbText;
        internal TextBox tbUrl;
        internal Label lbResult;

        public ManuallyActivate()
        {
            lbText = new Label();
            // With AutoSize off, the text wraps within 460 by 60 pixels.
            lbText.AutoSize = false;
            lbText.Location = new Point(10, 10);
            lbText.Name = "lbText";
            lbText.Size = new Size(460, 60);
            lbText.Text = "{No connection with the server. Activate your license at this address, then press Next:}";
            tbUrl = new TextBox();
            tbUrl.Location = new Point(10, 74);
            tbUrl.Name = "tbUrl";
            // Read-only, so the address can be selected and copied but not changed.
            tbUrl.ReadOnly = true;
            tbUrl.Width = 460;
            lbResult = new Label();
            lbResult.AutoSize = false;
            lbResult.ForeColor = Color.DarkRed;
            lbResult.Location = new Point(10, 104);
            lbResult.Name = "lbResult";
            lbResult.Size = new Size(460, 60);
            Controls.Add(lbText);
            Controls.Add(tbUrl);
            Controls.Add(lbResult);
            OnShow += new PWWizardPage.PageHandledEventHandler(ManuallyActivate_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(ManuallyActivate_BeforeNextPage);
        }

        private void ManuallyActivate_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
                tbUrl.Text = PWSettings.ActivationUrl + "?key=" + Data.Key;
        }

        private void ManuallyActivate_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // Cancelled first, so the page stays unless CheckLicense returns without throwing.
            e.Cancel = true;
            try
            {
                PWPortal.CheckLicense(true);
                e.Cancel = false;
            }
            catch (PWPortalException ex)
            {
                // Only PWPortalException is caught here. The refusal text, the error code and the
                // translated message are shown below the address.
                lbResult.Text = String.Format("{0}\n{1}: {2}", _T("{License refused.}"), ex.ErrorCode, _T(ex.Message));
            }
        }
    }
}
