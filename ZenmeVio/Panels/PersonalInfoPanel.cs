/*
 * Drives a settings screen where the user chooses whether to share personal info, anonymous usage
 * data and update e-mails, built from three sub-controls that share the opt-out flags held in the
 * fields below. Init loads the flags from stored settings and sets up the sub-controls.
 * EnablePersonalInfo, EnableUsageData and EnableEmailUpdate then run as a chain, each reading
 * flags the one before it set, to show, enable or clear dependent fields. Checkbox handlers save
 * the changed box, update a flag and rerun the chain from the matching point. The Save button
 * writes the three sections in order, sends the result to the portal and returns to the settings
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ValdeTor.Controls;

using Valnelix.Settings;
using Valnelix.Core;
using Valnelix.UI;
using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels 
{
	//PersonalInfoPanel
	public partial class PersonalInfoPanel : PWSubPanel 
	{
		#region Private declarations
		/// <summary>
		/// Opt-out flags shared by the Enable methods; they track the current checkbox state, kept
		/// in step by Init, the Enable methods and the CheckChanged handlers, not only what has
		/// been saved.
		/// </summary>
		private bool _doNotSendInfo = false;
		private bool _doNotSendData = false;
		private bool _receiveUpdate = false;
		private List<string> _eufldnames;
		private List<string> _usageDataNames = new List<string>();
		#endregion

		#region Constructors
		public PersonalInfoPanel() 
		{
			// Controls are only built outside the designer, so in design mode the fields created
			// by InitializeComponent stay null.
			if (!this.IsDesignerHosted) 
			{
				InitializeComponent();
            }
		}
		#endregion

		#region Public overrides
		public override void Init(bool firsttime) 
		{
			_doNotSendInfo = PWSettings.DoNotSendInfo;
            _doNotSendData = PWSettings.DoNotSendData;
			// The stored value is compared case-sensitively with "True", so any other text,
			// including "true", counts as not receiving updates.
			_receiveUpdate = PWPersonalInfo.GetByName("ReceiveUpdate").Value =="True";

			ctPersonalInfo.Setup(FeaturesMeter.MeterFeature.PersonalInfo, false, PWSettings.PersonalInfoNames);
			ctPersonalInfo.Height+=8;

			_usageDataNames = new List<string>(PWSettings.AnonymousWizardInfoNames);
			ctUsageData.Setup(FeaturesMeter.MeterFeature.UsageData, false, _usageDataNames);
            ctUsageData.InfoControls["SendData"].CheckBox.Checked = !(_doNotSendData);

            // Removed after Setup so the control still gets the field, but the enable loop in
            // EnableUsageData leaves it to its own connection check.
            _usageDataNames.Remove("NoConnection_text");

            _eufldnames = PWSettings.NoInfoNames;
            ctEmailUpdate.Setup(FeaturesMeter.MeterFeature.UsageData, false, _eufldnames);
            base.Init(firsttime);
            // The Tick handler stops the timer, so the confirm prompt fires once, about a second
            // after Init instead of inside it.
            tmMessageBox.Start();

			GetTabOrder().Clear();
			GetTabOrder().AddToTabOrder(ctPersonalInfo, ctUsageData, ctEmailUpdate);

            // Runs the whole Enable chain once so the initial visibility matches the loaded flags.
            EnablePersonalInfo();
        }
		#endregion

		#region ctxx_CheckChanged
        private void EnablePersonalInfo()
		{
			try
			{
				this.ctPersonalInfo.Enabled = true;
                // Returning here exits the method, so EnableUsageData and EnableEmailUpdate are
                // skipped when the section has no SendInfo field; an exception is swallowed
                // instead and the chain still continues.
                if (!ctPersonalInfo.InfoControls.ContainsKey("SendInfo"))
                    return;
				_doNotSendInfo = !ctPersonalInfo.InfoControls["SendInfo"].CheckBox.Checked;

                foreach (string s in PWSettings.PersonalInfoNames)
                {
                    if (s == "SendInfo" || !ctPersonalInfo.InfoControls.ContainsKey(s)) continue;
                    this.ctPersonalInfo.InfoControls[s].Enabled = !_doNotSendInfo;
                }
                // Clears the e-mail when info is withheld, and also removes the placeholder
                // address so it is not shown as the user's own.
                if ((_doNotSendInfo || ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL))
                {
                    ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text = "";
                }
            }
			catch(Exception)
			{}

            this.EnableUsageData();
        }

        private void EnableUsageData()
        {
			try
			{
                // Usage data only appears as its own section when personal info is withheld; while
                // info is shared, the section is hidden.
                this.ctUsageData.Visible = _doNotSendInfo;

                _doNotSendData = !ctUsageData.InfoControls["SendData"].CheckBox.Checked;
                foreach (string s in _usageDataNames)
                {
                    // SendData drives the other fields, so it stays enabled; e-mail fields are
                    // left to EnableEmailUpdate.
                    if (s == "SendData" || s.StartsWith("EmailAddress") || !ctUsageData.InfoControls.ContainsKey(s)) continue;
                    this.ctUsageData.InfoControls[s].Enabled = !_doNotSendData;
                }

                if (_doNotSendData && ctUsageData.InfoControls.ContainsKey("DataPostalCode"))
                    ctUsageData.InfoControls["DataPostalCode"].TextBox.Text = "";

                // Shown and enabled only while the portal reports no internet connection.
                if (ctUsageData.InfoControls.ContainsKey("NoConnection_text"))
                    ctUsageData.InfoControls["NoConnection_text"].Enabled = ctUsageData.InfoControls["NoConnection_text"].Visible = !PWPortal.HasInternetConnection;
            }
            catch (Exception)
            { }

            this.EnableEmailUpdate();
        }

        private void EnableEmailUpdate()
        {
			// This syncs ReceiveUpdate with the stored flag and shows the section only when personal
			// info is not shared and usage data is. The e-mail field is then re-enabled or hidden
			// according to the two opt-out flags.
			this.ctEmailUpdate.Visible = _doNotSendInfo && !_doNotSendData;
            ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked = _receiveUpdate;
            if (_doNotSendInfo)
			{
				if (_doNotSendData)
				{
                    ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = Constants.NODATAEMAIL;
				}
				else
				{
                    this.ctEmailUpdate.InfoControls["EmailAddress"].Visible = true;
                    this.ctEmailUpdate.InfoControls["EmailAddress_text"].Visible = true;
                    this.ctEmailUpdate.InfoControls["EmailAddress"].Enabled = _receiveUpdate;
                    if (ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL)
					{
                        ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = "";
					}
				}
			}
			else
			{
                this.ctEmailUpdate.InfoControls["EmailAddress"].Visible = false;
                this.ctEmailUpdate.InfoControls["EmailAddress_text"].Visible = false;

                ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text;
            }
        }

		private void ctPersonalInfo_CheckChanged(object sender, EventArgs e)
		{
			PersonalInfoTextBox cpt = (PersonalInfoTextBox)sender;
			switch (cpt.Name.ToLower())
			{
				case "sendinfo":
                    cpt.Save();
                    // Withholding personal info turns SendData back on; if that change raises the
                    // usage handler, the box is then checked, so its licence warning is not shown.
                    _doNotSendInfo = !cpt.CheckBox.Checked;
                    if (_doNotSendInfo)
                    {
                        this.ctUsageData.InfoControls["SendData"].CheckBox.Checked = true;
                    }
                    EnablePersonalInfo();
                    break;
				default:
					break;
			}
		}

		private void ctUsageData_CheckChanged(object sender, EventArgs e)
		{
			PersonalInfoTextBox cpt = (PersonalInfoTextBox)sender;
			switch (cpt.Name.ToLower())
			{
				case "senddata":
					// Only unchecking asks for confirmation; any answer but Yes re-checks the box
					// before it is saved, so the opt-out flag stays false.
					if (!cpt.CheckBox.Checked)
					{
                        string text = PWSettings.F_SourcePro ? "{Pro, Note: You will be in violation of the license agreement.\nContinue?}" : "{Note: You will be in violation of the license agreement.\nContinue?}";
                        if (PWMessageBox.Show(
                            this, 
                            text,
							MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
						{
							cpt.CheckBox.Checked = true;
						}
					}
					cpt.Save();
					_doNotSendData = !cpt.CheckBox.Checked;
                    EnableUsageData();
					break;
				default:
					break;
			}
		}

		private void ctEmailUpdate_CheckChanged(object sender, EventArgs e)
		{
			PersonalInfoTextBox cpt = (PersonalInfoTextBox)sender;
			switch (cpt.Name.ToLower())
			{
				case "receiveupdate":
                    cpt.Save();
					_receiveUpdate = cpt.CheckBox.Checked;
                    EnableEmailUpdate();
					break;
				default:
					break;
			}
		}
		#endregion

		#region Private event handlers
		private void lkLicenseAgreement_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			PWApplication.ShowLicenseAgreement();
		}
		
		private void tmMessageBox_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer one-shot, even while the message box is open.
			tmMessageBox.Stop();
			if (!PWSetting.GetByName("ConfirmedV2").Bool)
			{
				PWMessageBox.Show(this, "{Check info and confirm.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
        #endregion

        private void btSave_Click(object sender, EventArgs e)
        {
            // The panel stays disabled with a wait cursor until the finally block, which also runs
            // on every early return below.
            Parent.UseWaitCursor = true;
            this.Enabled = false;
            try
            {
                Valnelix.UI.Util.FriendlySleep(100);
                // A Save returning false stops the whole save; those returns skip the cache flush
                // and navigation after the finally block, leaving the user on this panel.
                if (!ctPersonalInfo.Save("SendInfo"))
                    return;

                PWSettings.DoNotSendInfo = !ctPersonalInfo.InfoControls["SendInfo"].CheckBox.Checked;
                if (!PWSettings.DoNotSendInfo)
                {
                    ctUsageData.InfoControls["DataPostalCode"].TextBox.Text = ctPersonalInfo.InfoControls["PostalCode"].TextBox.Text;
                }
                ctUsageData.InfoControls["SendData"].Save();
                PWSettings.DoNotSendData = !ctUsageData.InfoControls["SendData"].CheckBox.Checked;
                // The postal code is only required while usage data is sent. For example, with
                // SendData unchecked, DoNotSendData is true, an empty postal code passes, and the
                // block below also forces DoNotSendInfo to true and stores SendInfo as "False".
                ctUsageData.InfoControls["DataPostalCode"].Required = !PWSettings.DoNotSendData;
                if (!ctUsageData.InfoControls["DataPostalCode"].Save())
                    return;

                if (PWSettings.DoNotSendData)
                {
                    PWSettings.DoNotSendInfo = true;
                    PWPersonalInfo.GetByName("SendInfo").Value = "False";
                }
                if (PWSettings.DoNotSendInfo)
                {
                    // Without update e-mails the placeholder address is stored instead of a blank
                    // field.
                    if (!ctEmailUpdate.InfoControls["ReceiveUpdate"].CheckBox.Checked)
                    {
                        ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = Constants.NODATAEMAIL;
                    }
                    ctEmailUpdate.InfoControls["ReceiveUpdate"].Save();
                }
                else
                {
                    // While info is shared, the update address follows the personal e-mail.
                    ctEmailUpdate.InfoControls["EmailAddress"].TextBox.Text = ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text;
                }
                if (!ctEmailUpdate.Save("ReceiveUpdate", "EmailAddress"))
                    return;

                try
                {
                    // Portal errors are shown but do not stop the save; the confirmation flags
                    // below are set either way.
                    PWPortal.SendPersonalInfo(false);
                }
                catch (PWPortalException pex)
                {
                    PWMessageBox.Show(this, string.Format("{0}\n{1}: {2}", _T("{An error occured}"), pex.ErrorCode, _T(pex.Message)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception pex)
                {
                    PWMessageBox.Show(this, pex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                try
                {
                    PWSetting.GetByName("LicenseConfirmed").Bool = true;
                    PWSetting.GetByName("ConfirmedV2").Bool = true;
                }
                catch
                { }
            }
            finally
            {
                Valnelix.UI.Util.FriendlySleep(500);
                this.Enabled = true;
                Parent.UseWaitCursor = false;
            }
            // Reached only when every Save above succeeded.
            PWClassObject.FlushStorageCache("PersonalInfoPanel.Save()");

            MainForm.GotoScreen("btSettings");
        }
    }
}
