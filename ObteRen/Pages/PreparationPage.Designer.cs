namespace ObteRen.Pages
{
    partial class PreparationPage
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
            this.pwRtfBox2 = new Valnelix.UI.Controls.PWRtfBox();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.ckAutoStartSource = new Valnelix.UI.Controls.PWCheckBox();
            this.ckRebuild = new Valnelix.UI.Controls.PWCheckBox();
            this.ckAutoUpdate = new Valnelix.UI.Controls.PWCheckBox();
            this.pwPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox2
            // 
            this.pwRtfBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwRtfBox2.ForeColor = System.Drawing.Color.Black;
            this.pwRtfBox2.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox2.Name = "pwRtfBox2";
            this.pwRtfBox2.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microso" +
                "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Prepare the update.\\}\\par\r\n" +
                "}\r\n";
            this.pwRtfBox2.Size = new System.Drawing.Size(492, 199);
            this.pwRtfBox2.TabIndex = 40;
            // 
            // pwPanel1
            // 
            this.pwPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pwPanel1.Controls.Add(this.ckAutoStartSource);
            this.pwPanel1.Controls.Add(this.ckRebuild);
            this.pwPanel1.Controls.Add(this.ckAutoUpdate);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pwPanel1.Location = new System.Drawing.Point(4, 199);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(492, 71);
            this.pwPanel1.TabIndex = 41;
            // 
            // ckAutoStartSource
            // 
            this.ckAutoStartSource.AutoSize = true;
            this.ckAutoStartSource.Location = new System.Drawing.Point(23, 22);
            this.ckAutoStartSource.Name = "ckAutoStartSource";
            this.ckAutoStartSource.Size = new System.Drawing.Size(208, 17);
            this.ckAutoStartSource.TabIndex = 3;
            this.ckAutoStartSource.Text = "{Automatically exit and restart Source.}";
            this.ckAutoStartSource.UseVisualStyleBackColor = true;
            this.ckAutoStartSource.CheckedChanged += new System.EventHandler(this.ckAutoStartSource_CheckedChanged);
            // 
            // ckRebuild
            // 
            this.ckRebuild.AutoSize = true;
            this.ckRebuild.Checked = true;
            this.ckRebuild.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckRebuild.Location = new System.Drawing.Point(2, 45);
            this.ckRebuild.Name = "ckRebuild";
            this.ckRebuild.Size = new System.Drawing.Size(195, 17);
            this.ckRebuild.TabIndex = 1;
            this.ckRebuild.Text = "{Automatically activate and rebuild.}";
            this.ckRebuild.UseVisualStyleBackColor = true;
            this.ckRebuild.CheckedChanged += new System.EventHandler(this.ckRebuild_CheckedChanged);
            // 
            // ckAutoUpdate
            // 
            this.ckAutoUpdate.AutoSize = true;
            this.ckAutoUpdate.Checked = true;
            this.ckAutoUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAutoUpdate.Location = new System.Drawing.Point(3, 3);
            this.ckAutoUpdate.Name = "ckAutoUpdate";
            this.ckAutoUpdate.Size = new System.Drawing.Size(198, 17);
            this.ckAutoUpdate.TabIndex = 0;
            this.ckAutoUpdate.Text = "{Automatically download and install.}";
            this.ckAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // PreparationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pwRtfBox2);
            this.Controls.Add(this.pwPanel1);
            this.Name = "PreparationPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.PreparationPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.PreparationPage_OnShow);
            this.pwPanel1.ResumeLayout(false);
            this.pwPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox2;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private Valnelix.UI.Controls.PWCheckBox ckAutoUpdate;
        private Valnelix.UI.Controls.PWCheckBox ckRebuild;
        private Valnelix.UI.Controls.PWCheckBox ckAutoStartSource;

    }
}
