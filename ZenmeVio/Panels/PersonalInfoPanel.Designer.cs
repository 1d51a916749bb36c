namespace ZenmeVio.Panels 
{
	partial class PersonalInfoPanel 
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PersonalInfoPanel));
			this.label1 = new System.Windows.Forms.Label();
			this.pnPersonalInfo = new Valnelix.UI.Controls.PWPanel();
			this.lkLicenseAgreement = new System.Windows.Forms.LinkLabel();
			this.pnUsageData = new Valnelix.UI.Controls.PWPanel();
			this.btSave = new Valnelix.UI.Controls.PWImageControl();
			this.tmMessageBox = new System.Windows.Forms.Timer(this.components);
			this.ctEmailUpdate = new ValdeTor.Controls.PersonalInfoPanel();
			this.ctUsageData = new ValdeTor.Controls.PersonalInfoPanel();
			this.ctPersonalInfo = new ValdeTor.Controls.PersonalInfoPanel();
			this.pnPersonalInfo.SuspendLayout();
			this.pnUsageData.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnBottom
			// 
			this.pnBottom.Location = new System.Drawing.Point(0, 458);
			this.pnBottom.Size = new System.Drawing.Size(1044, 80);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(18, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "{ }";
			// 
			// pnPersonalInfo
			// 
			this.pnPersonalInfo.Controls.Add(this.ctPersonalInfo);
			this.pnPersonalInfo.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnPersonalInfo.Location = new System.Drawing.Point(0, 13);
			this.pnPersonalInfo.Name = "pnPersonalInfo";
			this.pnPersonalInfo.Padding = new System.Windows.Forms.Padding(10);
			this.pnPersonalInfo.Size = new System.Drawing.Size(481, 445);
			this.pnPersonalInfo.TabIndex = 9;
			// 
			// lkLicenseAgreement
			// 
			this.lkLicenseAgreement.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lkLicenseAgreement.AutoSize = true;
			this.lkLicenseAgreement.Location = new System.Drawing.Point(13, 369);
			this.lkLicenseAgreement.Name = "lkLicenseAgreement";
			this.lkLicenseAgreement.Size = new System.Drawing.Size(105, 13);
			this.lkLicenseAgreement.TabIndex = 10;
			this.lkLicenseAgreement.TabStop = true;
			this.lkLicenseAgreement.Text = "{License agreement}";
			this.lkLicenseAgreement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lkLicenseAgreement_LinkClicked);
			// 
			// pnUsageData
			// 
			this.pnUsageData.Controls.Add(this.btSave);
			this.pnUsageData.Controls.Add(this.ctEmailUpdate);
			this.pnUsageData.Controls.Add(this.lkLicenseAgreement);
			this.pnUsageData.Controls.Add(this.ctUsageData);
			this.pnUsageData.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnUsageData.Location = new System.Drawing.Point(481, 13);
			this.pnUsageData.Name = "pnUsageData";
			this.pnUsageData.Padding = new System.Windows.Forms.Padding(10, 40, 10, 0);
			this.pnUsageData.Size = new System.Drawing.Size(480, 445);
			this.pnUsageData.TabIndex = 10;
			// 
			// btSave
			// 
			this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btSave.BackColor = System.Drawing.Color.Transparent;
			this.btSave.Font = Valnelix.UI.Util.Font;
			this.btSave.ForeColor = System.Drawing.Color.Black;
			this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
			this.btSave.ImageInflation = 0;
			this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btSave.Location = new System.Drawing.Point(380, 402);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(90, 21);
			this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
			this.btSave.StatusSize = 0;
			this.btSave.TabIndex = 24;
			this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btSave.TextTop = 0;
			this.btSave.Title = "{Save}";
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			// 
			// tmMessageBox
			// 
			this.tmMessageBox.Interval = 1000;
			this.tmMessageBox.Tick += new System.EventHandler(this.tmMessageBox_Tick);
			// 
			// ctEmailUpdate
			// 
			this.ctEmailUpdate.BackColor = System.Drawing.Color.Transparent;
			this.ctEmailUpdate.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctEmailUpdate.IsValid = false;
			this.ctEmailUpdate.Location = new System.Drawing.Point(10, 127);
			this.ctEmailUpdate.Name = "ctEmailUpdate";
			this.ctEmailUpdate.Padding = new System.Windows.Forms.Padding(10);
			this.ctEmailUpdate.Size = new System.Drawing.Size(460, 130);
			this.ctEmailUpdate.TabIndex = 11;
			this.ctEmailUpdate.CheckChanged += new System.EventHandler(this.ctEmailUpdate_CheckChanged);
			// 
			// ctUsageData
			// 
			this.ctUsageData.BackColor = System.Drawing.Color.Transparent;
			this.ctUsageData.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctUsageData.IsValid = false;
			this.ctUsageData.Location = new System.Drawing.Point(10, 40);
			this.ctUsageData.Name = "ctUsageData";
			this.ctUsageData.Padding = new System.Windows.Forms.Padding(0, 0, 0, 20);
			this.ctUsageData.Size = new System.Drawing.Size(460, 87);
			this.ctUsageData.TabIndex = 5;
			this.ctUsageData.CheckChanged += new System.EventHandler(this.ctUsageData_CheckChanged);
			// 
			// ctPersonalInfo
			// 
			this.ctPersonalInfo.BackColor = System.Drawing.Color.Transparent;
			this.ctPersonalInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctPersonalInfo.IsValid = false;
			this.ctPersonalInfo.Location = new System.Drawing.Point(10, 10);
			this.ctPersonalInfo.Name = "ctPersonalInfo";
			this.ctPersonalInfo.Size = new System.Drawing.Size(461, 377);
			this.ctPersonalInfo.TabIndex = 5;
			this.ctPersonalInfo.CheckChanged += new System.EventHandler(this.ctPersonalInfo_CheckChanged);
			// 
			// PersonalInfoPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.pnUsageData);
			this.Controls.Add(this.pnPersonalInfo);
			this.Controls.Add(this.label1);
			this.Name = "PersonalInfoPanel";
			this.Size = new System.Drawing.Size(1044, 538);
			this.Title = "{Settings / Personal info}";
			this.Controls.SetChildIndex(this.pnBottom, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.pnPersonalInfo, 0);
			this.Controls.SetChildIndex(this.pnUsageData, 0);
			this.pnPersonalInfo.ResumeLayout(false);
			this.pnUsageData.ResumeLayout(false);
			this.pnUsageData.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private Valnelix.UI.Controls.PWPanel pnPersonalInfo;
		private Valnelix.UI.Controls.PWPanel pnUsageData;
		private System.Windows.Forms.LinkLabel lkLicenseAgreement;
		private ValdeTor.Controls.PersonalInfoPanel ctPersonalInfo;
		private ValdeTor.Controls.PersonalInfoPanel ctUsageData;
		private System.Windows.Forms.Timer tmMessageBox;
		private ValdeTor.Controls.PersonalInfoPanel ctEmailUpdate;
		private Valnelix.UI.Controls.PWImageControl btSave;

	}
}
