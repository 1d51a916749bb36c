/*
 * Builds a settings popup on the inherited module-settings form. The constructor passes the module
 * list to the base class, resizes the inherited panels, hides the wake-up panel and registers a
 * keyboard tab order over the inherited controls.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.Language;

namespace Valnelix.UI.Popups
{
	public class CircleSettingsPopup : ModuleSettingsPopup
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnModule.SuspendLayout();
			this.pnWakeUp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnModuleSettingsMain
			// 
			this.pnModuleSettingsMain.Location = new System.Drawing.Point(0, 127);
			this.pnModuleSettingsMain.Size = new System.Drawing.Size(382, 4);
			// 
			// pnModule
			// 
			this.pnModule.Size = new System.Drawing.Size(382, 117);
			// 
			// pnModules
			// 
			this.pnModules.Location = new System.Drawing.Point(0, 117);
			this.pnModules.Size = new System.Drawing.Size(382, 10);
			// 
			// pnWakeUp
			// 
			this.pnWakeUp.Location = new System.Drawing.Point(0, 131);
			this.pnWakeUp.Size = new System.Drawing.Size(382, 49);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceInterval, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.cbSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.imSedMaintenanceDuration, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label6, 0);
			this.pnWakeUp.Controls.SetChildIndex(this.label7, 0);
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Size = new System.Drawing.Size(382, 180);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(285, 10);
			// 
			// btSave
			// 
			this.btSave.Location = new System.Drawing.Point(183, 10);
			// 
			// btEventScriptTest
			// 
			this.btEventScriptTest.Location = new System.Drawing.Point(264, 28);
			// 
			// pnMain
			// 
			this.pnMain.Size = new System.Drawing.Size(382, 308);
			// 
			// bbTop
			// 
			this.bbTop.Size = new System.Drawing.Size(382, 25);
			// 
			// btClose
			// 
			this.btClose.Location = new System.Drawing.Point(371, 2);
			// 
			// bbBottom
			// 
			this.bbBottom.Location = new System.Drawing.Point(2, 335);
			this.bbBottom.Size = new System.Drawing.Size(382, 10);
			// 
			// CircleSettingsPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(386, 347);
			this.DefaultButtonVisible = true;
			this.Name = "CircleSettingsPopup";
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
		#endregion

		/// <summary>
		/// The base constructor gets the module list first, so the inherited controls exist before
		/// InitializeComponent resizes them.
		/// </summary>
		public CircleSettingsPopup(List<PWModule> mods)
			: base(mods)
		{

			InitializeComponent();

			// This is hidden after the layout has sized it, yet the tab order below still lists
			// its two maintenance combo boxes.
			pnWakeUp.Visible = false;

			// define tab order
			this.GetTabOrder().AddToTabOrder(
				new Control[]
				{
					tbType,
					tbName,
					tbFirmware,
					btEraseLog,
					tbNetwork,
					cbRoom, btRoom,
					cbSedMaintenanceInterval,
					cbSedMaintenanceDuration,
					btDefaults,
					btSave, btCancel
				});
		}
	}
}
