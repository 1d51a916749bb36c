using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI;
using Valnelix.Util;

namespace Valnelix.UI.Popups {
	/// <summary>
	/// Progress popup with a message, a progress bar and a cancel button. The fields are protected
	/// so subclasses can drive them.
	/// </summary>
	public class ProgressPopup : PWPopupFrm {
		public ProgressPopup() {
			InitializeComponent();
		}
		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// pnMain and _lbTitle belong to PWPopupFrm and already exist here, because the base
		/// constructor runs first.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressPopup));
			this.btCancel = new Valnelix.UI.Controls.PWTextButton();
			this.lbMessage = new System.Windows.Forms.Label();
			this.pbProgress = new Valnelix.UI.Controls.PWProgressBar();
			this.pnMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnMain
			// 
			this.pnMain.Controls.Add(this.pbProgress);
			this.pnMain.Controls.Add(this.lbMessage);
			this.pnMain.Controls.Add(this.btCancel);
			// 
			// _lbTitle
			// 
			this._lbTitle.Size = new System.Drawing.Size(100, 19);
			this._lbTitle.Text = "{Progress}";
			// 
			// btCancel
			// 
			this.btCancel.BackColor = System.Drawing.Color.Transparent;
			this.btCancel.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btCancel.ForeColor = System.Drawing.Color.Black;
			this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
			this.btCancel.ImageInflation = 0;
			this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btCancel.Location = new System.Drawing.Point(274, 77);
			this.btCancel.Margin = new System.Windows.Forms.Padding(0);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(90, 21);
			this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
			this.btCancel.StatusSize = 0;
			this.btCancel.TabIndex = 1;
			this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btCancel.TextTop = 0;
			this.btCancel.Title = "{Cancel}";
			// 
			// lbMessage
			// 
			this.lbMessage.Location = new System.Drawing.Point(9, 10);
			this.lbMessage.Name = "lbMessage";
			this.lbMessage.Size = new System.Drawing.Size(355, 38);
			this.lbMessage.TabIndex = 2;
			this.lbMessage.Text = "label1";
			// 
			// pbProgress
			// 
			this.pbProgress.AutoProgress = false;
			this.pbProgress.BackColor = System.Drawing.Color.Transparent;
			this.pbProgress.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbProgress.BackgroundImage")));
			this.pbProgress.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pbProgress.Indicator = Images.progress_filled;
			this.pbProgress.Interval = 0;
			this.pbProgress.Location = new System.Drawing.Point(12, 52);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Percentage = 0;
			this.pbProgress.Size = new System.Drawing.Size(352, 12);
			this.pbProgress.Steps = 0;
			this.pbProgress.TabIndex = 24;
			// 
			// ProgressPopup
			// 
			this.ClientSize = new System.Drawing.Size(382, 138);
			this.Name = "ProgressPopup";
			this.Text = "{Progress}";
			this.pnMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected Label lbMessage;
		protected PWTextButton btCancel;
		protected PWProgressBar pbProgress;
	}
}
