using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Controls {
	public class PWHelpIcon : PWImageControl {
		private string helpTitle;
		private string helpText;

		public PWHelpIcon() {
			InitializeComponent();
		}

		void PWHelpIcon_Click(object sender, EventArgs e) {
			Valnelix.UI.Forms.HelpTextPopup popup = new HelpTextPopup(this.HelpTitle, this.HelpText);
			Control c = this;
			Point p = new Point(0, 0);
			// Adds each control's Left/Top up to the form, which gives this icon's position in the
			// form's client coordinates. The form's own position is not added, because
			// PointToScreen adds it.
			while(c.Parent !=null){
				p.X += c.Left;
				p.Y +=c.Top;
				c=c.Parent;
			}
			popup.PopupLocation = this.ParentForm.PointToScreen(p);
			// Modal, so this blocks until the popup closes.
			popup.ShowDialog(this.ParentForm);
		}
		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components=null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// PWHelpIcon
			// 
			this.HelpText = "{Help}";
			this.Image = global::Valnelix.UI.Properties.Resources.help12;
			this.ImageInflation = 1;
			this.ImageOnControl = System.Windows.Forms.ImageLayout.Zoom;
			this.Name = "PWHelpIcon";
			this.Size = new System.Drawing.Size(14, 14);
			this.Title = "";
			this.Click += new System.EventHandler(this.PWHelpIcon_Click);
			this.ResumeLayout(false);
		}

		#endregion
		/// <summary>
		/// DefaultValue only affects how the designer serializes and resets the value. The fields
		/// themselves start as null.
		/// </summary>
		[Description("The title of the help popup displayed when the button is pressed")]
		[DefaultValue("Help"), Category("Text")]
		public string HelpTitle {
			get { return helpTitle; }
			set { helpTitle = value; }
		}

		[DefaultValue("Help"), Description("The help text displayed when the button is pressed"), Category("Text")]
		public string HelpText {
			get { return helpText; }
			set { helpText = value; }
		}
	}
}
