namespace ValdeTor.Pages
{
    partial class UsageDataPage
    {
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctUsageData = new Controls.PersonalInfoPanel();
            this.lbNoConnection = new System.Windows.Forms.Label();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // ctUsageData
            // 
            this.ctUsageData.BackColor = System.Drawing.Color.Transparent;
            this.ctUsageData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctUsageData.IsValid = false;
            this.ctUsageData.Location = new System.Drawing.Point(4, 0);
            this.ctUsageData.Name = "ctUsageData";
            this.ctUsageData.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.ctUsageData.Size = new System.Drawing.Size(492, 270);
            this.ctUsageData.TabIndex = 0;
            this.ctUsageData.CheckChanged += new System.EventHandler(this.ctUsageData_CheckChanged);
            // 
            // lbNoConnection
            // 
            this.lbNoConnection.Location = new System.Drawing.Point(7, 143);
            this.lbNoConnection.Name = "lbNoConnection";
            this.lbNoConnection.Size = new System.Drawing.Size(486, 99);
            this.lbNoConnection.TabIndex = 1;
            this.lbNoConnection.Text = "{ConfigWizard: No internet connection. Settings disabled.}";
            this.lbNoConnection.Visible = false;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 200;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // UsageDataPage
            // 
            this.Controls.Add(this.lbNoConnection);
            this.Controls.Add(this.ctUsageData);
            this.Name = "UsageDataPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.UsageDataPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.UsageDataPage_OnShow);
            this.ResumeLayout(false);
        }

        #endregion

        private Controls.PersonalInfoPanel ctUsageData;
        private System.Windows.Forms.Label lbNoConnection;
        private System.Windows.Forms.Timer tmStatus;


    }
}
