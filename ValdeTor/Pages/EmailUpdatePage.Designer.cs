namespace ValdeTor.Pages {
    partial class EmailUpdatePage {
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
            this.ctEmailUpdate = new ValdeTor.Controls.PersonalInfoPanel();
            this.SuspendLayout();
            // 
            // ctEmailUpdate
            // 
            this.ctEmailUpdate.BackColor = System.Drawing.Color.Transparent;
            this.ctEmailUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctEmailUpdate.IsValid = false;
            this.ctEmailUpdate.Location = new System.Drawing.Point(4, 0);
            this.ctEmailUpdate.Name = "ctEmailUpdate";
            this.ctEmailUpdate.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.ctEmailUpdate.Size = new System.Drawing.Size(492, 270);
            this.ctEmailUpdate.TabIndex = 1;
            this.ctEmailUpdate.CheckChanged += new System.EventHandler(this.ctEmailUpdate_CheckChanged);
            // 
            // EmailUpdatePage
            // 
            this.Controls.Add(this.ctEmailUpdate);
            this.Name = "EmailUpdatePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.EmailUpdatePage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.EmailUpdatePage_OnShow);
            this.ResumeLayout(false);

        }

        #endregion

        private ValdeTor.Controls.PersonalInfoPanel ctEmailUpdate;
    }
}
