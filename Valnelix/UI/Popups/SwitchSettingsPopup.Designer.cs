namespace Valnelix.UI.Popups {
	public partial class SwitchSettingsPopup : ModuleSettingsPopup {
		private System.ComponentModel.IContainer components = null;

		#region IDisposable Members
		

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion IDisposable Members

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pnModule.SuspendLayout();
			this.pnWakeUp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnModuleSettingsMain
			// 
			this.pnModuleSettingsMain.Size = new System.Drawing.Size(381, 2);
			// 
			// pnWakeUp
			// 
			this.pnWakeUp.Location = new System.Drawing.Point(0, 134);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceInterval, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.imSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label6, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label7, 0);
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Size = new System.Drawing.Size(381, 183);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(283, 10);
			// 
			// btSave
			// 
			this.btSave.Location = new System.Drawing.Point(181, 10);
			// 
			// pnMain
			// 
			this.pnMain.Size = new System.Drawing.Size(381, 314);
			// 
			// _lbTitle
			// 
			this._lbTitle.Size = new System.Drawing.Size(153, 19);
			this._lbTitle.Text = "{Switch settings}";
			// 
			// bbBottom
			// 
			this.bbBottom.Location = new System.Drawing.Point(2, 341);
			// 
			// SwitchSettingsPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(385, 353);
			this.DefaultButtonVisible = true;
			this.Name = "SwitchSettingsPopup";
			this.Text = "{Switch settings}";
			this.pnModule.ResumeLayout(false);
			this.pnModule.PerformLayout();
			this.pnWakeUp.ResumeLayout(false);
			this.pnWakeUp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).EndInit();
			this.pnSettingsMain.ResumeLayout(false);
			this.pnMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Component Designer generated code
	} // end class
} // end namespace
