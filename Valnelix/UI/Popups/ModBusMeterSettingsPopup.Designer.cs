namespace Valnelix.UI.Popups
{
    partial class ModBusMeterSettingsPopup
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnModule = new Valnelix.UI.Controls.PWPanel();
            this.label13 = new System.Windows.Forms.Label();
            this.lbTotalProductionUnit = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.cbLogInterval = new Valnelix.UI.Controls.PWComboBox();
            this.lbTotalUsageUnit = new System.Windows.Forms.Label();
            this.lbProductionUnit = new System.Windows.Forms.Label();
            this.lbUsageUnit = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbTotalProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.tbType = new Valnelix.UI.Controls.PWTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.lbImage = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbMeterModel = new Valnelix.UI.Controls.PWTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbBusAddress = new Valnelix.UI.Controls.PWNumberBox();
            this.tbTcpModule = new Valnelix.UI.Controls.PWTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbIpAddress = new Valnelix.UI.Controls.PWTextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.tbTcpPort = new Valnelix.UI.Controls.PWNumberBox();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnModule.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.label11);
            this.pnSettingsMain.Controls.Add(this.tbTcpPort);
            this.pnSettingsMain.Controls.Add(this.tbIpAddress);
            this.pnSettingsMain.Controls.Add(this.label8);
            this.pnSettingsMain.Controls.Add(this.tbTcpModule);
            this.pnSettingsMain.Controls.Add(this.label7);
            this.pnSettingsMain.Controls.Add(this.label5);
            this.pnSettingsMain.Controls.Add(this.tbBusAddress);
            this.pnSettingsMain.Controls.Add(this.pnModule);
            this.pnSettingsMain.Controls.Add(this.tbMeterModel);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Size = new System.Drawing.Size(381, 223);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(279, 10);
            // 
            // btSave
            // 
            this.btSave.Enabled = false;
            this.btSave.Location = new System.Drawing.Point(176, 10);
            // 
            // btEventScriptTest
            // 
            this.btEventScriptTest.Location = new System.Drawing.Point(269, 29);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(381, 351);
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
            this.bbBottom.Location = new System.Drawing.Point(2, 378);
            this.bbBottom.Size = new System.Drawing.Size(381, 10);
            // 
            // pnModule
            // 
            this.pnModule.Controls.Add(this.label13);
            this.pnModule.Controls.Add(this.lbTotalProductionUnit);
            this.pnModule.Controls.Add(this.label12);
            this.pnModule.Controls.Add(this.tbName);
            this.pnModule.Controls.Add(this.cbLogInterval);
            this.pnModule.Controls.Add(this.lbUsageUnit);
            this.pnModule.Controls.Add(this.label9);
            this.pnModule.Controls.Add(this.tbTotalProduction);
            this.pnModule.Controls.Add(this.tbType);
            this.pnModule.Controls.Add(this.label10);
            this.pnModule.Controls.Add(this.label4);
            this.pnModule.Controls.Add(this.tbTotalUsage);
            this.pnModule.Controls.Add(this.label3);
            this.pnModule.Controls.Add(this.tbUsage);
            this.pnModule.Controls.Add(this.lbImage);
            this.pnModule.Controls.Add(this.label6);
            this.pnModule.Controls.Add(this.tbProduction);
            this.pnModule.Controls.Add(this.lbProductionUnit);
            this.pnModule.Controls.Add(this.lbTotalUsageUnit);
            this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnModule.Location = new System.Drawing.Point(0, 0);
            this.pnModule.Name = "pnModule";
            this.pnModule.Size = new System.Drawing.Size(381, 122);
            this.pnModule.TabIndex = 6;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(311, 40);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(54, 13);
            this.label13.TabIndex = 77;
            this.label13.Text = "{minutes}";
            // 
            // lbTotalProductionUnit
            // 
            this.lbTotalProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTotalProductionUnit.AutoSize = true;
            this.lbTotalProductionUnit.Location = new System.Drawing.Point(339, 92);
            this.lbTotalProductionUnit.Name = "lbTotalProductionUnit";
            this.lbTotalProductionUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalProductionUnit.TabIndex = 74;
            this.lbTotalProductionUnit.Text = "{kWh}";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(270, 21);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(93, 13);
            this.label12.TabIndex = 76;
            this.label12.Text = "{Logging interval}";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(150, 37);
            this.tbName.Name = "tbName";
            this.tbName.ReadOnly = true;
            this.tbName.Size = new System.Drawing.Size(116, 21);
            this.tbName.TabIndex = 1;
            // 
            // cbLogInterval
            // 
            this.cbLogInterval.Data = null;
            this.cbLogInterval.DisplayMember = "Title";
            this.cbLogInterval.Enabled = false;
            this.cbLogInterval.FormattingEnabled = true;
            this.cbLogInterval.Location = new System.Drawing.Point(273, 37);
            this.cbLogInterval.Name = "cbLogInterval";
            this.cbLogInterval.SelectedItem = null;
            this.cbLogInterval.Size = new System.Drawing.Size(37, 21);
            this.cbLogInterval.TabIndex = 75;
            this.cbLogInterval.ValueMember = "DataValue";
            this.cbLogInterval.SelectedIndexChanged += new System.EventHandler(this.cbLogInterval_SelectedIndexChanged);
            // 
            // lbTotalUsageUnit
            // 
            this.lbTotalUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTotalUsageUnit.AutoSize = true;
            this.lbTotalUsageUnit.Location = new System.Drawing.Point(232, 92);
            this.lbTotalUsageUnit.Name = "lbTotalUsageUnit";
            this.lbTotalUsageUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalUsageUnit.TabIndex = 73;
            this.lbTotalUsageUnit.Text = "{kWh}";
            // 
            // lbProductionUnit
            // 
            this.lbProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbProductionUnit.AutoSize = true;
            this.lbProductionUnit.Location = new System.Drawing.Point(134, 92);
            this.lbProductionUnit.Name = "lbProductionUnit";
            this.lbProductionUnit.Size = new System.Drawing.Size(27, 13);
            this.lbProductionUnit.TabIndex = 72;
            this.lbProductionUnit.Text = "{W}";
            // 
            // lbUsageUnit
            // 
            this.lbUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbUsageUnit.AutoSize = true;
            this.lbUsageUnit.Location = new System.Drawing.Point(53, 92);
            this.lbUsageUnit.Name = "lbUsageUnit";
            this.lbUsageUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUsageUnit.TabIndex = 71;
            this.lbUsageUnit.Text = "{W}";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(273, 73);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 13);
            this.label9.TabIndex = 70;
            this.label9.Text = "{Total production}";
            // 
            // tbTotalProduction
            // 
            this.tbTotalProduction.AcceptNegative = false;
            this.tbTotalProduction.Location = new System.Drawing.Point(276, 89);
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
            this.tbType.Size = new System.Drawing.Size(79, 21);
            this.tbType.TabIndex = 0;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(167, 73);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 13);
            this.label10.TabIndex = 68;
            this.label10.Text = "{Total usage}";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 73);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 64;
            this.label4.Text = "{Usage}";
            // 
            // tbTotalUsage
            // 
            this.tbTotalUsage.AcceptNegative = false;
            this.tbTotalUsage.Location = new System.Drawing.Point(170, 89);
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
            this.tbUsage.Location = new System.Drawing.Point(9, 89);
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
            this.lbImage.Image = Images.icon_48_appliance;
            this.lbImage.Location = new System.Drawing.Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 26;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(81, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 66;
            this.label6.Text = "{Production}";
            // 
            // tbProduction
            // 
            this.tbProduction.AcceptNegative = false;
            this.tbProduction.FormatString = "0";
            this.tbProduction.Location = new System.Drawing.Point(84, 89);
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
            this.label1.Location = new System.Drawing.Point(147, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 59;
            this.label1.Text = "{Name}";
            // 
            // tbMeterModel
            // 
            this.tbMeterModel.Location = new System.Drawing.Point(9, 147);
            this.tbMeterModel.Name = "tbMeterModel";
            this.tbMeterModel.ReadOnly = true;
            this.tbMeterModel.Size = new System.Drawing.Size(96, 21);
            this.tbMeterModel.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 131);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 63;
            this.label2.Text = "{Model}";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(112, 131);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 13);
            this.label5.TabIndex = 66;
            this.label5.Text = "{Bus address}";
            // 
            // tbBusAddress
            // 
            this.tbBusAddress.AcceptNegative = false;
            this.tbBusAddress.FormatString = "0";
            this.tbBusAddress.Location = new System.Drawing.Point(115, 147);
            this.tbBusAddress.MaxLength = 12;
            this.tbBusAddress.Name = "tbBusAddress";
            this.tbBusAddress.ReadOnly = true;
            this.tbBusAddress.Size = new System.Drawing.Size(45, 21);
            this.tbBusAddress.TabIndex = 65;
            this.tbBusAddress.Text = "0";
            this.tbBusAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbBusAddress.Value = 0D;
            // 
            // tbTcpModule
            // 
            this.tbTcpModule.Location = new System.Drawing.Point(9, 191);
            this.tbTcpModule.Name = "tbTcpModule";
            this.tbTcpModule.ReadOnly = true;
            this.tbTcpModule.Size = new System.Drawing.Size(96, 21);
            this.tbTcpModule.TabIndex = 67;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 175);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(73, 13);
            this.label7.TabIndex = 68;
            this.label7.Text = "{TCP module}";
            // 
            // tbIpAddress
            // 
            this.tbIpAddress.Location = new System.Drawing.Point(115, 191);
            this.tbIpAddress.Name = "tbIpAddress";
            this.tbIpAddress.ReadOnly = true;
            this.tbIpAddress.Size = new System.Drawing.Size(96, 21);
            this.tbIpAddress.TabIndex = 69;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(112, 175);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(68, 13);
            this.label8.TabIndex = 70;
            this.label8.Text = "{IP address}";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(219, 175);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(59, 13);
            this.label11.TabIndex = 72;
            this.label11.Text = "{TCP port}";
            // 
            // tbTcpPort
            // 
            this.tbTcpPort.AcceptNegative = false;
            this.tbTcpPort.FormatString = "0";
            this.tbTcpPort.Location = new System.Drawing.Point(222, 191);
            this.tbTcpPort.MaxLength = 12;
            this.tbTcpPort.Name = "tbTcpPort";
            this.tbTcpPort.ReadOnly = true;
            this.tbTcpPort.Size = new System.Drawing.Size(45, 21);
            this.tbTcpPort.TabIndex = 71;
            this.tbTcpPort.Text = "0";
            this.tbTcpPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTcpPort.Value = 0D;
            // 
            // ModBusMeterSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(385, 390);
            this.DefaultButtonVisible = true;
            this.Name = "ModBusMeterSettingsPopup";
            this.Text = "{Meter settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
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
        protected Valnelix.UI.Controls.PWTextBox tbMeterModel;
        protected System.Windows.Forms.Label label2;
        protected Valnelix.UI.Controls.PWTextBox tbType;
        protected System.Windows.Forms.Label label9;
        private Valnelix.UI.Controls.PWNumberBox tbTotalProduction;
        protected System.Windows.Forms.Label label10;
        protected System.Windows.Forms.Label label4;
        private Valnelix.UI.Controls.PWNumberBox tbTotalUsage;
        private Valnelix.UI.Controls.PWNumberBox tbUsage;
        protected System.Windows.Forms.Label label6;
        private Valnelix.UI.Controls.PWNumberBox tbProduction;
        private System.Windows.Forms.Label lbTotalProductionUnit;
        private System.Windows.Forms.Label lbTotalUsageUnit;
        private System.Windows.Forms.Label lbProductionUnit;
        private System.Windows.Forms.Label lbUsageUnit;
        protected System.Windows.Forms.Label label5;
        private Valnelix.UI.Controls.PWNumberBox tbBusAddress;
        protected System.Windows.Forms.Label label11;
        private Valnelix.UI.Controls.PWNumberBox tbTcpPort;
        protected Valnelix.UI.Controls.PWTextBox tbIpAddress;
        protected System.Windows.Forms.Label label8;
        protected Valnelix.UI.Controls.PWTextBox tbTcpModule;
        protected System.Windows.Forms.Label label7;
        protected System.Windows.Forms.Label label12;
        private Valnelix.UI.Controls.PWComboBox cbLogInterval;
        protected System.Windows.Forms.Label label13;
    }
}
