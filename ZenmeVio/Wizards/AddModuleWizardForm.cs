/*
 * Runs a modal wizard for adding modules to a network. The chosen network and the list of
 * candidate networks live in a shared ConfigWizardData object, which the form exposes through
 * Network and Networks. ShowModal finds the top-level window, builds the form, and shows it; the
 * constructor publishes the form as Instance and creates the six pages in order. Init then
 * collects the candidate networks and jumps to either the network selection page or the ID entry
 * page. While the form is open, core IO activity is forwarded to the form's activity display;
 * closing it unsubscribes, stops the network and restarts the core threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenmeVio.Wizards
{
    using Valnelix.Util.Semaphores;
    using Valnelix.Settings;
    using Valnelix.UI;
    using Valnelix.UI.Wizard;
    using Valnelix.UI.Wizard.Forms;
    using Valnelix.Core;
    using Valnelix.Core.Threads;
    using Valnelix.Dal;
    using System.Threading;
    using ValdeTor;
    using ValdeTor.Pages;
    using System.ComponentModel;
    using Valnelix.UI.Wizard.Controls;
    using Valnelix.Debug;

    public class AddModuleWizardForm : WizardForm
    {
        private IContainer components;

        /// <summary>
        /// Refers to the wizard being built or shown; it is set in the constructor and reset to
        /// null by ShowModal only after ShowDialog returns.
        /// </summary>
        public static AddModuleWizardForm Instance
        { get { return _instance; } }
        private static AddModuleWizardForm _instance;

        /// <summary>
        /// Top-level control that the Load handler centres the form over.
        /// </summary>
        private Control _parent;

        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            // Later calls do only the base initialisation, so networks are gathered and the event
            // is subscribed once.
            if (firsttime == false)
                return;
            lbVersion.Text = PWSettings.ApplicationVersion;
            Networks = new List<PWNetwork>();
            if (Network != null)
            {
                if (Network.NC.Online == false)
                {
                    // A preset network whose NC is offline gets a helper thread, while this thread
                    // polls. With 10 passes of 500 ms, the wait is at most about 5 seconds. The
                    // network is added afterwards whether or not it came online.
                    WaitForNCOnlineThread.StartThread(Network);
                    for (int i=10; i>0; i--)    // wait in 10 steps of 500 ms
                    {                           // until the NC is online or max 5 sec
                        if (Network.NC.Online == true)
                            break;
                        Thread.Sleep(500);
                    }
                }

                Networks.Add(Network);
            }
            else
                foreach (PWNetwork pwnw in PWCore.OpenNetworks)
                    Networks.Add(pwnw);
            // Removed again in the FormClosing handler, which runs on every close of the shown
            // form.
            PWCore.onIOActivity += new PWCore.IOActivityHandler(PWCore_onIOActivity);
            // Example: no preset network and two open networks gives a count of 2, so the user
            // must pick one; with exactly one, it becomes Network and the selection page is
            // skipped.
            switch (Networks.Count)
            {
                case 0:
                    PWMessageBox.Show(this, "{No NC available.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                    break;
                case 1:
                    Network = Networks[0];
                    GotoPage(pgEnterIDsPage);
                    break;
                default:
                    GotoPage(pgSelectNetworkPage);
                    break;
            }
        }

        /// <summary>
        /// Both properties cast WizardData, so they need the ConfigWizardData the constructor
        /// creates before any page or Init touches them.
        /// </summary>
        public IList<PWNetwork> Networks
        {
            get { return ((ConfigWizardData)WizardData).Networks; }
            private set { ((ConfigWizardData)WizardData).Networks = value; }
        }

        public PWNetwork Network
        {
            get { return ((ConfigWizardData)WizardData).Network; }
            private set { ((ConfigWizardData)WizardData).Network = value; }
        }

        public static void ShowModal(Control parent, PWNetwork network)
        {
            // Climbs to the outermost control so the dialog is owned by, and centred on, the
            // top-level window rather than the control that called it.
            while (parent.Parent != null)
                parent = parent.Parent;
            // The storage cache is flushed before the wizard opens and again after ShowDialog,
            // which blocks until the form closes.
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
            AddModuleWizardForm form = new AddModuleWizardForm(parent);
            form.Network = network;
            form.ShowDialog(parent);
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
            // Clearing it only here keeps Instance valid through FormClosing and the final cache
            // flush.
            _instance = null;   // attention: set this var last!
        }

        public AddModuleWizardForm(Control parent)
        {
            InitializeComponent();
            // In the designer, the method stops before wizard data and pages exist, so _parent and
            // Instance stay unset.
            if (DesignMode == true)
                return;

            _parent = parent;
            _instance = this;   // attention: set this var first!

            // Must precede CreatePages and any use of Network or Networks, since those cast this
            // object.
            WizardData = new ConfigWizardData();
            CreatePages();
        }

        /// <summary>
        /// Every page gets the same colour, position, padding and size, and a PageIndex from 0 to 5
        /// in the order the pages are added, which is the order the wizard steps through them.
        /// </summary>
        private void CreatePages()
        {
            int pageIndex = 0;

            // Select Network
            pgSelectNetworkPage = new SelectNetworkPage();
            pgSelectNetworkPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgSelectNetworkPage.IndicatorText = "{Select network}";
            pgSelectNetworkPage.Location = new System.Drawing.Point(237, 128);
            pgSelectNetworkPage.Margin = new System.Windows.Forms.Padding(0);
            pgSelectNetworkPage.Name = "SelectNetworkPage";
            pgSelectNetworkPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgSelectNetworkPage.Size = new System.Drawing.Size(400, 210);
            pgSelectNetworkPage.PageIndex = pageIndex++;
            // With one open network or none, the selection step is hidden from the page sequence.
            pgSelectNetworkPage.Hidden = PWCore.OpenNetworks.Count <= 1;
            PWTranslator.TranslateControls(pgSelectNetworkPage);
            AddPage(pgSelectNetworkPage);

            // Enter Modules
            pgEnterIDsPage = new EnterIDsPage();
            pgEnterIDsPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgEnterIDsPage.IndicatorText = "{Modules}";
            pgEnterIDsPage.Location = new System.Drawing.Point(237, 128);
            pgEnterIDsPage.Margin = new System.Windows.Forms.Padding(0);
            pgEnterIDsPage.Name = "EnterIDsPage";
            pgEnterIDsPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgEnterIDsPage.Size = new System.Drawing.Size(400, 210);
            pgEnterIDsPage.PageIndex = pageIndex++;
            PWTranslator.TranslateControls(pgEnterIDsPage);
            AddPage(pgEnterIDsPage);

            // Unknown Modules
            pgUnknownModulesPage = new UnknownModulesPage();
            pgUnknownModulesPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgUnknownModulesPage.IndicatorText = "{Modules}";
            pgUnknownModulesPage.Location = new System.Drawing.Point(237, 128);
            pgUnknownModulesPage.Margin = new System.Windows.Forms.Padding(0);
            pgUnknownModulesPage.Name = "UnknownModulesPage";
            pgUnknownModulesPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgUnknownModulesPage.Size = new System.Drawing.Size(400, 210);
            pgUnknownModulesPage.PageIndex = pageIndex++;
            // Starts hidden; nothing in this form ever unhides it.
            pgUnknownModulesPage.Hidden = true;
            AddPage(pgUnknownModulesPage);

            // Configure module
            pgConfigureModulePage = new ConfigureModulePage();
            pgConfigureModulePage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgConfigureModulePage.IndicatorText = "{Assign meters}";
            pgConfigureModulePage.Location = new System.Drawing.Point(237, 128);
            pgConfigureModulePage.Margin = new System.Windows.Forms.Padding(0);
            pgConfigureModulePage.Name = "ConfigureModulePage";
            pgConfigureModulePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgConfigureModulePage.Size = new System.Drawing.Size(400, 210);
            pgConfigureModulePage.PageIndex = pageIndex++;
            AddPage(pgConfigureModulePage);

            // Configure Sed module
            pgConfigureSedPage = new ConfigureSedPage();
            pgConfigureSedPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgConfigureSedPage.IndicatorText = "{Configure sensors}";
            pgConfigureSedPage.Location = new System.Drawing.Point(237, 128);
            pgConfigureSedPage.Margin = new System.Windows.Forms.Padding(0);
            pgConfigureSedPage.Name = "ConfigureSedPage";
            pgConfigureSedPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgConfigureSedPage.Size = new System.Drawing.Size(400, 210);
            pgConfigureSedPage.PageIndex = pageIndex++;
            AddPage(pgConfigureSedPage);

            // Finish
            pgFinishPage = new ZenmeVio.Wizards.Pages.FinishPage();
            pgFinishPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgFinishPage.IndicatorText = "{Finish}";
            pgFinishPage.Location = new System.Drawing.Point(237, 128);
            pgFinishPage.Margin = new System.Windows.Forms.Padding(0);
            pgFinishPage.Name = "FinishPage";
            pgFinishPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgFinishPage.Size = new System.Drawing.Size(400, 210);
            pgFinishPage.PageIndex = pageIndex++;
            PWTranslator.TranslateControls(pgFinishPage);
            AddPage(pgFinishPage);
        }

        private void AddModuleWizardForm_Load(object sender, EventArgs e)
        {
            if (DesignMode == true)
                return;
            // Centres the form on _parent. Example: a parent at (100, 50) sized 1000×700 and a
            // form sized 742×548 give X = 100 + 258/2 = 229 and Y = 50 + 152/2 = 126.
            Point p = _parent.Location;
            this.Location = new Point(p.X + (_parent.Size.Width - this.Size.Width) / 2,
                p.Y + (_parent.Size.Height - this.Size.Height) / 2);
        }

        /// <summary>
        /// Hands the core's counter to the wizard's activity display and returns whatever that
        /// display reports.
        /// </summary>
        private int PWCore_onIOActivity(int cntr)
        {
            return ShowActivity(cntr);
        }

        private void AddModuleWizardForm_CancelPressed(object sender, EventArgs e)
        {
            // Any answer other than Yes leaves the wizard open on its current page.
            if (PWMessageBox.Show(this, "{Wizard is not finished.}", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            this.Close();
        }

        private void AddModuleWizardForm_FinishPressed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AddModuleWizardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A new delegate with the same target and method removes the subscription made in
            // Init, because delegates compare by target and method.
            PWCore.onIOActivity -= new PWCore.IOActivityHandler(PWCore_onIOActivity);

            // Runs on every close path, including cancel, finish, and the case with no network,
            // before the core threads are started again.
            PWCore.StopNetwork(Network);
            PWCore.StartThreads();
        }

        private void AddModuleWizardForm_HelpPressed(object sender, EventArgs e)
        {
            // A failure to open the manual is shown to the user instead of escaping the event
            // handler.
            try
            {
                PWApplication.ShowManual();
            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this, ex.Message);
            }
        }

        private void AddModuleWizardForm_LicenseClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Handled the same way as the manual, so a missing license viewer does not end the
            // wizard.
            try
            {
                PWApplication.ShowLicenseAgreement();
            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this, ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the components container when the form is disposed explicitly, then lets
            // the base form free its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Connects the wizard's Cancel, Finish, Help and License events and the Load and
        /// FormClosing events to this form's handlers. AutoScaleMode None keeps the fixed pixel
        /// positions that CreatePages gives the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AddModuleWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(742, 548);
            this.Name = "AddModuleWizardForm";
            this.Text = "{Add modules}";
            this.CancelPressed += new System.EventHandler(this.AddModuleWizardForm_CancelPressed);
            this.FinishPressed += new System.EventHandler(this.AddModuleWizardForm_FinishPressed);
            this.HelpPressed += new System.EventHandler(this.AddModuleWizardForm_HelpPressed);
            this.LicenseClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddModuleWizardForm_LicenseClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddModuleWizardForm_FormClosing);
            this.Load += new System.EventHandler(this.AddModuleWizardForm_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Assigned in CreatePages rather than here; Init navigates to two of them, and internal
        /// access lets other code in the assembly reach them.
        /// </summary>
        internal SelectNetworkPage pgSelectNetworkPage;
        internal EnterIDsPage pgEnterIDsPage;
        internal UnknownModulesPage pgUnknownModulesPage;
        internal ConfigureModulePage pgConfigureModulePage;
        internal ConfigureSedPage pgConfigureSedPage;
        internal ZenmeVio.Wizards.Pages.FinishPage pgFinishPage;

    }
}
