using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI;
using Valnelix.Settings;
using Valnelix.Core; using Valnelix.Dal;
using Valnelix.UI.Wizard.Animation;
using Valnelix.Core.Activations;
using ValdeTor.Controls;

namespace ValdeTor.Pages {
    public partial class PersonalInfoPage : ConfigWizardPage {

        public PersonalInfoPage() {
            InitializeComponent();
        }

        /// <summary>
        /// The timer runs only while the page is visible.
        /// </summary>
        private void PersonalInfoPage_OnShow(object sender, PageHandledEventArgs e) {
            if (Visible) {
                ctPersonalInfo.Setup(0, false, PWSettings.PersonalInfoNames);
                ctPersonalInfo.Height += 8;
                EnablePersonalInfo();
                tmStatus.Start();
            }
            else
                tmStatus.Stop();
        }

        private void EnablePersonalInfo() {
            ctPersonalInfo.Enabled = true;
            // Without a SendInfo field, DoNotSendInfo and the other fields keep their state.
            if (!ctPersonalInfo.InfoControls.ContainsKey("SendInfo"))
                return;
            // DoNotSendInfo follows the checkbox as soon as it changes, before the page is saved.
            PWSettings.DoNotSendInfo = !ctPersonalInfo.InfoControls["SendInfo"].CheckBox.Checked;
            foreach (string s in PWSettings.PersonalInfoNames) {
                if (s != "SendInfo")
                    if (ctPersonalInfo.InfoControls.ContainsKey(s))
                        ctPersonalInfo.InfoControls[s].Enabled = !PWSettings.DoNotSendInfo;
            }
            // The NODATAEMAIL placeholder is never shown. The address is also blanked whenever
            // info is withheld.
            if (PWSettings.DoNotSendInfo || ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text == Constants.NODATAEMAIL)
                ctPersonalInfo.InfoControls["EmailAddress"].TextBox.Text = "";
        }

        private void ctPersonalInfo_CheckChanged(object sender, EventArgs e) {
            PersonalInfoTextBox txt = (PersonalInfoTextBox)sender;
            switch (txt.Name.ToLower()) {
                case "sendinfo":
                    txt.Save();
                    EnablePersonalInfo();
                    break;
                default:
                    break;
            }
        }

        private void PersonalInfoPage_BeforeNextPage(object sender, CancelEventArgs e) {
            // Normal navigation is always cancelled because this page moves on by GotoPage. A
            // failed save therefore keeps the user here.
            e.Cancel = true;
            if (!ctPersonalInfo.Save("SendInfo"))
            {}
            else {
                if (PWSettings.DoNotSendInfo)
                    Wizard.GotoPage("UsageDataPage");
                else {
                    // Sending info also means data is sent. The postal code is copied to
                    // DataPostalCode and the cache flushed before EmailUpdatePage loads.
                    PWSettings.DoNotSendData = false;
                    PWPersonalInfo.GetByName("DataPostalCode").Value = PWPersonalInfo.GetByName("PostalCode").Value;
                    PWClassObject.FlushStorageCache("PersonalInfoPage");
                    Wizard.GotoPage("EmailUpdatePage");
                }
            }
        }

        private void tmStatus_Tick(object sender, EventArgs e) {
        }
    }
}
