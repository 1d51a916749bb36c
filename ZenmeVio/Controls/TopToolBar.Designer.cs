namespace ZenmeVio.Controls
{
    partial class TopToolBar
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TopToolBar));
            this.piLogo = new System.Windows.Forms.PictureBox();
            this.pbCustomLogo = new System.Windows.Forms.PictureBox();
            this.btReports = new Valnelix.UI.Controls.PWImageControl();
            this.btSchedules = new Valnelix.UI.Controls.PWImageControl();
            this.pwCloseBar1 = new Valnelix.UI.Controls.PWCloseBar();
            this.lbVersion = new System.Windows.Forms.Label();
            this.lbReleaseStatus = new System.Windows.Forms.Label();
            this.lbCustomTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.piLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCustomLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // piLogo
            // 
            this.piLogo.BackColor = System.Drawing.Color.Transparent;
            this.piLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.piLogo.Image = Properties.Resources.logo_top_50;
            this.piLogo.Location = new System.Drawing.Point(16, 16);
            this.piLogo.Name = "piLogo";
            this.piLogo.Size = new System.Drawing.Size(249, 50);
            this.piLogo.TabIndex = 6;
            this.piLogo.TabStop = false;
            // 
            // pbCustomLogo
            // 
            this.pbCustomLogo.BackColor = System.Drawing.Color.Transparent;
            this.pbCustomLogo.Location = new System.Drawing.Point(288, 16);
            this.pbCustomLogo.Name = "pbCustomLogo";
            this.pbCustomLogo.Size = new System.Drawing.Size(304, 50);
            this.pbCustomLogo.TabIndex = 7;
            this.pbCustomLogo.TabStop = false;
            this.pbCustomLogo.Visible = false;
            // 
            // btReports
            // 
            this.btReports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btReports.BackColor = System.Drawing.Color.Transparent;
            this.btReports.Font = Valnelix.UI.Util.Font;
            this.btReports.ForeColor = System.Drawing.Color.Black;
            this.btReports.Image = Properties.Resources.bt_top_reports;
            this.btReports.ImageInflation = -1;
            this.btReports.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btReports.Location = new System.Drawing.Point(620, 7);
            this.btReports.Name = "btReports";
            this.btReports.Size = new System.Drawing.Size(75, 67);
            this.btReports.StatusLocation = new System.Drawing.Point(0, 0);
            this.btReports.StatusSize = 0;
            this.btReports.TabIndex = 8;
            this.btReports.Tag = "reports";
            this.btReports.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btReports.TextTop = 0;
            this.btReports.Title = "{Reports}";
            // 
            // btSchedules
            // 
            this.btSchedules.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btSchedules.BackColor = System.Drawing.Color.Transparent;
            this.btSchedules.Font = Valnelix.UI.Util.Font;
            this.btSchedules.ForeColor = System.Drawing.Color.Black;
            this.btSchedules.Image = Properties.Resources.bt_top_switching;
            this.btSchedules.ImageInflation = -1;
            this.btSchedules.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSchedules.Location = new System.Drawing.Point(701, 7);
            this.btSchedules.Name = "btSchedules";
            this.btSchedules.Size = new System.Drawing.Size(75, 67);
            this.btSchedules.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSchedules.StatusSize = 0;
            this.btSchedules.TabIndex = 9;
            this.btSchedules.Tag = "schedules";
            this.btSchedules.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btSchedules.TextTop = 0;
            this.btSchedules.Title = "{Schedules}";
            // 
            // pwCloseBar1
            // 
            this.pwCloseBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pwCloseBar1.BackColor = System.Drawing.Color.Transparent;
            this.pwCloseBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pwCloseBar1.BackgroundImage")));
            this.pwCloseBar1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pwCloseBar1.Location = new System.Drawing.Point(867, 1);
            this.pwCloseBar1.Margin = new System.Windows.Forms.Padding(0);
            this.pwCloseBar1.Name = "pwCloseBar1";
            this.pwCloseBar1.Size = new System.Drawing.Size(64, 24);
            this.pwCloseBar1.TabIndex = 10;
            // 
            // lbVersion
            // 
            this.lbVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbVersion.BackColor = System.Drawing.Color.Transparent;
            this.lbVersion.ForeColor = System.Drawing.Color.DimGray;
            this.lbVersion.Location = new System.Drawing.Point(755, 67);
            this.lbVersion.Margin = new System.Windows.Forms.Padding(0);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(176, 11);
            this.lbVersion.TabIndex = 11;
            this.lbVersion.Text = "version info";
            this.lbVersion.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.lbVersion.UseMnemonic = false;
            // 
            // lbReleaseStatus
            // 
            this.lbReleaseStatus.BackColor = System.Drawing.Color.Transparent;
            this.lbReleaseStatus.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbReleaseStatus.ForeColor = System.Drawing.Color.Firebrick;
            this.lbReleaseStatus.Location = new System.Drawing.Point(271, 20);
            this.lbReleaseStatus.Name = "lbReleaseStatus";
            this.lbReleaseStatus.Size = new System.Drawing.Size(334, 38);
            this.lbReleaseStatus.TabIndex = 12;
            this.lbReleaseStatus.Text = "?";
            this.lbReleaseStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbReleaseStatus.Visible = false;
            // 
            // lbCustomTitle
            // 
            this.lbCustomTitle.AutoSize = true;
            this.lbCustomTitle.BackColor = System.Drawing.Color.Transparent;
            this.lbCustomTitle.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCustomTitle.Location = new System.Drawing.Point(256, 28);
            this.lbCustomTitle.Name = "lbCustomTitle";
            this.lbCustomTitle.Size = new System.Drawing.Size(0, 33);
            this.lbCustomTitle.TabIndex = 13;
            // 
            // TopToolBar
            // 
            this.BackgroundImage = Properties.Resources.topbar_bg2;
            this.Controls.Add(this.lbCustomTitle);
            this.Controls.Add(this.lbReleaseStatus);
            this.Controls.Add(this.btSchedules);
            this.Controls.Add(this.pwCloseBar1);
            this.Controls.Add(this.btReports);
            this.Controls.Add(this.pbCustomLogo);
            this.Controls.Add(this.piLogo);
            this.Controls.Add(this.lbVersion);
            this.Name = "TopToolBar";
            this.Size = new System.Drawing.Size(930, 80);
            this.ButtonPressed += new System.EventHandler(this.TopToolBar_ButtonPressed);
            this.Load += new System.EventHandler(this.TopToolBar_Load);
            this.DoubleClick += new System.EventHandler(this.TopToolBar_DoubleClick);
            ((System.ComponentModel.ISupportInitialize)(this.piLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCustomLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
