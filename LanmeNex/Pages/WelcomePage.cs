using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using ValdeTor;

namespace LanmeNex.Pages
{
	/// <summary>
	/// Welcome page of the meter wizard.
	/// </summary>
	public class WelcomePage : MeterWizardPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;

		public WelcomePage()
		{
			//
			// Required for designer support
			//
			InitializeComponent();		
		}

		/// <summary>
		/// Runs when the wizard shows this page and leaves the page unchanged; the handler stays
		/// wired up in InitializeComponent, so remove that subscription too if this method goes.
		/// </summary>
		private void WelcomePage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
		{
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components stays null when the designer adds no components, so check before
				// disposing.
				if(components != null)
				{
					components.Dispose();
				}
			}
			// Called for both disposing and finalizer paths so the base page always releases its
			// own resources.
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomePage));
			this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
			this.SuspendLayout();
			// 
			// pwRtfBox1
			// 
			this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
			this.pwRtfBox1.Name = "pwRtfBox1";
			this.pwRtfBox1.Rtf = resources.GetString("pwRtfBox1.Rtf");
			this.pwRtfBox1.Size = new System.Drawing.Size(484, 270);
			this.pwRtfBox1.TabIndex = 1;
			// 
			// WelcomePage
			// 
			this.Controls.Add(this.pwRtfBox1);
			this.Name = "WelcomePage";
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.WelcomePage_OnShow);
			this.ResumeLayout(false);	
		}
		#endregion
	}
}
