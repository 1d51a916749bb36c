/*
 * A wizard page where the user chooses whether anonymous usage data is sent, and which controls
 * when the user may leave the page. On show it fills the panel from the settings' name list, then
 * presets SendData from the server check. EnableUsageData then copies the checkbox into
 * DoNotSendData and enables the dependent fields. A 200 ms timer keeps Next disabled while a
 * checked SendData has an unsavable postal code. The license warning is shown at most once per
 * showing, either when the box is unchecked or on Next, because _violationShown records it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ValdeTor.Controls;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;


namespace ValdeTor.Pages
{
  public partial class UsageDataPage : ConfigWizardPage
  {
    /// <summary>
    /// True once the warning was answered, or when the page opened without a server connection, so
    /// BeforeNextPage does not ask again.
    /// </summary>
    private bool _violationShown;
    private List<string> _usageDataNames = new List<string>();

    public UsageDataPage()
    {
      InitializeComponent();
    }

    private void UsageDataPage_OnShow(Object sender, PageHandledEventArgs e)
    {
      if(Visible)
      {
        // A copy, so the Remove below leaves the settings' own list untouched.
        _usageDataNames = new List<string>(PWSettings.AnonymousWizardInfoNames);

        ctUsageData.Setup(0, false, _usageDataNames);

        // Without a server, sending starts off and counts as already warned, so leaving the page
        // gives no prompt.
        if(!PWPortal.CheckServerConnection())
        {
          ctUsageData.InfoControls["SendData"].CheckBox.Checked = false;
          _violationShown = true;
        }
        else
        {
          ctUsageData.InfoControls["SendData"].CheckBox.Checked = true;
          _violationShown = false;
          // Keeps the loop in EnableUsageData from toggling this label; its state is still set at
          // the end of that method.
          _usageDataNames.Remove("NoConnection_text");
        }

        EnableUsageData();

        tmStatus.Enabled = true;
      }
      else
        tmStatus.Enabled = false;
    }

    private void llLicense_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
    }

    private void EnableUsageData()
    {
      PWSettings.DoNotSendData = !ctUsageData.InfoControls["SendData"].CheckBox.Checked;

      // Every listed field except SendData and email fields follows the checkbox, and names
      // without a control are skipped.
      foreach(string s in _usageDataNames)
      {
        if(s != "SendData" && !s.StartsWith("EmailAddress") && ctUsageData.InfoControls.ContainsKey(s))
          ctUsageData.InfoControls[s].Enabled = !PWSettings.DoNotSendData;
      }

      if(PWSettings.DoNotSendData && ctUsageData.InfoControls.ContainsKey("DataPostalCode"))
        ctUsageData.InfoControls["DataPostalCode"].TextBox.Text = "";

      if(ctUsageData.InfoControls.ContainsKey("NoConnection_text"))
        ctUsageData.InfoControls["NoConnection_text"].Enabled = ctUsageData.InfoControls["NoConnection_text"].Visible = !PWPortal.HasInternetConnection;
    }

    private void ctUsageData_CheckChanged(object sender, EventArgs e)
    {
      if(!Visible)
        return;

      PersonalInfoTextBox ctBox = (PersonalInfoTextBox)sender;
      string message;

      switch(ctBox.Name.ToLower())
      {
        case "senddata":
          // DoNotSendData still false means the box was checked before, so the prompt fires only
          // on a change from sending to not sending; any answer but Yes re-checks it.
          if(!PWSettings.DoNotSendData && ctBox.CheckBox.Checked == false)
          {
            message = PWSettings.F_SourcePro ? "{Pro, Note: You will be in violation of the license agreement.\nContinue?}" : "{Note: You will be in violation of the license agreement.\nContinue?}";

            if(PWMessageBox.Show(this, message, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
              ctBox.CheckBox.Checked = true;

            _violationShown = true;
          }

          ctBox.Save();
          EnableUsageData();
          break;
      }
    }

    private void UsageDataPage_BeforeNextPage(Object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Starts cancelled so every early return keeps the user here; only the final else releases
      // navigation.
      e.Cancel = true;

      PWSettings.DoNotSendData = !ctUsageData.InfoControls["SendData"].CheckBox.Checked;

      if(ctUsageData.InfoControls.ContainsKey("DataPostalCode"))
      {
        // The postal code is required only when data is sent; a failed save stays on the page.
        ctUsageData.InfoControls["DataPostalCode"].Required = !PWSettings.DoNotSendData;

        if(!ctUsageData.InfoControls["DataPostalCode"].Save())
          return;
      }

      if(PWSettings.DoNotSendData && !_violationShown)
      {
        string message = PWSettings.F_SourcePro ? "{Pro, Note: You will be in violation of the license agreement.\nContinue?}" : "{Note: You will be in violation of the license agreement.\nContinue?}";

        if(PWMessageBox.Show(this, message, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
          PWSettings.DoNotSendData = true;
          ctUsageData.InfoControls["SendData"].CheckBox.Checked = true;
          return;
        }
      }

      ctUsageData.InfoControls["SendData"].Save();

      // Not sending usage data also turns off sending personal info.
      if(PWSettings.DoNotSendData)
      {
        PWSettings.DoNotSendInfo = true;
        PWPersonalInfo.GetByName("SendInfo").Value = "False";
      }

      // Without a server the license flags are set, with errors ignored, and the wizard jumps to
      // FinishPage while the normal Next step stays cancelled.
      if(!PWPortal.CheckServerConnection())
      {
        try
        {
          PWSetting s = PWSetting.GetByName("LicenseConfirmed");
          s.Bool = true;
          PWSetting.GetByName("ConfirmedV2").Bool = true;
        }
        catch
        { }

        Wizard.GotoPage("FinishPage");
      }
      else
        e.Cancel = false;
    }

    private void tmStatus_Tick(object sender, EventArgs e)
    {
      // While sending, Next is enabled only when the postal code saves; otherwise only Back is
      // enabled.
      if(ctUsageData.InfoControls["SendData"].CheckBox.Checked)
      {
        if(!ctUsageData.InfoControls["DataPostalCode"].Save())
        {
          Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back;
          return;
        }
      }

      Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Next;
    }
  }
}
