namespace Valnelix.UI.Popups {
	partial class P1MeterSettingsPopup {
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(P1MeterSettingsPopup));
			this.pnModule = new Valnelix.UI.Controls.PWPanel();
			this.lbTotalProductionUnit = new System.Windows.Forms.Label();
			this.lbTotalUsageUnit = new System.Windows.Forms.Label();
			this.lbProductionUnit = new System.Windows.Forms.Label();
			this.lbUsageUnit = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.tbTotalProduction = new Valnelix.UI.Controls.PWNumberBox();
			this.tbType = new Valnelix.UI.Controls.PWTextBox();
			this.tbFirmware = new Valnelix.UI.Controls.PWTextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tbName = new Valnelix.UI.Controls.PWTextBox();
			this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
			this.lbImage = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tbProduction = new Valnelix.UI.Controls.PWNumberBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btViewData = new Valnelix.UI.Controls.PWTextButton();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			this.pnModule.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Controls.Add(this.btViewData);
			this.pnSettingsMain.Controls.Add(this.pnModule);
			this.pnSettingsMain.Size = new System.Drawing.Size(381, 154);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(280, 10);
			// 
			// btSave
			// 
			this.btSave.Enabled = false;
			this.btSave.Location = new System.Drawing.Point(177, 10);
			// 
			// btEventScriptTest
			// 
			this.btEventScriptTest.Location = new System.Drawing.Point(269, 29);
			// 
			// pnMain
			// 
			this.pnMain.Size = new System.Drawing.Size(381, 282);
			// 
			// _lbTitle
			// 
			this._lbTitle.Size = new System.Drawing.Size(147, 19);
			this._lbTitle.Text = "{Meter settings}";
			// 
			// bbTop
			// 
			this.bbTop.Size = new System.Drawing.Size(381, 25);
			// 
			// btClose
			// 
			this.btClose.Location = new System.Drawing.Point(370, 2);
			// 
			// bbBottom
			// 
			this.bbBottom.Location = new System.Drawing.Point(2, 309);
			this.bbBottom.Size = new System.Drawing.Size(381, 10);
			// 
			// pnModule
			// 
			this.pnModule.Controls.Add(this.lbTotalProductionUnit);
			this.pnModule.Controls.Add(this.lbTotalUsageUnit);
			this.pnModule.Controls.Add(this.lbProductionUnit);
			this.pnModule.Controls.Add(this.lbUsageUnit);
			this.pnModule.Controls.Add(this.label9);
			this.pnModule.Controls.Add(this.tbTotalProduction);
			this.pnModule.Controls.Add(this.tbType);
			this.pnModule.Controls.Add(this.tbFirmware);
			this.pnModule.Controls.Add(this.label10);
			this.pnModule.Controls.Add(this.label2);
			this.pnModule.Controls.Add(this.label4);
			this.pnModule.Controls.Add(this.tbName);
			this.pnModule.Controls.Add(this.tbTotalUsage);
			this.pnModule.Controls.Add(this.label3);
			this.pnModule.Controls.Add(this.tbUsage);
			this.pnModule.Controls.Add(this.lbImage);
			this.pnModule.Controls.Add(this.label6);
			this.pnModule.Controls.Add(this.tbProduction);
			this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnModule.Location = new System.Drawing.Point(0, 0);
			this.pnModule.Name = "pnModule";
			this.pnModule.Size = new System.Drawing.Size(381, 122);
			this.pnModule.TabIndex = 6;
			// 
			// lbTotalProductionUnit
			// 
			this.lbTotalProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lbTotalProductionUnit.AutoSize = true;
			this.lbTotalProductionUnit.Location = new System.Drawing.Point(339, 87);
			this.lbTotalProductionUnit.Name = "lbTotalProductionUnit";
			this.lbTotalProductionUnit.Size = new System.Drawing.Size(38, 13);
			this.lbTotalProductionUnit.TabIndex = 74;
			this.lbTotalProductionUnit.Text = "{kWh}";
			// 
			// lbTotalUsageUnit
			// 
			this.lbTotalUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lbTotalUsageUnit.AutoSize = true;
			this.lbTotalUsageUnit.Location = new System.Drawing.Point(232, 87);
			this.lbTotalUsageUnit.Name = "lbTotalUsageUnit";
			this.lbTotalUsageUnit.Size = new System.Drawing.Size(38, 13);
			this.lbTotalUsageUnit.TabIndex = 73;
			this.lbTotalUsageUnit.Text = "{kWh}";
			// 
			// lbProductionUnit
			// 
			this.lbProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lbProductionUnit.AutoSize = true;
			this.lbProductionUnit.Location = new System.Drawing.Point(133, 87);
			this.lbProductionUnit.Name = "lbProductionUnit";
			this.lbProductionUnit.Size = new System.Drawing.Size(27, 13);
			this.lbProductionUnit.TabIndex = 72;
			this.lbProductionUnit.Text = "{W}";
			// 
			// lbUsageUnit
			// 
			this.lbUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lbUsageUnit.AutoSize = true;
			this.lbUsageUnit.Location = new System.Drawing.Point(53, 87);
			this.lbUsageUnit.Name = "lbUsageUnit";
			this.lbUsageUnit.Size = new System.Drawing.Size(27, 13);
			this.lbUsageUnit.TabIndex = 71;
			this.lbUsageUnit.Text = "{W}";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(273, 68);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(95, 13);
			this.label9.TabIndex = 70;
			this.label9.Text = "{Total production}";
			// 
			// tbTotalProduction
			// 
			this.tbTotalProduction.AcceptNegative = false;
			this.tbTotalProduction.Location = new System.Drawing.Point(276, 84);
			this.tbTotalProduction.MaxLength = 12;
			this.tbTotalProduction.Name = "tbTotalProduction";
			this.tbTotalProduction.ReadOnly = true;
			this.tbTotalProduction.Size = new System.Drawing.Size(64, 21);
			this.tbTotalProduction.TabIndex = 69;
			this.tbTotalProduction.Text = "0,00";
			this.tbTotalProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbTotalProduction.Value = 0D;
			// 
			// tbType
			// 
			this.tbType.Location = new System.Drawing.Point(63, 37);
			this.tbType.Name = "tbType";
			this.tbType.ReadOnly = true;
			this.tbType.Size = new System.Drawing.Size(89, 21);
			this.tbType.TabIndex = 0;
			// 
			// tbFirmware
			// 
			this.tbFirmware.Location = new System.Drawing.Point(285, 37);
			this.tbFirmware.Name = "tbFirmware";
			this.tbFirmware.ReadOnly = true;
			this.tbFirmware.Size = new System.Drawing.Size(88, 21);
			this.tbFirmware.TabIndex = 3;
			this.tbFirmware.Visible = false;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(167, 68);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(73, 13);
			this.label10.TabIndex = 68;
			this.label10.Text = "{Total usage}";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(282, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(61, 13);
			this.label2.TabIndex = 63;
			this.label2.Text = "{Firmware}";
			this.label2.Visible = false;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 68);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(47, 13);
			this.label4.TabIndex = 64;
			this.label4.Text = "{Usage}";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(158, 37);
			this.tbName.Name = "tbName";
			this.tbName.ReadOnly = true;
			this.tbName.Size = new System.Drawing.Size(121, 21);
			this.tbName.TabIndex = 1;
			// 
			// tbTotalUsage
			// 
			this.tbTotalUsage.AcceptNegative = false;
			this.tbTotalUsage.Location = new System.Drawing.Point(170, 84);
			this.tbTotalUsage.MaxLength = 12;
			this.tbTotalUsage.Name = "tbTotalUsage";
			this.tbTotalUsage.ReadOnly = true;
			this.tbTotalUsage.Size = new System.Drawing.Size(64, 21);
			this.tbTotalUsage.TabIndex = 67;
			this.tbTotalUsage.Text = "0,00";
			this.tbTotalUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbTotalUsage.Value = 0D;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(60, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(41, 13);
			this.label3.TabIndex = 60;
			this.label3.Text = "{Type}";
			// 
			// tbUsage
			// 
			this.tbUsage.AcceptNegative = false;
			this.tbUsage.FormatString = "0";
			this.tbUsage.Location = new System.Drawing.Point(9, 84);
			this.tbUsage.MaxLength = 12;
			this.tbUsage.Name = "tbUsage";
			this.tbUsage.ReadOnly = true;
			this.tbUsage.Size = new System.Drawing.Size(45, 21);
			this.tbUsage.TabIndex = 63;
			this.tbUsage.Text = "0";
			this.tbUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbUsage.Value = 0D;
			// 
			// lbImage
			// 
			this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
			this.lbImage.Location = new System.Drawing.Point(7, 8);
			this.lbImage.Name = "lbImage";
			this.lbImage.Size = new System.Drawing.Size(50, 50);
			this.lbImage.TabIndex = 26;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(81, 68);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(68, 13);
			this.label6.TabIndex = 66;
			this.label6.Text = "{Production}";
			// 
			// tbProduction
			// 
			this.tbProduction.AcceptNegative = false;
			this.tbProduction.FormatString = "0";
			this.tbProduction.Location = new System.Drawing.Point(84, 84);
			this.tbProduction.MaxLength = 12;
			this.tbProduction.Name = "tbProduction";
			this.tbProduction.ReadOnly = true;
			this.tbProduction.Size = new System.Drawing.Size(50, 21);
			this.tbProduction.TabIndex = 65;
			this.tbProduction.Text = "0";
			this.tbProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbProduction.Value = 0D;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(155, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 59;
			this.label1.Text = "{Name}";
			// 
			// btViewData
			// 
			this.btViewData.BackColor = System.Drawing.Color.Transparent;
			this.btViewData.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btViewData.ForeColor = System.Drawing.Color.Black;
			this.btViewData.Image = ((System.Drawing.Image)(resources.GetObject("btViewData.Image")));
			this.btViewData.ImageInflation = 0;
			this.btViewData.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btViewData.Location = new System.Drawing.Point(9, 125);
			this.btViewData.Margin = new System.Windows.Forms.Padding(0);
			this.btViewData.Name = "btViewData";
			this.btViewData.Size = new System.Drawing.Size(90, 21);
			this.btViewData.StatusLocation = new System.Drawing.Point(0, 0);
			this.btViewData.StatusSize = 0;
			this.btViewData.TabIndex = 71;
			this.btViewData.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btViewData.TextTop = 0;
			this.btViewData.Title = "{Data}";
			this.btViewData.Click += new System.EventHandler(this.btViewData_Click);
			// 
			// P1MeterSettingsPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(385, 321);
			this.DefaultButtonVisible = true;
			this.Name = "P1MeterSettingsPopup";
			this.Text = "{Meter settings}";
			this.pnSettingsMain.ResumeLayout(false);
			this.pnMain.ResumeLayout(false);
			this.pnModule.ResumeLayout(false);
			this.pnModule.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected Valnelix.UI.Controls.PWPanel pnModule;
		protected System.Windows.Forms.Label lbImage;
		protected Valnelix.UI.Controls.PWTextBox tbName;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Label label1;
		protected Valnelix.UI.Controls.PWTextBox tbFirmware;
		protected System.Windows.Forms.Label label2;
		protected Valnelix.UI.Controls.PWTextBox tbType;
		private Valnelix.UI.Controls.PWTextButton btViewData;
		protected System.Windows.Forms.Label label9;
		private UI.Controls.PWNumberBox tbTotalProduction;
		protected System.Windows.Forms.Label label10;
		protected System.Windows.Forms.Label label4;
		private UI.Controls.PWNumberBox tbTotalUsage;
		private UI.Controls.PWNumberBox tbUsage;
		protected System.Windows.Forms.Label label6;
		private UI.Controls.PWNumberBox tbProduction;
		private System.Windows.Forms.Label lbTotalProductionUnit;
		private System.Windows.Forms.Label lbTotalUsageUnit;
		private System.Windows.Forms.Label lbProductionUnit;
		private System.Windows.Forms.Label lbUsageUnit;
	}
}
