namespace ObteRen
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmWindowCheck = new System.Windows.Forms.Timer(this.components);
            this.tmHeartBeat = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmWindowCheck
            // 
            this.tmWindowCheck.Enabled = true;
            this.tmWindowCheck.Interval = 500;
            this.tmWindowCheck.Tick += new System.EventHandler(this.tmWindowCheck_Tick);
            // 
            // tmHeartBeat
            // 
            this.tmHeartBeat.Enabled = true;
            this.tmHeartBeat.Interval = 2000;
            this.tmHeartBeat.Tick += new System.EventHandler(this.tmHeartBeat_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(742, 548);
            this.Name = "MainForm";
            this.Text = "{Update Wizard}";
            this.CancelPressed += new System.EventHandler(this.MainForm_CancelPressed);
            this.FinishPressed += new System.EventHandler(this.MainForm_FinishPressed);
            this.HelpPressed += new System.EventHandler(this.MainForm_HelpPressed);
            this.LicenseClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.MainForm_LicenseClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer tmWindowCheck;
        private System.Windows.Forms.Timer tmHeartBeat;
    }
}
