using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Forms;

namespace ZenmeVio.Popups
{
	/// <summary>
	/// Backs the database up to a backup file while it shows the progress; Cancel stops the
	/// backup. Closes itself when the backup ends, telling an error if there was one.
	/// </summary>
	public class BackupProgressPopup : PWForm
	{
		private Label lbMessage;
		private ProgressBar pbProgress;
		private Button btCancel;
		private System.Windows.Forms.Timer tmPoll;

		private readonly string _database;
		private readonly string _target;
		private Thread _thread;
		/// <summary>
		/// The progress handler writes this and the timer reads it. Volatile lets the timer see the
		/// latest value.
		/// </summary>
		private volatile int _pct;

		public BackupProgressPopup(string database, string target)
		{
			_database = database;
			_target = target;
			this.lbMessage = new Label();
			this.pbProgress = new ProgressBar();
			this.btCancel = new Button();
			this.tmPoll = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			this.lbMessage.AutoSize = true;
			this.lbMessage.Location = new Point(12, 12);
			this.lbMessage.Name = "lbMessage";
			this.lbMessage.Text = "{Making backup...}";
			this.pbProgress.Location = new Point(12, 36);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new Size(356, 18);
			this.btCancel.Location = new Point(293, 64);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(75, 23);
			this.btCancel.Text = "{Cancel}";
			this.btCancel.Click += new EventHandler(btCancel_Click);
			this.tmPoll.Interval = 200;
			this.tmPoll.Tick += new EventHandler(tmPoll_Tick);
			this.ClientSize = new Size(380, 96);
			this.Controls.Add(this.lbMessage);
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "BackupProgressPopup";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "{Back up}";
			this.Load += new EventHandler(BackupProgressPopup_Load);
			this.FormClosed += new FormClosedEventHandler(BackupProgressPopup_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void BackupProgressPopup_Load(object sender, EventArgs e)
		{
			// What is cached is written first; the database is copied before it is zipped, as it
			// stays open.
			PWClassObject.FlushStorageCache("BackupProgressPopup");
			// The handler is subscribed before the backup starts, so early progress is not missed.
			PWBackup.onProgress += PWBackup_onProgress;
			_thread = PWBackup.CopyAndSaveBackup(_database, _target);
			tmPoll.Start();
		}

		private bool PWBackup_onProgress(int length, int progress, int pct)
		{
			_pct = pct;
			return true;
		}

		private void tmPoll_Tick(object sender, EventArgs e)
		{
			// ProgressBar.Value throws outside its 0 to 100 range, so the value is clamped first.
			pbProgress.Value = Math.Max(0, Math.Min(100, _pct));
			// A null thread counts as finished, and the popup then closes at the first tick.
			if (_thread != null && _thread.IsAlive)
			{
				return;
			}
			tmPoll.Stop();
			if (!String.IsNullOrEmpty(PWBackup.LastError))
			{
				PWMessageBox.Show(this, PWBackup.LastError, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			Close();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			// Cancel only stops the backup. The popup closes at the next tick after the thread
			// ends, showing any error.
			PWBackup.CancelBackup();
		}

		private void BackupProgressPopup_FormClosed(object sender, FormClosedEventArgs e)
		{
			tmPoll.Stop();
			// onProgress is a static event, so it is left here; otherwise it would keep the closed
			// popup referenced.
			PWBackup.onProgress -= PWBackup_onProgress;
		}
	}
}
