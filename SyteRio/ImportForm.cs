/*
 * Merges one or more backup files into a single working database and saves the result as a new
 * backup. A chosen backup is restored into a temporary database, opened to count what it holds,
 * and closed again. The first Import adopts that temporary file as the working database, or New
 * creates an empty one. Each later Add runs ImportThread on a background thread, which exports the
 * chosen database and imports it into the working one with the options set on the form. Progress
 * from the backup, zip, export and import routines is written into a locked StringBuilder, and a
 * 50 ms timer copies it into the log box on the UI thread. All database access goes through the
 * static PWCore and PWSettings.DatabasePath, so every step closes the open database and sets the
 * path before calling InitDatabase.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.Util;

namespace SyteRio
{
    /// <summary>
    /// Popup form whose buttons drive the select, import/add and save steps, keeping the working
    /// and last checked database paths between clicks.
    /// </summary>
    public class ImportForm : Valnelix.UI.Forms.PWPopupFrm
    {
        /// <summary>
        /// Holds the most recently constructed form.
        /// </summary>
        static ImportForm Instance;
        /// <summary>
        /// Shared log text written from both the UI thread and the import thread; every access
        /// locks on it, and tmLog_Tick copies it into tbLog.
        /// </summary>
        StringBuilder _logbuf = new StringBuilder();
        Thread _uiThread;
        /// <summary>
        /// _length, _progress and _pct hold the last values reported by a progress callback;
        /// btSave_Click polls _length and _pct to learn when the backup has finished.
        /// </summary>
        int _length;
        int _progress;
        int _pct;
        bool _stop;
        /// <summary>
        /// Set under the lock whenever the buffer changes and cleared by tmLog_Tick, so the box is
        /// rewritten only after a change.
        /// </summary>
        bool _logUpdated;
        /// <summary>
        /// Database that backups are merged into; null until Import adopts a checked backup or New
        /// creates an empty file, and it decides whether btImport acts as Import or Add.
        /// </summary>
        string _workDatabase;
        /// <summary>
        /// Temporary database restored from the last backup that passed the check in
        /// SelectBackupFile; null while no valid selection exists.
        /// </summary>
        string _lastSelectedDatabase;
        /// <summary>
        /// Exception caught by ImportThread during its last run, or null if that run finished.
        /// </summary>
        Exception _importex;
        /// <summary>
        /// Worker started by btImport_Click for an Add.
        /// </summary>
        Thread _importThread;

        /// <summary>
        /// Records the instance, builds the controls, applies the shared UI setup and icon, and
        /// starts the log timer.
        /// </summary>
        public ImportForm()
        {
            Instance = this;

            InitializeComponent();

            Valnelix.UI.Util.Init(this);

            Icon = Calberix.calberix;

            // Closes any open database so the form starts with none attached.
            PWCore.Close();

            // The timer runs for the form's whole life; tmLog_Tick only pauses and restarts it.
            tmLog.Start();

            _uiThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Closes the splash screen, brings this form forward and hooks the static progress events.
        /// </summary>
        private void ImportForm_Load(object sender, EventArgs e)
        {
            SplashForm.Kill();

            BringToFront();
            Activate();

            // Import stays off until a backup has been selected and checked.
            btImport.Enabled = false;

            // Both progress sources feed the same fields and the same rewritten log line.
            Valnelix.Core.PWBackup.onProgress += PWBackup_onProgress;
            Valnelix.Util.PWZip.onProgress += PWZip_onProgress;

            WriteLogLn("Select a backup to start with or click on 'New'.");
        }
        
        /// <summary>
        /// Zip progress handler; it takes progress before length, the reverse of
        /// PWBackup_onProgress, and cannot ask for a stop.
        /// </summary>
        void PWZip_onProgress(int progress, int length, int pct)
        {
            _progress = progress;
            _length = length;
            _pct = pct;

            RewriteLogLn("{0}%...", pct);
        }

        /// <summary>
        /// Backup, export and import progress handler; ImportThread also passes it directly to
        /// PWValnelix.Export and Import, so there it runs on the worker thread.
        /// </summary>
        bool PWBackup_onProgress(int length, int progress, int pct)
        {
            _progress = progress;
            _length = length;
            _pct = pct;

            // Rewrites the last log line, so reports of 40 then 50 leave only '50%...' on that
            // line.
            RewriteLogLn("{0}%...", pct);

            // Returning false asks the backup routine to stop, driven by _stop.
            return !_stop;
        }

        /// <summary>
        /// Pumps pending window messages and pauses briefly. Any error from the pump is ignored.
        /// </summary>
        public static void ProcessEvents()
        {
            try
            {
                // Leave this in since without it the log won't update.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(2);
            }
            catch { }
        }

        /// <summary>
        /// The format runs before the guarded overload is called, so a format error here reaches
        /// the caller.
        /// </summary>
        public void WriteLog(string msg, params object[] args)
        {
            WriteLog(String.Format(msg, args));
        }

        public void WriteLogLn(string msg, params object[] args)
        {
            WriteLogLn(String.Format(msg, args));
        }

        /// <summary>
        /// Appends text without a line break under the lock, then pumps messages so the timer can
        /// show it; any error is swallowed.
        /// </summary>
        public void WriteLog(string msg)
        {
            try
            {
                lock (_logbuf)
                {
                    // Trims the log once it passes 20000 characters. Whole lines are removed from
                    // the front until it fits. A single remaining line with no newline stops the
                    // trimming, even if it is still too long.
                    if (_logbuf.Length > 20000)
                    {
                        string buf = _logbuf.ToString();
                        while (buf.Length > 20000)
                        {
                            int nl = buf.IndexOf("\n");
                            if (nl < 0)
                                break;
                            // For example, a 20050-character buffer whose first line is 80
                            // characters loses that line and keeps 19970, which ends the loop.
                            buf = buf.Substring(nl + 1);
                        }
                        _logbuf.Clear().Append(buf);
                    }
                    // msg is appended after the trim, so the buffer can end a little over 20000
                    // characters.
                    _logbuf.Append(msg);

                    _logUpdated = true;

                }

                ProcessEvents();
            }
            catch (Exception)
            { }
        }

        public void WriteLogLn(string msg)
        {
            // CRLF is used so the multiline text box shows line breaks.
            WriteLog(msg + "\r\n");
        }

        /// <summary>
        /// The new text gets no line break, so a following WriteLogLn continues on the same line;
        /// this is why ImportThread writes an empty line after each step that reports progress.
        /// </summary>
        public void RewriteLogLn(string msg, params object[] args)
        {
            try
            {
                // Formatting runs before the lock, so a format error lands in the catch without
                // touching the buffer.
                string buf2 = String.Format(msg, args);

                lock (_logbuf)
                {
                    string buf = _logbuf.ToString();
                    int n = buf.LastIndexOf("\n");
                    // Drops everything after the last newline so a progress line overwrites
                    // itself. For example, "Adding...\n40%..." becomes "Adding...\n50%...". If
                    // there is no newline, n is -1 and the whole buffer is replaced.
                    _logbuf.Length = n + 1;
                    _logbuf.Append(buf2);

                    _logUpdated = true;
                }

                ProcessEvents();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Copies the buffer into tbLog on the UI thread, which lets the import thread log without
        /// touching the control.
        /// </summary>
        private void tmLog_Tick(object sender, EventArgs e)
        {
            // Stops the timer while the box is refreshed. DoEvents elsewhere could otherwise run
            // another tick in the middle of this one.
            tmLog.Stop();

            try
            {
                if (_logUpdated)
                {
                    lock (_logbuf)
                    {
                        tbLog.Text = _logbuf.ToString();

                        // Puts the caret at the end so the box scrolls to the newest line.
                        tbLog.Select(_logbuf.Length, 0);
                        tbLog.ScrollToCaret();

                        _logUpdated = false;
                    }
                }
            }
            catch
            {
            }

            // Restarted even after an error, since the catch swallows it.
            tmLog.Start();
        }

        /// <summary>
        /// Returns the chosen backup path, or null if the dialog is cancelled or a PWException
        /// occurs while restoring or opening the backup.
        /// </summary>
        private string SelectBackupFile(string title)
        {
            PWBackup.Init();

            ifDlg.Title = _T(title);
            ifDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
            // The filter has the form 'description|*extension', offering only backup files.
            ifDlg.Filter = String.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
            if (ifDlg.ShowDialog() != DialogResult.OK)
                return null;

            WriteLogLn("");
            WriteLogLn("Checking backup file '{0}'...", ifDlg.FileName);

            string filename = ifDlg.FileName;

            tbImportFile.Text = filename;

            // The open database is closed before the settings are pointed at the temporary file.
            PWCore.Close();

            // Cleared first and set only after the backup opened and was counted, so Import never
            // picks up a file that failed the check.
            _lastSelectedDatabase = null;

            // The tick count gives each selection its own temporary database file.
            string tempdb = PWApplication.Paths.TempPath + "temp" + DateTime.Now.Ticks + ".mdb";

            // Only PWException is caught; any other exception leaves this method with the finally
            // still closing the database and _lastSelectedDatabase still null.
            try
            { 
                // Removes any file of the same name before the restore writes to it.
                PWFile.Delete(tempdb);
                PWBackup.RestoreBackup(filename, tempdb);

                // The restored file becomes the current path so InitDatabase opens it; the setting
                // keeps pointing here after the finally closes it.
                PWSettings.DatabasePath = tempdb;

                PWCore.InitDatabase();

                // InitDatabase upgrades older files, so the two versions can differ.
                WriteLogLn("Database upgraded from {0} to {1}.", PWCore.OriginalDatabaseVersion, PWCore.DatabaseVersion);

                WriteLogLn("Found {0} networks.", PWNetwork.List.Count);
                foreach (PWNetwork network in PWNetwork.List)
                    WriteLogLn("{0} {1}-{2}: {3} Modules", network.Name, network.MC.MACAddress, network.NC.MACAddress, network.Modules.Count);

                WriteLogLn("Found {0} modules.", PWModule.List.Count);
                WriteLogLn("Found {0} appliances.", PWAppliance.List.Count);
                WriteLogLn("Found {0} groups.", PWGroup.List.Count);
                WriteLogLn("Found {0} rooms.", PWRoom.List.Count);

                // Recorded only on success; the hint depends on whether a working database already
                // exists.
                _lastSelectedDatabase = tempdb;
                if (_workDatabase == null)
                    WriteLogLn("Click on 'Import' to open this database.");
                else
                    WriteLogLn("Click on 'Add' to add this database.");

                return filename;
            }
            catch (PWException e) 
            {
                WriteLogLn("Error on validating backup file: {0}", e.Message);
                return null;
            }
            finally
            {
                // Closes the database so the file is not held open. The temporary file is kept
                // because Import and Add read it later.
                PWCore.Close();
                // Leaves the temporary database intact..
            } 
        }
      
        /// <summary>
        /// Both buttons are off while the dialog and the check run, which matters because WriteLog
        /// pumps messages during the check.
        /// </summary>
        void btSelectImportFile_Click(object sender, System.EventArgs e)
        {
            btImport.Enabled = false;
            btSelectImportFile.Enabled = false;

            // The Import button stays disabled unless a backup passed the check.
            string filename = SelectBackupFile("{Select backup file}");
            // Empty on failure, replacing the name SelectBackupFile already put there.
            tbImportFile.Text = filename ?? "";

            btImport.Enabled = filename != null;
            btSelectImportFile.Enabled = true;
        }

        /// <summary>
        /// Acts as Import while no working database exists and as Add afterwards.
        /// </summary>
        private void btImport_Click(object sender, System.EventArgs e)
        {
            btSelectImportFile.Enabled = false;

            // First time?
            if (_workDatabase == null)
            {
                // The first import adopts the checked temporary database as the working copy
                // without copying it. Later backups are merged into this file.
                _workDatabase = _lastSelectedDatabase;

                WriteLogLn("Database imported.");
                WriteLogLn("Note: After saving the new database will use the license and settings of this database.\r\n");
                WriteLogLn("Now select a backup file to add to this database.");

                // The next click takes the Add branch since _workDatabase is now set. The UUID
                // default below compares version strings as text, so with year-month-day versions
                // '2010-12-01' sorts before '2011-06-02' and checks the box.
                btImport.Title = _T("{Add}");
                // Add waits for another backup to be selected.
                btImport.Enabled = false;

                // Ignore UUID by default for old databases.
                ckIgnoreUuid.Checked = PWCore.OriginalDatabaseVersion.CompareTo("2011-06-02") < 0;
            }
            else
            {
                // Every button that could start another database step is off while the worker
                // runs.
                btImport.Enabled = false;
                btSave.Enabled = btNewDatabase.Enabled = btCancel.Enabled = false;

                _importThread = new Thread(ImportThread);
                // A background thread does not keep the process alive if the application exits.
                _importThread.IsBackground = true;
                _importThread.Start();

                // Keeps the message pump running while the worker imports, so the log timer and
                // the progress output stay visible. The worker clears _importThread when it
                // finishes, which ends this loop.
                while (_importThread != null && _importThread.IsAlive)
                {
                    ProcessEvents();
                    // Waits 50 ms per pass on top of the 2 ms in ProcessEvents, so the UI thread
                    // does not spin.
                    Thread.Sleep(50);
                }
                // Re-enabled after success and failure alike; btImport stays off until another
                // backup is checked.
                btSave.Enabled = btNewDatabase.Enabled = btCancel.Enabled = true;
            }

            btSelectImportFile.Enabled = true;
        }

        private void btCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void btNewDatabase_Click(object sender, EventArgs e)
        {
            // Avoid modifying open database.
            string workingDataBase = PWApplication.Paths.TempPath + "temp" + DateTime.Now.Ticks + ".mdb";
            // _workDatabase takes the path CreateNewDb returns, while the settings below use the
            // path that was passed in.
            _workDatabase = PWApplication.Paths.CreateNewDb(workingDataBase);

            WriteLogLn("Created new empty database.");

            // Points the settings at the new file and initialises it once, then closes it so later
            // steps can reopen it.
            PWSettings.DatabasePath = workingDataBase;
            PWCore.InitDatabase();
            PWCore.Close();

            WriteLogLn("Note: You can now import existing networks, but after saving the new database, you must assign a license before you can use it with Source.");

            // Only the caption changes; if a backup was already checked, btImport stays enabled
            // and its next click runs Add.
            btImport.Title = _T("{Add}");
        }

        /// <summary>
        /// Message callback for PWValnelix.Import; each message replaces the last log line.
        /// </summary>
        public void ProgressMessageHandler(string msg, params object[] args)
        {
            RewriteLogLn(msg, args);
        }

        /// <summary>
        /// Worker body: opens the selected temporary database and exports it to a file, then opens
        /// the working database and imports that file with the form's options.
        /// </summary>
        void ImportThread()
        {

            _importex = null;

            // Closes whatever database is open so the path can be switched.
            PWCore.Close();

            // Copies the two paths once, so the whole run uses the same pair of databases.
            string workingDataBase = _workDatabase;
            string tempdb = _lastSelectedDatabase;

            try
            {

                // A length and progress of -1 mean nothing has been reported yet for this step.
                _length = _progress = -1;
                _pct = 0;
                WriteLogLn("Exporting database...");
                PWSettings.DatabasePath = tempdb;
                PWCore.InitDatabase();

                // Uses the same export file name on every add, so each export overwrites the
                // previous one.
                string exportfile = PWApplication.Paths.TempPath + "temp.exp";
                // PWBackup_onProgress keeps rewriting the log line during the export.
                PWValnelix.Export(exportfile, PWBackup_onProgress);

                PWCore.Close();
                _length = _progress = -1;
                _pct = 0;
                // Ends the progress line, which RewriteLogLn left without a line break.
                WriteLogLn("");

                WriteLogLn("Adding database...");
                PWSettings.DatabasePath = workingDataBase;
                PWCore.InitDatabase();

                // All fields start at their defaults before the form's values are copied in.
                PWValnelix.ImportSettings settings = default(PWValnelix.ImportSettings);
                settings.NetworksIgnoreDuplicates = rdNetworksIgnoreDuplicates.Checked;
                settings.NetworksMergeModules = ckNetworksMergeModules.Checked;
                settings.ModulesIgnoreDuplicates = rdModulesIgnoreDuplicates.Checked;
                settings.IgnoreUuid = ckIgnoreUuid.Checked;
                settings.IgnoreAppliancelessModules = ckIgnoreModulelessAppliances.Checked;
                settings.MergeDuplicateRooms = ckMergeDuplicateRooms.Checked;
                settings.MergeDuplicateGroups = ckMergeDuplicateGroups.Checked;
                // Prefix and postfix are passed without surrounding whitespace.
                settings.DuplicateNamePostfix = tbPostfix.Text.Trim();
                settings.DuplicateNamePrefix = tbPrefix.Text.Trim();
                // Numeric progress and text messages both rewrite the last log line.
                PWValnelix.Import(exportfile, settings, PWBackup_onProgress, ProgressMessageHandler);

                PWCore.Close();

                // Opens the merged database once more and closes it, so the result goes through
                // initialisation again before it is saved.
                PWCore.InitDatabase();
                PWCore.Close();

                // Replaces the last progress line with the finish message and a line break.
                RewriteLogLn("Finished.\r\n");
            }
            catch (Exception e)
            {
                // The exception is stored and its message logged; the thread itself then ends
                // normally.
                _importex = e;
                // Clearing the path makes Save refuse to write a backup of a failed merge, through
                // its null check.
                PWSettings.DatabasePath = null;
                WriteLogLn("");
                WriteLogLn("Error: " + e.Message);
            }

            // Reached after success and after a caught failure alike.
            _importThread = null;
        }

        /// <summary>
        /// Sets the replace button to the inverse of the ignore button, so the network pair stays
        /// opposite.
        /// </summary>
        private void rdNetworksIgnoreDuplicates_CheckedChanged(object sender, EventArgs e)
        {
            if (rdNetworksIgnoreDuplicates.Checked == rdNetworksIgnoreDuplicates.Checked)
                rdNetworksReplaceDuplicates.Checked = !rdNetworksIgnoreDuplicates.Checked;
        }

        private void ckNetworksMergeModules_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void rdNetworksReplaceDuplicates_CheckedChanged(object sender, EventArgs e)
        {
            if (rdNetworksIgnoreDuplicates.Checked == rdNetworksIgnoreDuplicates.Checked)
                rdNetworksIgnoreDuplicates.Checked = !rdNetworksReplaceDuplicates.Checked;
        }

        /// <summary>
        /// When both module buttons show the same state, the other one is set to the inverse, so
        /// the pair ends up opposite.
        /// </summary>
        private void rdModulesIgnoreDuplicates_CheckedChanged(object sender, EventArgs e)
        {
            if (rdModulesIgnoreDuplicates.Checked == rdModulesReplaceDuplicates.Checked)
                rdModulesReplaceDuplicates.Checked = !rdModulesIgnoreDuplicates.Checked;
        }

        private void rdModulesReplaceDuplicates_CheckedChanged(object sender, EventArgs e)
        {
            if (rdModulesIgnoreDuplicates.Checked == rdModulesReplaceDuplicates.Checked)
                rdModulesIgnoreDuplicates.Checked = !rdModulesReplaceDuplicates.Checked;
        }


        /// <summary>
        /// Opens and closes the current database once, checks that its path names an existing file,
        /// then writes a backup of it to a file chosen in the save dialog.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            PWCore.InitDatabase();
            PWCore.Close();

            if (PWSettings.DatabasePath == null || !File.Exists(PWSettings.DatabasePath))
            {
                PWMessageBox.Show(this, "{Database location unknown.}", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            PWBackup.Init();

            sfDlg.Title = _T(sfDlg.Title);
            sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
            sfDlg.Filter = String.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
            // Suggests a name built by PWBackup; sfDlg has OverwritePrompt off, so choosing an
            // existing file asks for no confirmation.
            sfDlg.FileName = PWBackup.CreateFilename();
            if (sfDlg.ShowDialog() == DialogResult.OK)
            {
                WriteLogLn("");
                WriteLogLn("Creating backup file '{0}'...", sfDlg.FileName);

                _length = -1;

                // The wait below ends only through values set by the progress handlers.
                PWBackup.SaveBackup(PWSettings.DatabasePath, sfDlg.FileName);

                // Loops until the backup progress callback reports a length of 0 at 100 percent.
                // Setting _length to -1 first keeps values left over from an earlier export or
                // import from ending the wait early.
                while (_length != 0 || _pct != 100)
                {
                    ProcessEvents();
                    Thread.Sleep(50);
                }

                RewriteLogLn("Finished.\r\n");
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns tmLog, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Read-only multiline box filled by tmLog_Tick from the buffer.
        /// </summary>
        private Valnelix.UI.Controls.PWTextBox tbLog;
        private System.Windows.Forms.GroupBox gpMisc;
        private Valnelix.UI.Controls.PWCheckBox ckMergeDuplicateRooms;
        private Valnelix.UI.Controls.PWCheckBox ckMergeDuplicateGroups;
        private Valnelix.UI.Controls.PWCheckBox ckIgnoreModulelessAppliances;
        private System.Windows.Forms.Label label1;
        private Valnelix.UI.Controls.PWPanel pnGenericButtons;
        private Valnelix.UI.Controls.PWTextButton btCancel;
        private Valnelix.UI.Controls.PWTextButton btImport;
        private System.Windows.Forms.GroupBox gpSelectBackupFile;
        private Valnelix.UI.Controls.PWTextButton btSelectImportFile;
        private Valnelix.UI.Controls.PWTextBox tbImportFile;
        private System.Windows.Forms.OpenFileDialog ifDlg;
        private System.Windows.Forms.SaveFileDialog sfDlg;
        private Valnelix.UI.Controls.PWTextButton btSave;
        private System.Windows.Forms.Timer tmLog;
        private Valnelix.UI.Controls.PWTextButton btNewDatabase;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private System.Windows.Forms.GroupBox gpNetworks;
        private Valnelix.UI.Controls.PWRadioButton rdNetworksReplaceDuplicates;
        private Valnelix.UI.Controls.PWRadioButton rdNetworksIgnoreDuplicates;
        private Valnelix.UI.Controls.PWCheckBox ckNetworksMergeModules;
        private Valnelix.UI.Controls.PWCheckBox ckIgnoreUuid;
        private System.Windows.Forms.GroupBox gpModules;
        private Valnelix.UI.Controls.PWRadioButton rdModulesReplaceDuplicates;
        private Valnelix.UI.Controls.PWRadioButton rdModulesIgnoreDuplicates;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbPostfix;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbPrefix;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// Option groups dock to the top in order, with the status label, log box and Save/Cancel
        /// panel docked to the bottom; by default duplicates are ignored for networks and modules,
        /// rooms and groups are merged, appliances without modules are ignored, and the log timer
        /// ticks every 50 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportForm));
            this.tbLog = new Valnelix.UI.Controls.PWTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gpMisc = new System.Windows.Forms.GroupBox();
            this.ckMergeDuplicateGroups = new Valnelix.UI.Controls.PWCheckBox();
            this.ckIgnoreUuid = new Valnelix.UI.Controls.PWCheckBox();
            this.ckMergeDuplicateRooms = new Valnelix.UI.Controls.PWCheckBox();
            this.ckIgnoreModulelessAppliances = new Valnelix.UI.Controls.PWCheckBox();
            this.pnGenericButtons = new Valnelix.UI.Controls.PWPanel();
            this.btSave = new Valnelix.UI.Controls.PWTextButton();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btImport = new Valnelix.UI.Controls.PWTextButton();
            this.gpSelectBackupFile = new System.Windows.Forms.GroupBox();
            this.btSelectImportFile = new Valnelix.UI.Controls.PWTextButton();
            this.tbImportFile = new Valnelix.UI.Controls.PWTextBox();
            this.ifDlg = new System.Windows.Forms.OpenFileDialog();
            this.sfDlg = new System.Windows.Forms.SaveFileDialog();
            this.tmLog = new System.Windows.Forms.Timer(this.components);
            this.btNewDatabase = new Valnelix.UI.Controls.PWTextButton();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.gpNetworks = new System.Windows.Forms.GroupBox();
            this.rdNetworksIgnoreDuplicates = new Valnelix.UI.Controls.PWRadioButton();
            this.ckNetworksMergeModules = new Valnelix.UI.Controls.PWCheckBox();
            this.rdNetworksReplaceDuplicates = new Valnelix.UI.Controls.PWRadioButton();
            this.gpModules = new System.Windows.Forms.GroupBox();
            this.rdModulesIgnoreDuplicates = new Valnelix.UI.Controls.PWRadioButton();
            this.rdModulesReplaceDuplicates = new Valnelix.UI.Controls.PWRadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbPrefix = new System.Windows.Forms.TextBox();
            this.tbPostfix = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pnMain.SuspendLayout();
            this.gpMisc.SuspendLayout();
            this.pnGenericButtons.SuspendLayout();
            this.gpSelectBackupFile.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.gpNetworks.SuspendLayout();
            this.gpModules.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.groupBox1);
            this.pnMain.Controls.Add(this.gpMisc);
            this.pnMain.Controls.Add(this.gpModules);
            this.pnMain.Controls.Add(this.label1);
            this.pnMain.Controls.Add(this.btImport);
            this.pnMain.Controls.Add(this.tbLog);
            this.pnMain.Controls.Add(this.pnGenericButtons);
            this.pnMain.Controls.Add(this.gpNetworks);
            this.pnMain.Controls.Add(this.pwPanel1);
            this.pnMain.Padding = new System.Windows.Forms.Padding(5, 10, 5, 5);
            this.pnMain.Size = new System.Drawing.Size(437, 522);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(165, 19);
            this._lbTitle.Text = "{Database import}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(437, 25);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 549);
            this.bbBottom.Size = new System.Drawing.Size(437, 10);
            // 
            // tbLog
            // 
            this.tbLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tbLog.Location = new System.Drawing.Point(5, 354);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbLog.Size = new System.Drawing.Size(427, 125);
            this.tbLog.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Location = new System.Drawing.Point(5, 341);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Status";
            // 
            // gpMisc
            // 
            this.gpMisc.Controls.Add(this.ckMergeDuplicateGroups);
            this.gpMisc.Controls.Add(this.ckMergeDuplicateRooms);
            this.gpMisc.Controls.Add(this.ckIgnoreModulelessAppliances);
            this.gpMisc.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpMisc.Location = new System.Drawing.Point(5, 162);
            this.gpMisc.Name = "gpMisc";
            this.gpMisc.Size = new System.Drawing.Size(427, 66);
            this.gpMisc.TabIndex = 2;
            this.gpMisc.TabStop = false;
            this.gpMisc.Text = "{Miscellaneous}";
            // 
            // ckMergeDuplicateGroups
            // 
            this.ckMergeDuplicateGroups.AutoSize = true;
            this.ckMergeDuplicateGroups.Checked = true;
            this.ckMergeDuplicateGroups.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckMergeDuplicateGroups.Location = new System.Drawing.Point(223, 19);
            this.ckMergeDuplicateGroups.Name = "ckMergeDuplicateGroups";
            this.ckMergeDuplicateGroups.Size = new System.Drawing.Size(138, 17);
            this.ckMergeDuplicateGroups.TabIndex = 3;
            this.ckMergeDuplicateGroups.Text = "Merge duplicate groups";
            this.ckMergeDuplicateGroups.UseVisualStyleBackColor = true;
            // 
            // ckIgnoreUuid
            // 
            this.ckIgnoreUuid.AutoSize = true;
            this.ckIgnoreUuid.Location = new System.Drawing.Point(7, 18);
            this.ckIgnoreUuid.Name = "ckIgnoreUuid";
            this.ckIgnoreUuid.Size = new System.Drawing.Size(164, 17);
            this.ckIgnoreUuid.TabIndex = 5;
            this.ckIgnoreUuid.Text = "Match on name, ignore UUID";
            this.ckIgnoreUuid.UseVisualStyleBackColor = true;
            // 
            // ckMergeDuplicateRooms
            // 
            this.ckMergeDuplicateRooms.AutoSize = true;
            this.ckMergeDuplicateRooms.Checked = true;
            this.ckMergeDuplicateRooms.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckMergeDuplicateRooms.Location = new System.Drawing.Point(223, 38);
            this.ckMergeDuplicateRooms.Name = "ckMergeDuplicateRooms";
            this.ckMergeDuplicateRooms.Size = new System.Drawing.Size(134, 17);
            this.ckMergeDuplicateRooms.TabIndex = 4;
            this.ckMergeDuplicateRooms.Text = "Merge duplicate rooms";
            this.ckMergeDuplicateRooms.UseVisualStyleBackColor = true;
            // 
            // ckIgnoreModulelessAppliances
            // 
            this.ckIgnoreModulelessAppliances.AutoSize = true;
            this.ckIgnoreModulelessAppliances.Checked = true;
            this.ckIgnoreModulelessAppliances.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckIgnoreModulelessAppliances.Location = new System.Drawing.Point(7, 19);
            this.ckIgnoreModulelessAppliances.Name = "ckIgnoreModulelessAppliances";
            this.ckIgnoreModulelessAppliances.Size = new System.Drawing.Size(174, 17);
            this.ckIgnoreModulelessAppliances.TabIndex = 2;
            this.ckIgnoreModulelessAppliances.Text = "Ignore appliances w/o modules";
            this.ckIgnoreModulelessAppliances.UseVisualStyleBackColor = true;
            // 
            // pnGenericButtons
            // 
            this.pnGenericButtons.Controls.Add(this.btSave);
            this.pnGenericButtons.Controls.Add(this.btCancel);
            this.pnGenericButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnGenericButtons.Location = new System.Drawing.Point(5, 479);
            this.pnGenericButtons.Name = "pnGenericButtons";
            this.pnGenericButtons.Size = new System.Drawing.Size(427, 38);
            this.pnGenericButtons.TabIndex = 3;
            // 
            // btSave
            // 
            this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(226, 10);
            this.btSave.Margin = new System.Windows.Forms.Padding(0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 3;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.ForeColor = System.Drawing.Color.Black;
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btCancel.Location = new System.Drawing.Point(328, 10);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(90, 21);
            this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 2;
            this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btImport
            // 
            this.btImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btImport.BackColor = System.Drawing.Color.Transparent;
            this.btImport.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btImport.ForeColor = System.Drawing.Color.Black;
            this.btImport.Image = ((System.Drawing.Image)(resources.GetObject("btImport.Image")));
            this.btImport.ImageInflation = 0;
            this.btImport.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btImport.Location = new System.Drawing.Point(342, 321);
            this.btImport.Margin = new System.Windows.Forms.Padding(0);
            this.btImport.Name = "btImport";
            this.btImport.Size = new System.Drawing.Size(90, 21);
            this.btImport.StatusLocation = new System.Drawing.Point(0, 0);
            this.btImport.StatusSize = 0;
            this.btImport.TabIndex = 1;
            this.btImport.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btImport.TextTop = 0;
            this.btImport.Title = "{Import}";
            this.btImport.Click += new System.EventHandler(this.btImport_Click);
            // 
            // gpSelectBackupFile
            // 
            this.gpSelectBackupFile.Controls.Add(this.btSelectImportFile);
            this.gpSelectBackupFile.Controls.Add(this.tbImportFile);
            this.gpSelectBackupFile.Dock = System.Windows.Forms.DockStyle.Right;
            this.gpSelectBackupFile.Location = new System.Drawing.Point(99, 0);
            this.gpSelectBackupFile.Name = "gpSelectBackupFile";
            this.gpSelectBackupFile.Size = new System.Drawing.Size(328, 54);
            this.gpSelectBackupFile.TabIndex = 4;
            this.gpSelectBackupFile.TabStop = false;
            this.gpSelectBackupFile.Text = "{Backup file}";
            // 
            // btSelectImportFile
            // 
            this.btSelectImportFile.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btSelectImportFile.BackColor = System.Drawing.Color.Transparent;
            this.btSelectImportFile.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSelectImportFile.ForeColor = System.Drawing.Color.Black;
            this.btSelectImportFile.Image = ((System.Drawing.Image)(resources.GetObject("btSelectImportFile.Image")));
            this.btSelectImportFile.ImageInflation = 0;
            this.btSelectImportFile.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSelectImportFile.Location = new System.Drawing.Point(229, 21);
            this.btSelectImportFile.Margin = new System.Windows.Forms.Padding(0);
            this.btSelectImportFile.Name = "btSelectImportFile";
            this.btSelectImportFile.Size = new System.Drawing.Size(90, 21);
            this.btSelectImportFile.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSelectImportFile.StatusSize = 0;
            this.btSelectImportFile.TabIndex = 3;
            this.btSelectImportFile.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSelectImportFile.TextTop = 0;
            this.btSelectImportFile.Title = "{Select}";
            this.btSelectImportFile.Click += new System.EventHandler(this.btSelectImportFile_Click);
            // 
            // tbImportFile
            // 
            this.tbImportFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbImportFile.Location = new System.Drawing.Point(7, 21);
            this.tbImportFile.Name = "tbImportFile";
            this.tbImportFile.Size = new System.Drawing.Size(210, 21);
            this.tbImportFile.TabIndex = 0;
            // 
            // ifDlg
            // 
            this.ifDlg.Title = "{Import network}";
            // 
            // sfDlg
            // 
            this.sfDlg.OverwritePrompt = false;
            // 
            // tmLog
            // 
            this.tmLog.Interval = 50;
            this.tmLog.Tick += new System.EventHandler(this.tmLog_Tick);
            // 
            // btNewDatabase
            // 
            this.btNewDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btNewDatabase.BackColor = System.Drawing.Color.Transparent;
            this.btNewDatabase.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btNewDatabase.ForeColor = System.Drawing.Color.Black;
            this.btNewDatabase.Image = ((System.Drawing.Image)(resources.GetObject("btNewDatabase.Image")));
            this.btNewDatabase.ImageInflation = 0;
            this.btNewDatabase.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNewDatabase.Location = new System.Drawing.Point(6, 21);
            this.btNewDatabase.Margin = new System.Windows.Forms.Padding(0);
            this.btNewDatabase.Name = "btNewDatabase";
            this.btNewDatabase.Size = new System.Drawing.Size(90, 21);
            this.btNewDatabase.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNewDatabase.StatusSize = 0;
            this.btNewDatabase.TabIndex = 5;
            this.btNewDatabase.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNewDatabase.TextTop = 0;
            this.btNewDatabase.Title = "{New}";
            this.btNewDatabase.Click += new System.EventHandler(this.btNewDatabase_Click);
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.gpSelectBackupFile);
            this.pwPanel1.Controls.Add(this.btNewDatabase);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwPanel1.Location = new System.Drawing.Point(5, 10);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(427, 54);
            this.pwPanel1.TabIndex = 6;
            // 
            // gpNetworks
            // 
            this.gpNetworks.Controls.Add(this.rdNetworksIgnoreDuplicates);
            this.gpNetworks.Controls.Add(this.ckNetworksMergeModules);
            this.gpNetworks.Controls.Add(this.rdNetworksReplaceDuplicates);
            this.gpNetworks.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpNetworks.Location = new System.Drawing.Point(5, 64);
            this.gpNetworks.Name = "gpNetworks";
            this.gpNetworks.Size = new System.Drawing.Size(427, 59);
            this.gpNetworks.TabIndex = 7;
            this.gpNetworks.TabStop = false;
            this.gpNetworks.Text = "{Networks}";
            // 
            // rdNetworksIgnoreDuplicates
            // 
            this.rdNetworksIgnoreDuplicates.AutoSize = true;
            this.rdNetworksIgnoreDuplicates.Checked = true;
            this.rdNetworksIgnoreDuplicates.Location = new System.Drawing.Point(7, 17);
            this.rdNetworksIgnoreDuplicates.Name = "rdNetworksIgnoreDuplicates";
            this.rdNetworksIgnoreDuplicates.Size = new System.Drawing.Size(108, 17);
            this.rdNetworksIgnoreDuplicates.TabIndex = 5;
            this.rdNetworksIgnoreDuplicates.TabStop = true;
            this.rdNetworksIgnoreDuplicates.Text = "Ignore duplicates";
            this.rdNetworksIgnoreDuplicates.UseVisualStyleBackColor = true;
            this.rdNetworksIgnoreDuplicates.CheckedChanged += new System.EventHandler(this.rdNetworksIgnoreDuplicates_CheckedChanged);
            // 
            // ckNetworksMergeModules
            // 
            this.ckNetworksMergeModules.AutoSize = true;
            this.ckNetworksMergeModules.Location = new System.Drawing.Point(223, 18);
            this.ckNetworksMergeModules.Name = "ckNetworksMergeModules";
            this.ckNetworksMergeModules.Size = new System.Drawing.Size(142, 17);
            this.ckNetworksMergeModules.TabIndex = 1;
            this.ckNetworksMergeModules.Text = "But merge their modules";
            this.ckNetworksMergeModules.UseVisualStyleBackColor = true;
            this.ckNetworksMergeModules.CheckedChanged += new System.EventHandler(this.ckNetworksMergeModules_CheckedChanged);
            // 
            // rdNetworksReplaceDuplicates
            // 
            this.rdNetworksReplaceDuplicates.AutoSize = true;
            this.rdNetworksReplaceDuplicates.Location = new System.Drawing.Point(7, 37);
            this.rdNetworksReplaceDuplicates.Name = "rdNetworksReplaceDuplicates";
            this.rdNetworksReplaceDuplicates.Size = new System.Drawing.Size(114, 17);
            this.rdNetworksReplaceDuplicates.TabIndex = 6;
            this.rdNetworksReplaceDuplicates.Text = "Replace duplicates";
            this.rdNetworksReplaceDuplicates.UseVisualStyleBackColor = true;
            this.rdNetworksReplaceDuplicates.CheckedChanged += new System.EventHandler(this.rdNetworksReplaceDuplicates_CheckedChanged);
            // 
            // gpModules
            // 
            this.gpModules.Controls.Add(this.rdModulesIgnoreDuplicates);
            this.gpModules.Controls.Add(this.rdModulesReplaceDuplicates);
            this.gpModules.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpModules.Location = new System.Drawing.Point(5, 123);
            this.gpModules.Name = "gpModules";
            this.gpModules.Size = new System.Drawing.Size(427, 39);
            this.gpModules.TabIndex = 8;
            this.gpModules.TabStop = false;
            this.gpModules.Text = "{Modules}";
            // 
            // rdModulesIgnoreDuplicates
            // 
            this.rdModulesIgnoreDuplicates.AutoSize = true;
            this.rdModulesIgnoreDuplicates.Checked = true;
            this.rdModulesIgnoreDuplicates.Location = new System.Drawing.Point(7, 17);
            this.rdModulesIgnoreDuplicates.Name = "rdModulesIgnoreDuplicates";
            this.rdModulesIgnoreDuplicates.Size = new System.Drawing.Size(108, 17);
            this.rdModulesIgnoreDuplicates.TabIndex = 5;
            this.rdModulesIgnoreDuplicates.TabStop = true;
            this.rdModulesIgnoreDuplicates.Text = "Ignore duplicates";
            this.rdModulesIgnoreDuplicates.UseVisualStyleBackColor = true;
            this.rdModulesIgnoreDuplicates.CheckedChanged += new System.EventHandler(this.rdModulesIgnoreDuplicates_CheckedChanged);
            // 
            // rdModulesReplaceDuplicates
            // 
            this.rdModulesReplaceDuplicates.AutoSize = true;
            this.rdModulesReplaceDuplicates.Location = new System.Drawing.Point(223, 17);
            this.rdModulesReplaceDuplicates.Name = "rdModulesReplaceDuplicates";
            this.rdModulesReplaceDuplicates.Size = new System.Drawing.Size(114, 17);
            this.rdModulesReplaceDuplicates.TabIndex = 6;
            this.rdModulesReplaceDuplicates.Text = "Replace duplicates";
            this.rdModulesReplaceDuplicates.UseVisualStyleBackColor = true;
            this.rdModulesReplaceDuplicates.CheckedChanged += new System.EventHandler(this.rdModulesReplaceDuplicates_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbPostfix);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.tbPrefix);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.ckIgnoreUuid);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(5, 228);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(427, 83);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "{Names}";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Prefix for duplicates";
            // 
            // tbPrefix
            // 
            this.tbPrefix.Location = new System.Drawing.Point(6, 54);
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.Size = new System.Drawing.Size(100, 21);
            this.tbPrefix.TabIndex = 7;
            // 
            // tbPostfix
            // 
            this.tbPostfix.Location = new System.Drawing.Point(223, 54);
            this.tbPostfix.Name = "tbPostfix";
            this.tbPostfix.Size = new System.Drawing.Size(100, 21);
            this.tbPostfix.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(221, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Postfix for duplicates";
            // 
            // ImportForm
            // 
            this.ClientSize = new System.Drawing.Size(441, 561);
            this.Name = "ImportForm";
            this.Text = "{Database import}";
            this.Load += new System.EventHandler(this.ImportForm_Load);
            this.pnMain.ResumeLayout(false);
            this.pnMain.PerformLayout();
            this.gpMisc.ResumeLayout(false);
            this.gpMisc.PerformLayout();
            this.pnGenericButtons.ResumeLayout(false);
            this.gpSelectBackupFile.ResumeLayout(false);
            this.gpSelectBackupFile.PerformLayout();
            this.pwPanel1.ResumeLayout(false);
            this.gpNetworks.ResumeLayout(false);
            this.gpNetworks.PerformLayout();
            this.gpModules.ResumeLayout(false);
            this.gpModules.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
