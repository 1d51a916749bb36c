using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI.Wizard.Pages;
using Valnelix.Util;
using Util = Valnelix.UI.Util;

namespace ObteRen.Pages
{
    /// <summary>
    /// Wizard page that checks the connection and license, then downloads and runs software
    /// updates, then finds network modules and downloads their firmware. All steps are driven by
    /// tmStatus.
    /// </summary>
    public class UpdateCheckPage : UpdateWizardPage
    {
        private IContainer components;
        private PWRtfBox rtfConnaction;
        private PWStatusButton btConnection;
        private PWProgressBar pbConnection;
        private PWRtfBox rtfSource;
        private PWStatusButton btSource;
        private PWProgressBar pbSource;
        private PWRtfBox rtfModules;
        private PWStatusButton btModules;
        private PWProgressBar pbModules;
        private System.Windows.Forms.Timer tmStatus;
        /// <summary>
        /// Current step of the tick state machine. Only the values handled in tmStatus_Tick do
        /// anything; any other value only restarts the timer.
        /// </summary>
        private int _status;
        /// <summary>
        /// Index of the current file. It is pre-incremented by the download and install steps, so
        /// it is set to -1 before each list is walked.
        /// </summary>
        private int _filecount;
        /// <summary>
        /// Paths of downloaded .exe updates, run in order by the install step.
        /// </summary>
        private List<string> _exefiles = new List<string>();
        private HttpDownloadThread _downloader;
        private Process _updateproc;

        public UpdateCheckPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each show restarts the sequence at the connection check. Hiding the page only stops the
        /// timer.
        /// </summary>
        void UpdateCheckPage_OnShow(object sender, HandledEventArgs e)
        {
            _status = 0;
            if (!Visible) { tmStatus.Stop(); return; }
            
            // ZigBee threads are stopped before any portal or module checks begin.
            PWCore.StopZigBeeThreads();

            btConnection.Status = PWStatusButton.ButtonStatus.Blinking;
            btConnection.BlinkInterval = 400;
            btSource.Status = PWStatusButton.ButtonStatus.Idle;
            btSource.BlinkInterval = 400;
            btModules.Status = PWStatusButton.ButtonStatus.Idle;
            btModules.BlinkInterval = 400;
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Previous | WizardForm.NavigationButtons.Cancel;
            
            tmStatus.Start();
        }

        bool CheckSoftwareUpdate()
        {
            try
            {
                _filecount = 0;
                // With data sending disabled no update check is allowed and the application exits.
                if (PWSettings.DoNotSendData)
                {
                    pbSource.Percentage = 100;

                    PWMessageBox.Show(this, "{Send Data is disabled. Updates not allowed.}");
                    Application.Exit();
                    return false;
                }
                
                PWPortal.UploadData();
                PWEnum.UpdateType ret = PWPortal.CheckForSoftwareUpdate(null);
                switch (ret)
                {
                    case PWEnum.UpdateType.UpdateAvailable:
                        pbSource.Percentage = 100;
                        Wizard.Status = _F("{{0} Updates found...}", PWPortal.UpdateFiles.Count);
                        CheckReadme();
                        // The install prompt is skipped when a parent app is present or when
                        // AutoUpdate is set.
                        if (!PWApplication.HasParentApp && !AutoUpdate && PWMessageBox.Show(this, "{Update available. Install?}", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
                        {
                            Application.Exit();
                        }
                        btSource.Status = PWStatusButton.ButtonStatus.Ok;
                        // -1 so the pre-increment in the download step starts at file index 0.
                        _filecount = -1;
                        return true;
                    case PWEnum.UpdateType.NoUpdate:
                        pbSource.Percentage = 100;
                        // NoUpdate without an internet connection means the check could not reach
                        // the portal, so the application exits.
                        if (!PWPortal.HasInternetConnection)
                        {
                            PWMessageBox.Show(this, "{No internet. Check firewall.}");
                            Application.Exit();
                        }
                        break;
                }
                // A false result with status 10 skips the software download and goes straight to
                // the module check. This covers NoUpdate and any other result value.
                _status = 10;
            }
            catch (Exception ex)
            {
                pbSource.Percentage = 100;
                // Status 2 makes the timer restart the software check from its setup step. This
                // happens when the user picks Retry, because the caller leaves _status alone on a
                // false result.
                _status = 2;
                if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
                {
                    Application.Exit();
                }
            }
            pbSource.Percentage = 100;
            return false;
        }

        bool CheckFirmwareUpdate()
        {
            // Repeats the whole query and check on every error the user retries. The loop ends on
            // success, on no firmware, or on Cancel.
            while (true)
            {
                try
                {
                    _filecount = 0;

                    foreach (PWModule module in AllUpdatableModules)
                    {
                        // Module info is queried again when it may be stale: for a non-SED module,
                        // when first-seen is before the epoch constant, when last-seen is not
                        // after first-seen, or when the module was last seen more than 3600
                        // seconds ago.
                        if (!module.IsSED || module.FirstSeenDate < Constant.VALNELIX_EPOCH || module.LastSeenDate <= module.FirstSeenDate || module.LastSeenSeconds > 3600)
                            PWCore.QueryInfoWait(module, 3, 1);
                    }

                    PWEnum.UpdateType ret = PWPortal.CheckForFirmwareUpdate(AllUpdatableModules, false);

                    switch (ret)
                    {
                        case PWEnum.UpdateType.FirmwareAvailable:
                            pbModules.Percentage = 100;
                            Wizard.Status = _F("{New firmware found...}", PWPortal.UpdateFiles.Count);

                            CheckReadme();

                            if (!PWApplication.HasParentApp && !AutoUpdate && PWMessageBox.Show(this, "{New firmware available. Install?}", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
                            {
                                Application.Exit();
                            }
                            btModules.Status = PWStatusButton.ButtonStatus.Ok;
                            _filecount = -1;
                            return true;
                        default:
                            pbModules.Percentage = 100;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), 
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
                    {
                        Application.Exit();
                        return false;
                    }
                    // Resets the module bar for the retry attempt.
                    pbModules.Percentage = 0;                    
                    continue;
                }

                break;
            }
            return false;
        }

        bool CheckReadme()
        {
            int i = PWPortal.GetReadMeIndex();
            string msg = ((PWPortal.AvailableUpdateType == PWEnum.UpdateType.UpdateAvailable) 
                ? "{Source update available. Read Information?}" : "{Firmware update available. Read Information?}");

            // No readme is offered to a parent app, when the portal has no readme entry (negative
            // index), or when the user declines. The prompt defaults to No.
            if (PWApplication.HasParentApp || i < 0 || 
                PWMessageBox.Show(this, msg, MessageBoxButtons.YesNo, MessageBoxIcon.Information, 0, DialogResult.No) != DialogResult.Yes) return false;
                                    
            while (true)
            {
                try
                {
                    string filename = PWSettings.GetTempFileName("readme.rtf");

                    PWPortal.DownloadFile(PWPortal.GetFileUrl(i), filename);
                    // The readme opens in its associated program. The wizard is sent back and the
                    // UI thread blocks for 5 seconds so that window can come to the front.
                    if (Process.Start(filename) != null)
                    {
                        //wait 5 seconds
                        ParentForm.SendToBack();
                        Thread.Sleep(5 * 1000);
                    }
                }
                catch (Exception ex)
                {
                    // A download or open failure can be retried. Cancel returns false without
                    // showing the readme.
                    if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                        continue;

                    return false;
                }

                break;
            }
            return true;
        }

        /// <summary>
        /// Runs the page as a state machine keyed by _status. Each tick performs at most one step
        /// and either advances _status or leaves it, which makes the next tick repeat the step.
        /// Ticks are ignored while the page is hidden or a modal message box is open.
        /// </summary>
        void tmStatus_Tick(object sender, EventArgs e)
        {
            if (!Visible || PWMessageBox.IsShowingModal) return;

            // The timer is stopped for the whole tick and restarted at the end, so a slow call or
            // modal box inside a step cannot cause the same step to re-enter. Paths that return
            // early leave the timer stopped for good.
            tmStatus.Stop();
            string filename;

            switch (_status)
            {
                case 0: //Check Internet connection
                    Wizard.Status = "{Checking internet connection...}";
                    pbConnection.Start(0, 200, 10);
                    _status++;
                    break;
                case 1: //Check license
                    try
                    {
                        Wizard.Status = "{Checking license...}";
                        PWPortal.CheckLicense(true);

                        _status++;
                    }
                    catch (Exception ex)
                    {
                        // _status stays at 1 on failure, so after Retry the next tick repeats the
                        // license check.
                        btConnection.Status = PWStatusButton.ButtonStatus.Error;
                        btConnection.BlinkInterval = 400;
                        pbConnection.Percentage = 100;
                        if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
                        {
                            Application.Exit();
                        }
                    }
                    break;
                case 2: //Start software update check
                    Wizard.Status = "{Checking for software updates...}";

                    btConnection.Status = PWStatusButton.ButtonStatus.Ok;
                    pbConnection.Percentage = 100;

                    pbSource.Start(0, 200, 10);
                    btSource.Status = PWStatusButton.ButtonStatus.Blinking;
                    btSource.BlinkInterval = 400;
                    // Status 3 has no step; the software check is status 4.
                    _status = 4;
                    break;
                case 4: //Check software update
                    if (CheckSoftwareUpdate())
                    {
                        // Forces 100% so the download step's "previous download finished" test
                        // passes on its first tick and fetches the first file.
                        pbSource.Percentage = 100;
                        _downloader = new HttpDownloadThread(pbSource);                        
                        _status++;
                    }
                    break;
                case 5: //Download software files
                    // A new file is fetched only when the progress bar is full and the downloader
                    // thread has ended, so downloads run one at a time.
                    if (pbSource.Percentage >= 100 && !_downloader.IsAlive)
                    {
                        pbSource.Percentage = 0;
                        _filecount++;
                        string type = PWPortal.GetFileType(_filecount);
                        string ret = "";
                        switch (type)
                        {
                            // An empty file type marks the end of the update list and moves on to
                            // installing.
                            case "":
                                _status++;
                                break;
                            default:
                                ret = PWSettings.GetTempFileName(PWPortal.GetFileName(_filecount));
                                break;
                        }
                        if (ret.Length > 0)
                        {
                            Wizard.Status = _F("{Downloading {0} of {1}...}", _filecount + 1, PWPortal.UpdateFiles.Count);
                            _downloader.Download(PWPortal.GetFileUrl(_filecount), ret);

                            // Only .exe downloads are run in the install step. Other files are
                            // downloaded but not executed.
                            if (ret.EndsWith(".exe"))
                            {
                                _exefiles.Add(ret);
                            }
                        }
                    }
                    break;
                case 6: //Update
                    // -1 so the pre-increment in the next step starts at executable index 0.
                    _filecount = -1;
                    _updateproc = null;
                    if (_exefiles.Count > 0)
                    {
                        Wizard.Status = _F("{Creating database backup...}", _filecount + 1, _exefiles.Count);
                        
                        try
                        {
                            // The core is closed before the database file is backed up. Nothing
                            // reopens it in this page before the updaters run.
                            PWCore.Close();

                            PWBackup.SaveBackup(PWSettings.DatabasePath, PWApplication.Paths.ApplicationDocumentPath.FullName + "\\" + PWBackup.CreateFilename());
                            _status++;
                        }
                        catch (Exception ex)
                        {
                            Wizard.Status = _F("{Backup failed...}", _filecount + 1, _exefiles.Count);

                            // Retry leaves _status unchanged, so the next tick repeats the backup.
                            // Ignore continues without one.
                            switch (PWMessageBox.Show(this, _F("{Backup error. Continue?\nThe error was:\n{0}}", ex.Message), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error))
                            {
                                case DialogResult.Abort:
                                    Application.Exit();
                                    break;
                                case DialogResult.Ignore:
                                    _status++;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        _status = 10;
                    }
                    break;
                case 7: //Next update
                    // Each executable starts only after the previous one has exited, so the
                    // updaters never run at the same time.
                    if (_updateproc == null || _updateproc.HasExited)
                    {
                        if (++_filecount >= _exefiles.Count)
                        {
                            _status = 10;
                        }
                        else
                        {
                            PWApplication.CancelParentApp();

                            Wizard.Status = _F("{Executing update {0} of {1}...}", _filecount + 1, _exefiles.Count);
                            _updateproc = PWApplication.StartProgram(new FileInfo(_exefiles[_filecount]), PWSettings.DatabasePath, PWSettings.ApplicationPath);
                            Exception lastErr = PWApplication.LastProcessError;
                            if (lastErr != null)
                            {
                                MessageBox.Show(null, "Error starting update: " + lastErr.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            // After launching the last executable the application exits without
                            // waiting for that process.
                            if (_filecount == _exefiles.Count - 1)
                            {
                                Application.Exit();
                            }
                        }
                    }
                    break;
                case 10: //Prepare module check
                    btSource.Status = PWStatusButton.ButtonStatus.Ok;
                    Wizard.Status = "{Searching for MC...}";
                    // Port scanning skips NCs; networks reached through an NC are picked up by
                    // CheckNetworkThread below.
                    ScanPortsThread.SkipNC = true;
                    ScanPortsThread.StartThread(PWSettings.ComPortNames);
                    pbModules.Start(0, 300, 1);
                    btModules.Status = PWStatusButton.ButtonStatus.Blinking;
                    btModules.BlinkInterval = 400;
                    _status++;
                    break;
                case 11: //Check modules
                    if (!ScanPortsThread.IsRunning)
                    {
                        if (ScanPortsThread.MCCount == 0)
                        {
                            //Probably using NC
                            if (CheckNetworkThread.IsRunning)
                            {
                                //Found network, wait for end thread
                                if (PWCore.OpenNetworks.Count > 0)
                                {
                                    //Need to add found networks manualy
                                    ScanPortsThread.FoundMCs.AddRange(PWCore.OpenNetworks);
                                    PWCore.StopThreads();

                                    tmStatus.Interval = 1000;
                                }
                                else
                                {
                                    //No network found
                                    tmStatus.Interval = 1000;
                                    _status = 10;
                                }
                            }
                            else
                            {
                                if (!ScanPortsThread.IsRunning)
                                {
                                    //Search for network
                                    if (PWSettings.ComPortNames.Count > 0)
                                    {
                                        //search again
                                        _status = 10;
                                    }
                                    else
                                    {
                                        CheckNetworkThread.StartThread(false);
                                        tmStatus.Interval = 30000; //30 seconds
                                    }
                                }
                            }
                        }
                        else
                        {
                            btSource.Status = PWStatusButton.ButtonStatus.Ok;
                            Wizard.Status = "{Waiting for NC to come online...}";
                            foreach (PWNetwork nw in PWCore.OpenNetworks)
                            {
                                // Only networks whose stack is up get a wait thread. StackWasUp
                                // records this for the offline prompt in the module collection
                                // step.
                                if (PWCore.IsStackUp(nw))
                                {
                                    nw.StackWasUp = true;
                                    WaitForNCOnlineThread.StartThread(nw);
                                }
                            }

                            pbModules.Start(0, 200, 2);
                            btModules.Status = PWStatusButton.ButtonStatus.Blinking;
                            btModules.BlinkInterval = 400;
                            _status = 13;
                            tmStatus.Interval = 2000; //two seconds
                        }
                    }
                    break;
                case 13: //check modules
                    if (WaitForNCOnlineThread.IsAnyRunning)
                    {
                        // Restarts the bar each time it fills, so it keeps moving for as long as
                        // the wait threads run.
                        if (pbModules.Percentage == 100)
                        {
                            pbModules.Start(0, 200, 2);
                        }
                    }
                    else
                    {
                        tmStatus.Interval = 1000;
                        Wizard.Status = "{Checking network...}";

                        InventoryScanThread.ClearFoundModules();
                        foreach (PWNetwork nw in PWCore.OpenNetworks)
                        {
                            // Inventory scans run only on networks whose NC came online. Offline
                            // networks are handled after the scans.
                            if (nw.NC.Online)
                            {
                                InventoryScanThread.StartThread(nw);
                            }
                        }
                        pbModules.Start(0, 300, 1);

                        tmStatus.Interval = 1000; // 1 second 
                        _status++;
                    }
                    break;
                case 14: //Check modules
                    if (!InventoryScanThread.IsAnyRunning)
                    {
                        tmStatus.Interval = 1000; // 1 second 
                        
                        AllUpdatableModules.AddRange(InventoryScanThread.AllFoundModules);

                        foreach (PWNetwork nw in PWCore.OpenNetworks)
                        {
                            if (!nw.NC.Online)
                            {
                                // An NC that had its stack up but is now offline needs user
                                // consent. Its last known module list is then used. For other
                                // offline networks only the MC is checked.
                                if (nw.StackWasUp)
                                {
                                    if (PWMessageBox.Show(this, _F("{NC {0} of network {1} not online.\nContinue?}", nw.NC.Name, nw.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                                    {
                                        _status = 10; //stop
                                        MainForm.ExitApplication();
                                        // Returns before the timer restart, so no further steps
                                        // run while the application exits.
                                        return;
                                    }
                                    AllUpdatableModules.AddRange(nw.Modules);
                                }
                                else
                                {
                                    AllUpdatableModules.Add(nw.MC);
                                }
                            }
                        }

                        Wizard.Status = "{Checking for firmware updates...}";

                        if (CheckFirmwareUpdate())
                        {
                            //Download files
                            pbModules.Percentage = 100;
                            _filecount = -1;
                            _downloader = new HttpDownloadThread(pbModules);
                            _status++;
                        }
                        else
                        {
                            PWMessageBox.Show(this, "{No updates. Closing wizard.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            _status = 10;
                            MainForm.ExitApplication();
                            return;
                        }
                    }
                    break;
                case 15: //Download firmware files
                    // Same one-at-a-time rule as the software download step. Skipped entries do
                    // not reset the bar, so the next tick moves straight on to the next entry.
                    if (pbModules.Percentage >= 100 && !_downloader.IsAlive)
                    {
                        _filecount++;
                        filename = PWPortal.GetFirmwareName(_filecount);
                        // An empty firmware name ends the list and jumps to the finished step.
                        if (filename.Length == 0)
                        {
                            _status = 20;
                        }
                        else
                        {
                            // Readme entries and entries with a negative firmware type are skipped
                            // without downloading, but still use up an index.
                            if (!filename.ToLower().Contains("readme."))
                            {
                                filename = PWSettings.GetTempFileName(filename);

                                int id = PWPortal.GetFirmwareType(_filecount);
                                if (id >= 0)
                                {
                                    Wizard.Status = _F("{Downloading {0} of {1}...}", _filecount + 1, PWPortal.UpdateFiles.Count);
                                    pbModules.Percentage = 0;
                                    _downloader.Download(PWPortal.GetFirmwareUrl(_filecount), filename);

                                    string t = PWPortal.GetHardwareType(_filecount);
                                    // Only the first file per hardware type is recorded; later
                                    // files of the same type still download but are not mapped.
                                    if (!PWPortal.FirmwareFiles.ContainsKey(t))
                                    {
                                        PWPortal.FirmwareFiles.Add(t, filename);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 20: //Finished
                    // Next is enabled only here. Until then the page allows just Previous and
                    // Cancel.
                    Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Next | WizardForm.NavigationButtons.Cancel;
                    Wizard.Status = "{Ready.}";
                    Wizard.ToNextPage();
                    break;
            }

            tmStatus.Start();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateCheckPage));
            this.rtfConnaction = new Valnelix.UI.Controls.PWRtfBox();
            this.btConnection = new Valnelix.UI.Controls.PWStatusButton();
            this.pbConnection = new Valnelix.UI.Controls.PWProgressBar();
            this.rtfSource = new Valnelix.UI.Controls.PWRtfBox();
            this.btSource = new Valnelix.UI.Controls.PWStatusButton();
            this.pbSource = new Valnelix.UI.Controls.PWProgressBar();
            this.rtfModules = new Valnelix.UI.Controls.PWRtfBox();
            this.btModules = new Valnelix.UI.Controls.PWStatusButton();
            this.pbModules = new Valnelix.UI.Controls.PWProgressBar();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // rtfConnaction
            // 
            this.rtfConnaction.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("rtfConnaction.BackgroundImage")));
            this.rtfConnaction.Location = new System.Drawing.Point(7, 3);
            this.rtfConnaction.Name = "rtfConnaction";
            this.rtfConnaction.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part I: Internet connection required\\}\\par\r\n}\r\n";
            this.rtfConnaction.Size = new System.Drawing.Size(336, 57);
            this.rtfConnaction.TabIndex = 17;
            // 
            // btConnection
            // 
            this.btConnection.BackColor = System.Drawing.Color.Transparent;
            this.btConnection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btConnection.BackgroundImage")));
            this.btConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btConnection.BlinkInterval = 100;
            this.btConnection.Font = Valnelix.UI.Util.Font;
            this.btConnection.ForeColor = System.Drawing.Color.Black;
            this.btConnection.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btConnection.Location = new System.Drawing.Point(351, 3);
            this.btConnection.Margin = new System.Windows.Forms.Padding(0);
            this.btConnection.Name = "btConnection";
            this.btConnection.Size = new System.Drawing.Size(140, 70);
            this.btConnection.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btConnection.StatusImage = ((System.Drawing.Image)(resources.GetObject("btConnection.StatusImage")));
            this.btConnection.StatusLocation = new System.Drawing.Point(5, 38);
            this.btConnection.StatusSize = 0;
            this.btConnection.TabIndex = 16;
            this.btConnection.TextLeft = 30;
            this.btConnection.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btConnection.TextTop = -20;
            this.btConnection.Title = "";
            // 
            // pbConnection
            // 
            this.pbConnection.AutoProgress = false;
            this.pbConnection.BackColor = System.Drawing.Color.Transparent;
            this.pbConnection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbConnection.BackgroundImage")));
            this.pbConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbConnection.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbConnection.Interval = 0;
            this.pbConnection.Location = new System.Drawing.Point(7, 66);
            this.pbConnection.Name = "pbConnection";
            this.pbConnection.Percentage = 0;
            this.pbConnection.Size = new System.Drawing.Size(336, 12);
            this.pbConnection.Steps = 0;
            this.pbConnection.TabIndex = 18;
            // 
            // rtfSource
            // 
            this.rtfSource.Location = new System.Drawing.Point(7, 84);
            this.rtfSource.Name = "rtfSource";
            this.rtfSource.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part II: Latest Source required\\}\\par\r\n}\r\n";
            this.rtfSource.Size = new System.Drawing.Size(336, 63);
            this.rtfSource.TabIndex = 22;
            // 
            // btSource
            // 
            this.btSource.BackColor = System.Drawing.Color.Transparent;
            this.btSource.BackgroundImage = global::Images.framed_source;
            this.btSource.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btSource.BlinkInterval = 100;
            this.btSource.Font = Valnelix.UI.Util.Font;
            this.btSource.ForeColor = System.Drawing.Color.Black;
            this.btSource.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSource.Location = new System.Drawing.Point(351, 84);
            this.btSource.Margin = new System.Windows.Forms.Padding(0);
            this.btSource.Name = "btSource";
            this.btSource.Size = new System.Drawing.Size(140, 70);
            this.btSource.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btSource.StatusImage = ((System.Drawing.Image)(resources.GetObject("btSource.StatusImage")));
            this.btSource.StatusLocation = new System.Drawing.Point(5, 38);
            this.btSource.StatusSize = 0;
            this.btSource.TabIndex = 21;
            this.btSource.TextLeft = 30;
            this.btSource.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSource.TextTop = -20;
            this.btSource.Title = "";
            // 
            // pbSource
            // 
            this.pbSource.AutoProgress = false;
            this.pbSource.BackColor = System.Drawing.Color.Transparent;
            this.pbSource.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbSource.BackgroundImage")));
            this.pbSource.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbSource.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbSource.Interval = 0;
            this.pbSource.Location = new System.Drawing.Point(7, 157);
            this.pbSource.Name = "pbSource";
            this.pbSource.Percentage = 0;
            this.pbSource.Size = new System.Drawing.Size(336, 12);
            this.pbSource.Steps = 0;
            this.pbSource.TabIndex = 23;
            // 
            // rtfModules
            // 
            this.rtfModules.Location = new System.Drawing.Point(7, 175);
            this.rtfModules.Name = "rtfModules";
            this.rtfModules.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part III: Check Valnelix network.\\}\\par\r\n}\r\n";
            this.rtfModules.Size = new System.Drawing.Size(336, 67);
            this.rtfModules.TabIndex = 25;
            // 
            // btModules
            // 
            this.btModules.BackColor = System.Drawing.Color.Transparent;
            this.btModules.BackgroundImage = global::Images.framed_circle_trio_140;
            this.btModules.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btModules.BlinkInterval = 100;
            this.btModules.Font = Valnelix.UI.Util.Font;
            this.btModules.ForeColor = System.Drawing.Color.Black;
            this.btModules.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btModules.Location = new System.Drawing.Point(351, 175);
            this.btModules.Margin = new System.Windows.Forms.Padding(0);
            this.btModules.Name = "btModules";
            this.btModules.Size = new System.Drawing.Size(140, 70);
            this.btModules.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btModules.StatusImage = ((System.Drawing.Image)(resources.GetObject("btModules.StatusImage")));
            this.btModules.StatusLocation = new System.Drawing.Point(5, 38);
            this.btModules.StatusSize = 0;
            this.btModules.TabIndex = 24;
            this.btModules.TextLeft = 30;
            this.btModules.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btModules.TextTop = -20;
            this.btModules.Title = "";
            // 
            // pbModules
            // 
            this.pbModules.AutoProgress = false;
            this.pbModules.BackColor = System.Drawing.Color.Transparent;
            this.pbModules.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbModules.BackgroundImage")));
            this.pbModules.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbModules.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbModules.Interval = 0;
            this.pbModules.Location = new System.Drawing.Point(7, 248);
            this.pbModules.Name = "pbModules";
            this.pbModules.Percentage = 0;
            this.pbModules.Size = new System.Drawing.Size(336, 12);
            this.pbModules.Steps = 0;
            this.pbModules.TabIndex = 26;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // UpdateCheckPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pbModules);
            this.Controls.Add(this.rtfModules);
            this.Controls.Add(this.btModules);
            this.Controls.Add(this.pbSource);
            this.Controls.Add(this.rtfSource);
            this.Controls.Add(this.btSource);
            this.Controls.Add(this.pbConnection);
            this.Controls.Add(this.rtfConnaction);
            this.Controls.Add(this.btConnection);
            this.Name = "UpdateCheckPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.UpdateCheckPage_OnShow);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
