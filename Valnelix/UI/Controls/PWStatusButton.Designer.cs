namespace Valnelix.UI.Controls
{
    public partial class PWStatusButton
    {
        #region IDisposable Members

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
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
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmBlink = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmBlink
            // 
            this.tmBlink.Tick += new System.EventHandler(this.tmBlink_Tick);
            // 
            // PWStatusButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "PWStatusButton";
            this.Size = new System.Drawing.Size(119, 32);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code

        private System.Windows.Forms.Timer tmBlink;
    } // end class
} // end namespace
