using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI;
using Valnelix.Settings;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Animation;
using Valnelix.Core.Activations;
using ValdeTor.Controls;

namespace ValdeTor.Pages
{
    public partial class EmailUpdatePage : ConfigWizardPage
    {
        private List<string> _eufldnames;

        public EmailUpdatePage()
        {
            InitializeComponent();
        }

        private void EmailUpdatePage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                Wizard.CurrentIndicatorTitle = _T("{Activate}");
                // The two privacy flags pick the field list: info sent gives WithInfoNames, data
                // only gives NoInfoNames, and neither gives NoDataNames.
                _eufldnames = PWSettings.DoNotSendInfo ? (PWSettings.DoNotSendData ? PWSettings.NoDataNames : PWSettings.NoInfoNames) : PWSettings.WithInfoNames;
                ctEmailUpdate.Setup(0, false, _eufldnames);
                // Runs after Setup so it reads the checkbox state that Setup just loaded.
                EnableEmailUpdate();
                // Nothing sent clears the address and unticks updates. With data only, the
                // NODATAEMAIL placeholder is cleared, updates start ticked and the address text is
                // shown.
                if (PWSettings.DoNotSendInfo)
                {
                    if (PWSettings.DoNotSendData)
                    {
                        ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                        ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked = false;
                    }
                    else
                    {
                        if (ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL)
                            ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                        if (ctEmailUpdate.InfoControls.ContainsKey("ReceiveUpdate"))
                            ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked = true;
                        if (ctEmailUpdate.InfoControls.ContainsKey("EmailAddress_text"))
                            ctEmailUpdate.InfoControls["EmailAddress_text"].Visible = true;
                    }
                }
            }
        }

        private void EnableEmailUpdate()
        {
            // With no data sent, the controls keep the state OnShow gave them.
            if (PWSettings.DoNotSendData)
                return;
            if (ctEmailUpdate.InfoControls.ContainsKey("EmailAddress"))
            {
                // The address can be edited only while updates are ticked. The placeholder is
                // emptied so the user never sees it.
                if (ctEmailUpdate.InfoControls.ContainsKey("ReceiveUpdate") && ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked)
                {
                    if (ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL)
                        ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
                    ctEmailUpdate.InfoControls["EmailAddress"].Enabled = true;
                }
                else
                {
                    ctEmailUpdate.InfoControls["EmailAddress"].Text = "";
                    ctEmailUpdate.InfoControls["EmailAddress"].Enabled = false;
                }
            }
        }

        private void ctEmailUpdate_CheckChanged(object sender, EventArgs e)
        {
            if (!Visible)
                return;
            PersonalInfoTextBox txt = (PersonalInfoTextBox)sender;
            switch (txt.Name.ToLower())
            {
                case "receiveupdate":
                    // Stores the new tick before the address field is re-enabled or cleared.
                    txt.Save();
                    EnableEmailUpdate();
                    break;
                default:
                    break;
            }
        }

        private void EmailUpdatePage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // When no address is wanted, the NODATAEMAIL placeholder is stored in its place.
            // OnShow and EnablePersonalInfo blank it again on the next visit.
            if (PWSettings.DoNotSendData || (PWSettings.DoNotSendInfo && !ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked))
                ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = Constants.NODATAEMAIL;
            // A failed save cancels the page and skips the portal send.
            if (!ctEmailUpdate.Save("ReceiveUpdate", "EmailAddress"))
                e.Cancel = true;
            if (!e.Cancel)
            {
                // Any portal failure is shown to the user and keeps them on this page.
                try
                {
                    PWPortal.SendPersonalInfo(false);
                }
                catch (PWPortalException ex)
                {
                    PWMessageBox.Show(this, String.Format("{0}\n{1}: {2}", _T("{An error occured}"), ex.ErrorCode, _T(ex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                }
            }
            // These flags are set on every attempt, cancelled or not. Errors while setting them
            // are ignored.
            try
            {
                PWSetting.GetByName("LicenseConfirmed").Bool = true;
                PWSetting.GetByName("ConfirmedV2").Bool = true;
            }
            catch { }
        }
    }
}
