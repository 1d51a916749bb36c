using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// The licence key. Next checks its format, stores its hash and has the portal validate it;
    /// a refusal is shown and keeps the user here. Without a connection the proxy settings page
    /// follows. An empty key validates the licence already stored.
    /// </summary>
    public class EnterLicensePage : ConfigWizardPage
    {
        internal Label lbKey;
        internal TextBox tbKey;
        internal Label lbResult;

        public EnterLicensePage()
        {
            lbKey = new Label();
            lbKey.AutoSize = true;
            lbKey.Location = new Point(10, 10);
            lbKey.Name = "lbKey";
            lbKey.Text = "{Enter your license key:}";
            tbKey = new TextBox();
            tbKey.Location = new Point(10, 34);
            tbKey.Name = "tbKey";
            tbKey.Width = 300;
            lbResult = new Label();
            lbResult.AutoSize = false;
            lbResult.ForeColor = Color.DarkRed;
            lbResult.Location = new Point(10, 70);
            lbResult.Name = "lbResult";
            lbResult.Size = new Size(460, 80);
            Controls.Add(lbKey);
            Controls.Add(tbKey);
            Controls.Add(lbResult);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(EnterLicensePage_BeforeNextPage);
        }

        private void EnterLicensePage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            lbResult.Text = "";
            string key = tbKey.Text.Trim().ToUpper();
            if (key.Length > 0)
            {
                if (!PWLicense.CheckSum(key))
                {
                    lbResult.Text = _T("{Invalid license key.}");
                    return;
                }
                Data.Key = key;
                if (!PWPortal.StoreLicenseHash(PWLicense.Hash(key)))
                {
                    lbResult.Text = _T(PWPortal.Error);
                    return;
                }
            }
            try
            {
                PWPortal.CheckLicense(true);
                e.Cancel = false;
            }
            catch (PWPortalException ex)
            {
                // 5: no connection to the portal; the proxy may be in the way.
                if (ex.ErrorCode == 5)
                    Wizard.GotoPage("ProxySettingsPage");
                else
                    lbResult.Text = String.Format("{0}\n{1}: {2}", _T("{License refused.}"), ex.ErrorCode, _T(ex.Message));
            }
        }
    }
}
