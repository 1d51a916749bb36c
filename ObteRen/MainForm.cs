/*
 * Runs an update wizard as one main window plus extra copies of the same window, one per
 * additional network, each extra copy on its own background thread with its own message loop. The
 * window built by the parameterless constructor becomes MainInstance and alone gets the welcome,
 * update-check, preparation and finish pages, while every window gets the per-network check,
 * update, activate and rebuild pages. Settings shared by all windows live in static
 * UpdateWizardData members, and per-window state (network, port, refreshed modules) lives in each
 * window's own WizardData. The main window subscribes to core events and routes module updates to
 * the window whose Network matches, and its timer polls Count to wait for the other windows before
 * reporting ready or closing. When Terminate is set, closing the main window closes the secondary
 * windows too.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI.Wizard.Controls;

namespace ObteRen
{
    public partial class MainForm : WizardForm
    {
        /// <summary>
        /// Set only by the parameterless constructor; comparing a window against it decides which
        /// pages it gets, which events it subscribes to and how it closes.
        /// </summary>
        public static MainForm MainInstance { get; private set; }
        /// <summary>
        /// Secondary windows, one per extra network, each running on its own thread. Additions and
        /// removals in FormClosing lock the list, but removals in Count and CloseAll do not.
        /// </summary>
        private static List<MainForm> _instances = new List<MainForm>();

        /// <summary>
        /// Counts secondary windows that are still visible and not finished, and prunes the list as
        /// it goes. A hidden window, or one whose properties throw when read, is removed. Example:
        /// with one hidden, one finished and one running window, the hidden one is dropped and 1 is
        /// returned; the finished one stays listed but is not counted.
        /// </summary>
        public static int Count
        {
            get
            {
                int cnt = 0;
                // Iterates a snapshot because removing items from _instances while enumerating it
                // directly would throw.
                List<MainForm> instances = new List<MainForm>(_instances);
                foreach (MainForm mf in instances)
                {
                    try
                    {
                        if (!mf.Visible)
                        {
                            _instances.Remove(mf);
                        }
                        else if (!mf.Finished)
                        {
                            cnt++;
                        }
                    }
                    catch
                    {
                        _instances.Remove(mf);
                    }
                }
                return cnt;
            }
        }

        /// <summary>
        /// Marks the window finished and closes it. The main window returns before reaching
        /// ExitApplication: with Terminate set it first closes every secondary window and itself,
        /// and in all cases it then moves to its last page. A secondary window closes itself and
        /// exits the application only if Terminate is set.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                Finished = true;
                if (this == MainInstance)
                {
                    if (Terminate)
                    {
                        MainForm.CloseAll();
                        this.Close();
                    }
                    // Without Terminate the main window stays open on the last page it added, the
                    // finish page, while other networks carry on.
                    ToLastPage();
                    return;
                }
                this.Close();
            }
            catch
            {
            }
            // Reached after a secondary window closes, or by the main window only when something
            // above threw.
            if (Terminate)
            {
                ExitApplication();
            }
        }

        /// <summary>
        /// Closing a window normally raises FormClosing, which removes it from _instances; the
        /// snapshot keeps that removal from breaking the loop. A window whose Close throws is
        /// dropped from the list here instead.
        /// </summary>
        public static void CloseAll()
        {
            List<MainForm> instances = new List<MainForm>(_instances);

            foreach (MainForm mf in instances)
            {
                try
                {
                    mf.Close();
                }
                catch
                {
                    _instances.Remove(mf);
                }
            }
        }

        /// <summary>
        /// Starts a background thread that builds and runs a secondary window for netw. Being a
        /// background thread, it does not keep the process alive on its own. The network is wrapped
        /// in a one-element array, the exact shape _parameterizedThread checks for.
        /// </summary>
        internal static void CreateThread(PWNetwork netw)
        {
            Thread t = new Thread(_parameterizedThread);
            t.IsBackground = true;
            t.Start(new object[] { netw });
            Thread.Sleep(100);
        }

        /// <summary>
        /// Thread entry point. Any argument other than a one-element object array, or a network
        /// whose Id is 0, ends the thread without creating a window. Application.Run blocks until
        /// the window closes, so each secondary window owns this thread's message loop.
        /// </summary>
        protected static void _parameterizedThread(object data)
        {
            if (!(data is object[]) || ((object[])data).Length != 1)
            {
                return;
            }
            PWNetwork netw = (PWNetwork)((object[])data)[0];
            if (netw.Id == 0)
            {
                return;
            }
            Thread.Sleep(500);

            Application.Run(new MainForm(netw));
        }

        #region private static properties
        /// <summary>
        /// These static properties forward to static UpdateWizardData members, so every window on
        /// every thread sees the same values, unlike the instance properties below, which read this
        /// window's own WizardData.
        /// </summary>
        static bool AutoRestartSource
        {
            get
            {
                return UpdateWizardData.AutoRestartSource;
            }
            set
            {
                UpdateWizardData.AutoRestartSource = value;
            }
        }
        static bool AutoRestartSourceAfterPreparation
        {
            get
            {
                return UpdateWizardData.AutoRestartSourceAfterPreparation;
            }
            set
            {
                UpdateWizardData.AutoRestartSourceAfterPreparation = value;
            }
        }
        static bool AutoUpdate
        {
            get
            {
                return UpdateWizardData.AutoUpdate;
            }
            set
            {
                UpdateWizardData.AutoUpdate = value;
            }
        }
        static bool AutoActivate
        {
            get
            {
                return UpdateWizardData.AutoActivate;
            }
            set
            {
                UpdateWizardData.AutoActivate = value;
            }
        }
        /// <summary>
        /// Read by CloseWindow to choose between closing just this window and shutting everything
        /// down; set by the finish and cancel handlers and by the window-check timer.
        /// </summary>
        static bool Terminate
        {
            get
            {
                return UpdateWizardData.Terminate;
            }
            set
            {
                UpdateWizardData.Terminate = value;
            }
        }
        static List<PWModule> _allupdatablemodules = new List<PWModule>();
        static List<PWModule> AllUpdatableModules
        {
            get
            {
                return UpdateWizardData.AllUpdatableModules;
            }
        }
        #endregion
        #region private properties
        /// <summary>
        /// Modules whose info was refreshed for this window's network; Util_onModuleInfoUpdate adds
        /// to it under a lock on the list itself.
        /// </summary>
        List<PWModule> RefreshedModules
        {
            get
            {
                // Both runtime constructors assign an UpdateWizardData, so this cast holds for any
                // window that got past construction.
                return ((UpdateWizardData)WizardData).RefreshedModules;
            }
        }
        string PortName
        {
            get
            {
                return ((UpdateWizardData)WizardData).PortName;
            }
            set
            {
                ((UpdateWizardData)WizardData).PortName = value;
            }
        }
        PWNetwork Network
        {
            get
            {
                return ((UpdateWizardData)WizardData).Network;
            }
            set
            {
                ((UpdateWizardData)WizardData).Network = value;
            }
        }
        List<PWModule> ModulesToUpdate
        {
            get
            {
                return ((UpdateWizardData)WizardData).ModulesToUpdate;
            }
        }
        #endregion

        /// <summary>
        /// Builds the main window. MainInstance is assigned first so that CreatePages sees this
        /// window as the main one and adds the main-only pages.
        /// </summary>
        public MainForm()
        {
            MainInstance = this;
            InitializeComponent();
            if (DesignMode)
            {
                return;
            }
            WizardData = new UpdateWizardData();

            Util.Init(this);
            // Shuts Util and PWCore down when the application exits.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            try
            {
                PWCore.Init(false, true);
            }
            catch (PWException pwex)
            {
                PWMessageBox.Show(null, pwex.Message);
                // The window has no handle yet, so it closes once it loads; pages are still
                // created afterwards.
                this.Load += delegate { this.Close(); };
            }
            CreatePages();
        }

        /// <summary>
        /// Builds a secondary window for one network. It leaves MainInstance untouched, so this
        /// window gets only the per-network pages. The window is registered in _instances only
        /// after its pages exist.
        /// </summary>
        public MainForm(PWNetwork netw)
        {
            InitializeComponent();
            WizardData = new UpdateWizardData();

            Network = netw;
            PortName = PWCore.GetPortName(netw);

            CreatePages();

            lock (_instances)
            {
                _instances.Add(this);
            }
        }
        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Util.Exit();
            PWCore.Exit();
        }

        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            // The version label is filled only on the first Init call.
            if (!firsttime)
            {
                return;
            }
            this.lbVersion.Text = PWSettings.ApplicationVersion;
        }

        internal Pages.WelcomePage pgWelcomePage = null;
        internal Pages.UpdateCheckPage pgUpdateCheckPage = null;
        internal Pages.PreparationPage pgPreparationPage = null;
        internal Pages.SedCheckPage pgSedCheckPage = null;
        internal Pages.FirmwareCheckPage pgFirmwareCheckPage = null;
        internal Pages.FirmwareUpdatePage pgFirmwareUpdatePage = null;
        internal Pages.FirmwareActivatePage pgFirmwareActivatePage = null;
        internal Pages.NetworkRebuildPage pgNetworkRebuildPage = null;
        internal Pages.FinishPage pgFinishPage = null;

        /// <summary>
        /// PageIndex comes from a running counter, so indexes stay contiguous whichever pages are
        /// included. Main window: Welcome 0, UpdateCheck 1, Preparation 2, SedCheck 3,
        /// FirmwareCheck 4, FirmwareUpdate 5, FirmwareActivate 6, NetworkRebuild 7, Finish 8.
        /// Secondary window: SedCheck 0 through NetworkRebuild 4, with the main-only page fields
        /// left null.
        /// </summary>
        private void CreatePages()
        {
            int pgIdx = 0;
            if (this == MainInstance)
            {
                this.pgWelcomePage = new Pages.WelcomePage();
                this.pgWelcomePage.IndicatorText = "{Welcome}";
                this.pgWelcomePage.Name = "WelcomePage";
                this.pgWelcomePage.PageIndex = pgIdx++;
                this.AddPage(this.pgWelcomePage);

                this.pgUpdateCheckPage = new Pages.UpdateCheckPage();
                this.pgUpdateCheckPage.IndicatorText = "{Update software}";
                this.pgUpdateCheckPage.Name = "UpdateCheckPage";
                this.pgUpdateCheckPage.PageIndex = pgIdx++;
                this.AddPage(this.pgUpdateCheckPage);

                this.pgPreparationPage = new Pages.PreparationPage();
                this.pgPreparationPage.IndicatorText = "{Preparation}";
                this.pgPreparationPage.Name = "PreparationPage";
                this.pgPreparationPage.PageIndex = pgIdx++;
                this.AddPage(this.pgPreparationPage);
            }

            this.pgSedCheckPage = new Pages.SedCheckPage();
            this.pgSedCheckPage.IndicatorText = "{Switches check}";
            this.pgSedCheckPage.Name = "SedCheckPage";
            this.pgSedCheckPage.PageIndex = pgIdx++;
            this.AddPage(this.pgSedCheckPage);

            this.pgFirmwareCheckPage = new Pages.FirmwareCheckPage();
            this.pgFirmwareCheckPage.IndicatorText = "{Modules check}";
            this.pgFirmwareCheckPage.Name = "FirmwareCheckPage";
            this.pgFirmwareCheckPage.PageIndex = pgIdx++;
            this.AddPage(this.pgFirmwareCheckPage);

            this.pgFirmwareUpdatePage = new Pages.FirmwareUpdatePage();
            this.pgFirmwareUpdatePage.IndicatorText = "{Update firmware}";
            this.pgFirmwareUpdatePage.Name = "FirmwareUpdatePage";
            this.pgFirmwareUpdatePage.PageIndex = pgIdx++;
            this.AddPage(this.pgFirmwareUpdatePage);

            this.pgFirmwareActivatePage = new Pages.FirmwareActivatePage();
            this.pgFirmwareActivatePage.IndicatorText = "{Activate firmware}";
            this.pgFirmwareActivatePage.Name = "FirmwareActivatePage";
            this.pgFirmwareActivatePage.PageIndex = pgIdx++;
            this.AddPage(this.pgFirmwareActivatePage);

            this.pgNetworkRebuildPage = new Pages.NetworkRebuildPage();
            this.pgNetworkRebuildPage.IndicatorText = "{Rebuild network}";
            this.pgNetworkRebuildPage.Name = "NetworkRebuildPage";
            this.pgNetworkRebuildPage.PageIndex = pgIdx++;
            this.AddPage(this.pgNetworkRebuildPage);

            if (this == MainInstance)
            {
                this.pgFinishPage = new Pages.FinishPage();
                this.pgFinishPage.IndicatorText = "{Finish}";
                this.pgFinishPage.Name = "FinishPage";
                this.pgFinishPage.PageIndex = pgIdx++;
                this.AddPage(this.pgFinishPage);
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Only the main window subscribes. The single static module-info handler therefore
            // serves every window, including the secondary ones.
            if (this == MainInstance)
            {
                SplashForm.Kill();

                PWCore.onIOActivity += new PWCore.IOActivityHandler(PWCore_onIOActivity);
                Valnelix.UI.Util.onModuleInfoUpdate += new Valnelix.UI.Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            }
            if (!PWSettings.MinimizeWindow)
            {
                this.BringToFront();
                this.Activate();
            }
        }

        /// <summary>
        /// Passes the core's activity counter to ShowActivity and returns its result to the core.
        /// </summary>
        private int PWCore_onIOActivity(int cntr)
        {
            return this.ShowActivity(cntr);
        }
        private void MainForm_FinishPressed(object sender, EventArgs e)
        {
            // On the main window, quitting while other windows are still running needs
            // confirmation; declining leaves everything open. Confirming sets Terminate, so
            // CloseWindow also closes the secondary windows.
            if (this == MainInstance)
            {
                if (Count > 0 && PWMessageBox.Show(this, "{Not all notworks have finished yet. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
                Terminate = true;
            }
            CloseWindow();
        }

        private void MainForm_CancelPressed(object sender, EventArgs e)
        {
            if (PWMessageBox.Show(this, "{Update not finished. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Only the Finish button stays enabled once the user confirms.
            Finished = true;
            EnabledNavigationButtons = NavigationButtons.Finish;

            // Terminate is set only when this is the main window and no other window is running.
            // Otherwise the main window stays on its last page, and the timer may close it later.
            if (Count == 0 && this == MainInstance)
            {
                Terminate = true;
            }

            CloseWindow();
            return;
        }

        /// <summary>
        /// Exceptions from Application.Exit are ignored.
        /// </summary>
        public static void ExitApplication()
        {
            try
            {
                Application.Exit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on whichever thread raises the event and routes the module by network: first to the
        /// main window, otherwise to every secondary window with a matching Network. The Contains
        /// check keeps each list free of duplicates, and locking the list serialises additions with
        /// any other code that locks it.
        /// </summary>
        private static void Util_onModuleInfoUpdate(PWModule mod)
        {
            if (mod.Network == MainInstance.Network)
            {
                lock (MainInstance.RefreshedModules)
                {
                    if (!MainInstance.RefreshedModules.Contains(mod))
                    {
                        MainInstance.RefreshedModules.Add(mod);
                    }
                }
            }
            else
            {
                lock (_instances)
                {
                    foreach (MainForm mf in _instances)
                    {
                        if (mod.Network == mf.Network)
                        {
                            lock (mf.RefreshedModules)
                            {
                                if (!mf.RefreshedModules.Contains(mod))
                                {
                                    mf.RefreshedModules.Add(mod);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The main window closes the whole core, while a secondary window closes only its own
            // network.
            if (this == MainInstance)
            {
                PWCore.Close();
            }
            else
            {
                PWCore.CloseNetwork(Network);
            }

            // Only direct children are checked, so a PWUserControl nested inside another control
            // does not get Exit here.
            foreach (Control ctl in this.Controls)
            {
                PWUserControl pwctl = ctl as PWUserControl;
                if (pwctl != null)
                {
                    pwctl.Exit(true);
                }
            }
            // For the main window this removal does nothing, since only secondary windows are ever
            // added.
            lock (_instances)
            {
                _instances.Remove(this);
            }
        }

        private void MainForm_LicenseClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PWApplication.ShowLicenseAgreement();
        }

        private void MainForm_HelpPressed(object sender, EventArgs e)
        {
            PWApplication.ShowUpdateManual();
        }

        /// <summary>
        /// The timer is stopped during the tick and restarted in finally, so polling continues even
        /// if the body throws. A secondary window returns before the try, so its timer stays
        /// stopped after its first tick. Example: a finished main window with two running windows
        /// shows that 2 are left; once Count reaches 0 it shows ready, and if either auto-restart
        /// flag is set it sets Terminate and closes everything.
        /// </summary>
        private void tmWindowCheck_Tick(object sender, EventArgs e)
        {
            tmWindowCheck.Stop();
            if (this != MainInstance)
            {
                return;
            }
            try
            {
                if (this.Finished)
                {
                    if (Count > 0)
                    {
                        MainInstance.Status = _F("{Waiting for other networks: {0} left.}", Count);
                    }
                    else
                    {
                        MainInstance.Status = _T("{Ready.}");
                        if (AutoRestartSourceAfterPreparation || AutoRestartSource)
                        {
                            Terminate = true;
                            CloseWindow();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                tmWindowCheck.Start();
            }
        }

        /// <summary>
        /// Each window with a running heartbeat reacts on its own. Stopping the timer first means
        /// the window is minimised and closed only once.
        /// </summary>
        private void tmHeartBeat_Tick(object sender, EventArgs e)
        {
            if (PWApplication.StopRequested)
            {
                tmHeartBeat.Stop();
                WindowState = FormWindowState.Minimized;
                this.Close();
            }
        }
    }
}
