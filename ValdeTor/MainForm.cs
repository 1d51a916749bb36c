/*
 * Builds the configuration wizard's pages in a fixed order and wires its Cancel, Finish and
 * closing events. Each page gets a step index through NewPage, and several pages can share one
 * index. Cancel closes only after the user confirms. Finish marks the wizard finished before
 * closing. Every close, however it starts, flushes the storage cache.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using ValdeTor.Pages;

namespace ValdeTor
{
    /// <summary>
    /// The configuration wizard: licence, the network on the stick and its modules, the tariff
    /// and the personal info. Every page stores what it is about when the user goes on.
    /// </summary>
    public class MainForm : WizardForm
    {
        internal ConfigWelcomePage pgWelcomePage;
        internal EnterLicensePage pgEnterLicense;
        internal ProxySettingsPage pgProxySettingsPage;
        internal ManuallyActivate pgManuallyActivate;
        internal PlugInPage pgPlugInPage;
        internal SelectNetworkPage pgSelectNetworkPage;
        internal EnterIDsPage pgEnterIDsPage;
        internal UnknownModulesPage pgUnknownModulesPage;
        internal ConfigureModulePage pgConfigureModulePage;
        internal ConfigureSedPage pgConfigureSedPage;
        internal TariffSetupPage pgTariffSetupPage;
        internal PersonalInfoPage pgPersonalInfoPage;
        internal UsageDataPage pgUsageDataPage;
        internal EmailUpdatePage pgEmailUpdatePage;
        internal ConfigFinishPage pgFinishPage;
        /// <summary>
        /// The step index handed to the next page built. NewPage advances it, so the order of the
        /// calls in CreatePages decides every page's index.
        /// </summary>
        private int _pageIndex;

        public MainForm()
        {
            Name = "MainForm";
            Text = "{Configuration Wizard}";
            // Set before CreatePages so the wizard already carries its ConfigWizardData when the
            // pages are added. The pages read it back through ConfigWizardPage.Data, which gives
            // null for any other kind of data.
            WizardData = new ConfigWizardData();
            CancelPressed += new EventHandler(MainForm_CancelPressed);
            FinishPressed += new EventHandler(MainForm_FinishPressed);
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            CreatePages();
        }

        /// <summary>
        /// Lays out a page, gives it the current step index, translates its controls and adds it to
        /// the wizard. With nextIndex false the counter stays put, so the page shares its index
        /// with the page built after it.
        /// </summary>
        private T NewPage<T>(T page, string name, string indicator, bool hidden, bool nextIndex) where T : PWWizardPage
        {
            page.BackColor = Color.FromArgb(0xd4, 0xd4, 0xd4);
            page.IndicatorText = indicator;
            page.Location = new Point(0xed, 0x80);
            page.Margin = new Padding(0);
            page.Name = name;
            page.Padding = new Padding(10, 0, 10, 0);
            page.Size = new Size(500, 270);
            page.PageIndex = _pageIndex;
            page.Hidden = hidden;
            if (nextIndex)
                _pageIndex++;
            PWTranslator.TranslateControls(page);
            AddPage(page);
            return page;
        }

        /// <summary>
        /// Proxy and manual activation share the licence step, the unknown modules the step of
        /// the IDs, usage data that of the personal info. The names are those the pages go to.
        /// </summary>
        private void CreatePages()
        {
            // Tracing the calls below gives these indexes: welcome 0; licence, proxy settings and
            // manual activation 1; placement 2; network 3; IDs and unknown modules 4; meters 5;
            // sensors 6; tariff 7; personal info and usage data 8; email 9; finish 10. Inserting
            // or moving a call shifts every later index.
            pgWelcomePage = NewPage(new ConfigWelcomePage(), "WelcomePage", "{Welcome}", false, true);
            pgEnterLicense = NewPage(new EnterLicensePage(), "EnterLicence", "{License}", false, false);
            pgProxySettingsPage = NewPage(new ProxySettingsPage(), "ProxySettingsPage", "{Proxy settings}", true, false);
            pgManuallyActivate = NewPage(new ManuallyActivate(), "ManuallyActivate", "{Activate}", true, true);
            pgPlugInPage = NewPage(new PlugInPage(), "PlugInPage", "{Placement}", false, true);
            pgSelectNetworkPage = NewPage(new SelectNetworkPage(), "SelectNetworkPage", "{Select network}", false, true);
            pgEnterIDsPage = NewPage(new EnterIDsPage(), "EnterIDsPage", "{Modules}", false, false);
            pgUnknownModulesPage = NewPage(new UnknownModulesPage(), "UnknownModulesPage", "{Modules}", true, true);
            pgConfigureModulePage = NewPage(new ConfigureModulePage(), "ConfigureModulePage", "{Assign meters}", false, true);
            pgConfigureSedPage = NewPage(new ConfigureSedPage(), "ConfigureSedPage", "{Configure sensors}", false, true);
            pgTariffSetupPage = NewPage(new TariffSetupPage(), "TariffSetupPage", "{Power tariff}", false, true);
            pgPersonalInfoPage = NewPage(new PersonalInfoPage(), "PersonalInfoPage", "{Personal info}", false, false);
            pgUsageDataPage = NewPage(new UsageDataPage(), "UsageDataPage", "{Usage data}", true, true);
            pgEmailUpdatePage = NewPage(new EmailUpdatePage(), "EmailUpdatePage", "{Email updates}", false, true);
            pgFinishPage = NewPage(new ConfigFinishPage(), "FinishPage", "{Finish}", false, true);
        }

        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            // The version label is filled only on the first Init.
            if (firsttime)
                lbVersion.Text = PWSettings.ApplicationVersion;
        }

        private void MainForm_CancelPressed(object sender, EventArgs e)
        {
            // Any answer other than Yes leaves the wizard open on the same page.
            if (PWMessageBox.Show(this, "{Configuration is not finished.}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                Close();
        }

        private void MainForm_FinishPressed(object sender, EventArgs e)
        {
            // Finished is set before Close, so it is already true while FormClosing runs.
            Finished = true;
            Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for Cancel, for Finish and for any other way the form closes, so stored changes
            // are flushed in each case.
            PWClassObject.FlushStorageCache("ConfigWizard.Close()");
        }
    }
}
