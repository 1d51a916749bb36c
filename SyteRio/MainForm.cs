/*
 * Runs backup and restore of the application's database file. A backup picks a target file,
 * compacts the database, sets the BACKUP action, starts the progress timer and calls
 * PWBackup.SaveBackup. PWBackup reports through the onProgress callback, which only stores length,
 * progress and percentage in fields; the timer reads those fields on the UI thread and treats a
 * length of 0 as the end of the backup. A restore runs inline: it unpacks into a temp file and
 * swaps that file in for the database, keeping a ".old" copy to roll back to. A heartbeat timer
 * closes the form once the application asks to stop.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.Settings;
using Valnelix.Core;

namespace SyteRio
{
  public partial class MainForm : PWForm
	{
    /// <summary>
    /// Dark blue pen for the one-pixel frame drawn in MainForm_Paint, since the form has no border
    /// style.
    /// </summary>
    private System.Drawing.Pen borderPen = new Pen(Color.FromArgb(255, 26, 72, 106));

		/// <summary>
		/// Points to the most recently constructed MainForm; the constructor sets it before
		/// InitializeComponent runs.
		/// </summary>
		public static MainForm Instance
		{
			get { return MainForm._instance; }
		}
		private enum Action
		{
			NONE = 0,
			BACKUP = 1,
			RESTORE = 2,
			PREPARE = 3,
			IMPORT = 4,
			STOP = 5
		}
		private delegate void SetActionHandler(Action action);

		private static MainForm _instance;
		private Action _action;
		/// <summary>
		/// -1 means no report yet, a value above 0 means the backup is running, and 0 means it is
		/// finished.
		/// </summary>
		private int _length;
    private int _progress;
		private int _pct;
		/// <summary>
		/// Set by the NONE and STOP actions; the progress callback returns its negation, so it
		/// returns false once a stop is requested.
		/// </summary>
		private bool _stop;

		public MainForm()
		{
			MainForm._instance = this;
			InitializeComponent();
      this.Icon = Calberix.calberix;
      this.panel1.BackgroundImage = Calberix.calberix_center_bar_80;
      this.tbBottom.BackgroundImage = Calberix.calberix_bottom_bar_59;
			Valnelix.UI.Util.Init(this);

			// Vul de versie in
			this.tbTop.lbVersion.Text = "V" + PWSettings.ApplicationVersion;

      PWBackup.Init();
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			try
			{
				// Sluit de splashscreen
				SplashForm.Kill();

				PWTranslator.GetForm(this);

        PWBackup.onProgress += this.PWBackup_onProgress;

        if (!PWSettings.MinimizeWindow)
        {
          this.BringToFront();
          this.Activate();
        }
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
			}
		}
    /// <summary>
    /// DrawRectangle covers Width+1 by Height+1 pixels, so the size is cut by one. For the 647x500
    /// client area, the frame then ends at pixels 646 and 499.
    /// </summary>
    private void MainForm_Paint(object sender, PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      Rectangle rc = ClientRectangle;
      rc.Width -= 1;
      rc.Height -= 1;
      g.DrawRectangle(borderPen, rc);
    }

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
      Valnelix.UI.Util.Exit();
      PWCore.Exit();
    }
    /// <summary>
    /// Does no UI work; tmProgress_Tick reads these fields later on the UI thread.
    /// </summary>
    private bool PWBackup_onProgress(int length, int progress, int pct)
    {
      _progress = progress;
      _length = length;
      _pct = pct;

      return !_stop;
    }
		private void SetAction(Action action)
		{
      // Re-invokes itself on the UI thread, because the controls below may only be touched there.
      if (InvokeRequired)
      {
        this.Invoke(new SetActionHandler(SetAction), new object[] { action });
        return;
      }

			this.lbProgress.Text = "";
      _action = action;

			switch (action)
			{
				case Action.NONE:
				case Action.STOP:
					_stop = true;
					this.btCancel.Visible = false;
					this.btBackup.Enabled = this.btRestore.Enabled = true;
					break;
				default:
					// Resets the fields to -1 so that a 0 left over from an earlier run is not
					// read as "finished" before the first new report.
					_length = _progress = -1;
					_pct = 0;
					_stop = false;
					this.btCancel.Visible = true;
					this.btBackup.Enabled = this.btRestore.Enabled = false;
					break;
			}
		}
		private Action CurrentAction
		{
			set
			{
				SetAction(value);
			}
		}

		private void btBackup_Click(object sender, EventArgs e)
		{
      PWBackup.Init();
      this.sfDlg.Title = _T(this.sfDlg.Title);
			this.sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
			this.sfDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
			this.sfDlg.FileName = PWBackup.CreateFilename();

			// Backup the database
			PWCore.InitDatabase();
			if (PWSettings.DatabasePath == null || !File.Exists(PWSettings.DatabasePath))
			{
        PWMessageBox.Show(this, "{Database location unknown.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// The database is compacted only after the user confirms a target, just before the
			// backup starts.
			if (this.sfDlg.ShowDialog() == DialogResult.OK)
			{
				PWCore.CompactDatabase();
				CurrentAction = Action.BACKUP;
        this.tmProgress.Start();
				PWBackup.SaveBackup(PWSettings.DatabasePath, sfDlg.FileName);
			}
      PWCore.Close();
		}

		private void btRestore_Click(object sender, EventArgs e)
		{
      PWBackup.Init();
      this.ofDlg.Title = _T(this.ofDlg.Title);
			this.ofDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
			this.ofDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
			if (this.ofDlg.ShowDialog() == DialogResult.OK)
			{
				// Bestand inlezen
				string backupFile = this.ofDlg.FileName;
				// For example, a DatabasePath of "db.sdf" gives "db.sdf.old" beside it.
				string oldFile = PWSettings.DatabasePath + ".old";
				string newFile = PWApplication.Paths.TempPath + "Temp.new";

				try
				{
					// Uses the BACKUP state to disable both buttons and show Cancel while the
					// restore runs.
					CurrentAction = Action.BACKUP;

          if (File.Exists(newFile))
            File.Delete(newFile);
					PWBackup.RestoreBackup(backupFile, newFile);
          if (File.Exists(oldFile))
            File.Delete(oldFile);
					// The live database is moved aside before the restored file takes its place.
					// The inner catch removes any half-placed file, moves the ".old" copy back and
					// rethrows to the outer handler.
					File.Move(PWSettings.DatabasePath, oldFile);
					try
					{
						File.Move(newFile, PWSettings.DatabasePath);
						// Opening and closing the database checks that the restored file is
						// usable; if that fails, the rollback below runs.
						PWCore.InitDatabase();
						PWCore.Close();
					}
					catch (Exception)
					{
						if (File.Exists(PWSettings.DatabasePath))
							File.Delete(PWSettings.DatabasePath);
						File.Move(oldFile, PWSettings.DatabasePath);
						throw;
					}
				}
				catch (Exception ex)
				{
          PWMessageBox.Show(this, _F("{Restore error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.btBackup.Enabled = this.btRestore.Enabled = true;
					return;
				}
				CurrentAction = Action.NONE;

        // A non-null RestartProg means the form closes after the message.
        if (PWSettings.RestartProg == null)
        {
          PWMessageBox.Show(this, "{Restore finished.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        else
        {
          PWMessageBox.Show(this, "{Restore finished. Restarting.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
          this.Close();
        }
      }
		}

		private void tbBottom_ButtonPressed(object sender, EventArgs e)
		{
			// Dispatches on the sender's control Name; only "btHelp" is handled, and any other
			// name falls through and does nothing.
			string id = sender is Control ? ((Control)sender).Name : "";
			switch (id)
			{
				case "btHelp":
					try
					{
						PWApplication.ShowManual();
					}
					catch (Exception ex)
					{
            PWMessageBox.Show(this, ex.Message);
					}
					break;
			}
		}
    private void BackupProgress()
    {
      // A negative length means no report yet, so nothing is shown.
      if (_length > 0)
      {
        // We hebben de lengte, dus geef de progress
           this.lbProgress.Text = _F("{Backing up: {0}%}", _pct);
      }
      else if (_length == 0)
      {
        // Het is klaar
        CurrentAction = Action.NONE;

        if (PWBackup.LastError.Length == 0)
        {
          if (PWSettings.RestartProg == null)
          {
            PWMessageBox.Show(this, "{Backup finished.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
          }
          else
          {
            PWMessageBox.Show(this, "{Backup finished. Restarting.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Close();
          }
        }
        else
        {
          // We hebben een error, dus wis het bestand
          if (File.Exists(sfDlg.FileName))
            File.Delete(sfDlg.FileName);

          if (PWBackup.LastError == "aborted")
            PWMessageBox.Show(this, "{Backup aborted.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
          else
            PWMessageBox.Show(this, _F("{Backup error:\n{0}}", PWBackup.LastError), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }
		private void tmProgress_Tick(object sender, EventArgs e)
		{
			// The timer is paused while the handler runs, so the modal message boxes in
			// BackupProgress cannot cause re-entrant ticks.
			this.tmProgress.Stop();

			switch (this._action)
			{
				case Action.BACKUP:
          BackupProgress();
          break;
      }
			this.tmProgress.Start();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			Action previous = _action;
			// STOP sets _stop, so the next progress callback returns false. It also hides Cancel
			// and re-enables the buttons.
			CurrentAction = Action.STOP;

			switch (previous)
			{
				case Action.BACKUP:
					// The timer only handles completion while the action is BACKUP.
					_action = Action.BACKUP;
					PWBackup.CancelBackup();
					break;
			}
    }

    private void btImport_Click(object sender, EventArgs e)
	{
      new ImportForm().ShowDialog(this);
	}

    /// <summary>
    /// Opens the database only for the duration of the forced license check.
    /// </summary>
    private void tbTop_DoubleClick(object sender, EventArgs e)
    {
      // Force license check
      PWCore.InitDatabase();
      PWPortal.CheckLicense(true);
      PWCore.Close();
    }

    /// <summary>
    /// Runs every 2000 ms; it minimizes the form before closing it when the application asks to
    /// stop.
    /// </summary>
    private void tmHeartBeat_Tick(object sender, EventArgs e)
    {
      if (PWApplication.StopRequested)
      {
        tmHeartBeat.Stop();
        WindowState = FormWindowState.Minimized;
        Close();
      }
    }
	}
}
