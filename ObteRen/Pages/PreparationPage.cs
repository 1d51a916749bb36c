using System;
using System.ComponentModel;

using Valnelix;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;

namespace ObteRen.Pages
{
    public partial class PreparationPage : UpdateWizardPage
    {
        public PreparationPage()
        {
            InitializeComponent();
        }

        private void PreparationPage_OnShow(object sender, HandledEventArgs e)
        {
            // The choices are copied to the static wizard settings only while the page is not
            // visible.
            if (!Visible)
            {
                UpdateWizardPage.AutoUpdate = ckAutoUpdate.Checked;
                UpdateWizardPage.AutoActivate = ckRebuild.Checked;
                UpdateWizardPage.AutoRestartSourceAfterPreparation = ckAutoStartSource.Checked;
                if (UpdateWizardPage.AutoRestartSourceAfterPreparation)
                {
                    PWSettings.RestartProg = PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName;
                }
            }
        }

        private void ckAutoStartSource_CheckedChanged(object sender, EventArgs e)
        {
            // Only user clicks pass this guard, so the code setting ckRebuild.Checked elsewhere
            // does not trigger this handler.
            if (!ckAutoStartSource.Focused)
                return;
            // Restarting the main application and rebuilding exclude each other.
            ckRebuild.Enabled = !ckAutoStartSource.Checked;
            if (ckAutoStartSource.Checked)
            {
                ckRebuild.Checked = false;
            }
        }

        private void ckRebuild_CheckedChanged(object sender, EventArgs e)
        {
            if (!ckRebuild.Focused)
                return;
            if (ckRebuild.Checked)
            {
                ckAutoStartSource.Checked = false;
            }
        }

        private void PreparationPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Declining the warning unticks rebuild and cancels, so the user stays on this page.
            // Activation switches the nodes off and on.
            if (ckRebuild.Checked && PWMessageBox.Show(this, "{During activation, the nodes will switch off and on again!}", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Yes)
            {
                ckRebuild.Checked = false;
                e.Cancel = true;
            }
            else
            {
                Network = PWCore.OpenNetworks[0];
                PortName = PWCore.GetPortName(Network);

                // Any other open network.
                if (PWApplication.F_MultipleNetworks)
                {
                    // Starts at 1 because network 0 is handled by this page itself.
                    for (int i = 1; i < PWCore.OpenNetworks.Count; i++)
                    {
                        MainForm.CreateThread(PWCore.OpenNetworks[i]);
                    }
                }
            }
        }
    }
}
