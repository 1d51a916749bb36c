namespace Valnelix.UI.Controls {
	public partial class PWProgressBar {
		private System.ComponentModel.IContainer components = null;

		#region IDisposable Members
		

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion IDisposable Members

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify: contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// PWProgressBar
			// 
			this.BackgroundImage = global::Valnelix.UI.Images.progress_empty;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.DoubleBuffered = true;
			this.Name = "PWProgressBar";
			this.Size = new System.Drawing.Size(388, 12);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code
	} // end class
} // end namespace
