using System;

namespace ValdeTor.Pages {
    partial class PersonalInfoPage {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ctPersonalInfo = new ValdeTor.Controls.PersonalInfoPanel();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // ctPersonalInfo
            // 
            this.ctPersonalInfo.BackColor = System.Drawing.Color.Transparent;
            this.ctPersonalInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctPersonalInfo.IsValid = false;
            this.ctPersonalInfo.Location = new System.Drawing.Point(4, 0);
            this.ctPersonalInfo.Name = "ctPersonalInfo";
            this.ctPersonalInfo.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.ctPersonalInfo.Size = new System.Drawing.Size(484, 270);
            this.ctPersonalInfo.TabIndex = 1;
            this.ctPersonalInfo.CheckChanged += new System.EventHandler(this.ctPersonalInfo_CheckChanged);
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 200;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // PersonalInfoPage
            // 
            this.Controls.Add(this.ctPersonalInfo);
            this.Name = "PersonalInfoPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.PersonalInfoPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PersonalInfoPage_OnShow);
            this.ResumeLayout(false);

        }

        #endregion

        private ValdeTor.Controls.PersonalInfoPanel ctPersonalInfo;
        private System.Windows.Forms.Timer tmStatus;
    }
}
