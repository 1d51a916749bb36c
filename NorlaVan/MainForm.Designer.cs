namespace NorlaVan
{
    partial class MainForm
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
            if (disposing && (components != null)) {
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btListDB = new System.Windows.Forms.Button();
            this.btListPorts = new System.Windows.Forms.Button();
            this.cbComPorts = new Valnelix.UI.Controls.PWComboBox();
            this.btListNC = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lvModules = new Valnelix.UI.Controls.PWListView();
            this.panel4 = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.udResetDelay = new System.Windows.Forms.NumericUpDown();
            this.btResetGo = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btSwitchOff = new System.Windows.Forms.Button();
            this.btSwitchOn = new System.Windows.Forms.Button();
            this.gbLogData = new System.Windows.Forms.GroupBox();
            this.bt_eraselog = new System.Windows.Forms.Button();
            this.btRetrieve = new System.Windows.Forms.Button();
            this.lbStatus = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cbStatusMessages = new Valnelix.UI.Controls.PWComboBox();
            this.lbParts = new System.Windows.Forms.Label();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.tmState = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udResetDelay)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.gbLogData.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btListDB);
            this.panel1.Controls.Add(this.btListPorts);
            this.panel1.Controls.Add(this.cbComPorts);
            this.panel1.Controls.Add(this.btListNC);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(578, 48);
            this.panel1.TabIndex = 0;
            // 
            // btListDB
            // 
            this.btListDB.Location = new System.Drawing.Point(335, 10);
            this.btListDB.Name = "btListDB";
            this.btListDB.Size = new System.Drawing.Size(60, 23);
            this.btListDB.TabIndex = 3;
            this.btListDB.Text = "List DB";
            this.btListDB.UseVisualStyleBackColor = true;
            this.btListDB.Click += new System.EventHandler(this.btListDB_Click);
            // 
            // btListPorts
            // 
            this.btListPorts.Location = new System.Drawing.Point(3, 10);
            this.btListPorts.Name = "btListPorts";
            this.btListPorts.Size = new System.Drawing.Size(26, 23);
            this.btListPorts.TabIndex = 2;
            this.btListPorts.Text = "...";
            this.btListPorts.UseVisualStyleBackColor = true;
            this.btListPorts.Click += new System.EventHandler(this.btListPorts_Click);
            // 
            // cbComPorts
            // 
            this.cbComPorts.Data = null;
            this.cbComPorts.DisplayMember = "Title";
            this.cbComPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbComPorts.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbComPorts.FormattingEnabled = true;
            this.cbComPorts.Location = new System.Drawing.Point(35, 11);
            this.cbComPorts.Name = "cbComPorts";
            this.cbComPorts.SelectedItem = null;
            this.cbComPorts.Size = new System.Drawing.Size(229, 21);
            this.cbComPorts.TabIndex = 1;
            this.cbComPorts.ValueMember = "DataValue";
            this.cbComPorts.DropDown += new System.EventHandler(this.cbComPorts_DropDown);
            this.cbComPorts.DropDownClosed += new System.EventHandler(this.cbComPorts_DropDownClosed);
            // 
            // btListNC
            // 
            this.btListNC.Location = new System.Drawing.Point(269, 10);
            this.btListNC.Name = "btListNC";
            this.btListNC.Size = new System.Drawing.Size(60, 23);
            this.btListNC.TabIndex = 0;
            this.btListNC.Text = "List NC";
            this.btListNC.UseVisualStyleBackColor = true;
            this.btListNC.Click += new System.EventHandler(this.btStart_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lvModules);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 48);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(578, 306);
            this.panel2.TabIndex = 1;
            // 
            // lvModules
            // 
            this.lvModules.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvModules.FullRowSelect = true;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new System.Drawing.Point(0, 0);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(578, 214);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 3;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.SelectedIndexChanged += new System.EventHandler(this.lvModules_SelectedIndexChanged);
            this.lvModules.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvModules_MouseDoubleClick);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.groupBox3);
            this.panel4.Controls.Add(this.groupBox2);
            this.panel4.Controls.Add(this.gbLogData);
            this.panel4.Controls.Add(this.lbStatus);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel4.Location = new System.Drawing.Point(0, 214);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.panel4.Size = new System.Drawing.Size(578, 71);
            this.panel4.TabIndex = 4;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.udResetDelay);
            this.groupBox3.Controls.Add(this.btResetGo);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox3.Location = new System.Drawing.Point(326, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(103, 71);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Reset";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Delay";
            // 
            // udResetDelay
            // 
            this.udResetDelay.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.udResetDelay.Location = new System.Drawing.Point(6, 37);
            this.udResetDelay.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udResetDelay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udResetDelay.Name = "udResetDelay";
            this.udResetDelay.Size = new System.Drawing.Size(44, 20);
            this.udResetDelay.TabIndex = 5;
            this.udResetDelay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.udResetDelay.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // btResetGo
            // 
            this.btResetGo.Location = new System.Drawing.Point(55, 37);
            this.btResetGo.Name = "btResetGo";
            this.btResetGo.Size = new System.Drawing.Size(39, 21);
            this.btResetGo.TabIndex = 4;
            this.btResetGo.Text = "Go";
            this.btResetGo.UseVisualStyleBackColor = true;
            this.btResetGo.Click += new System.EventHandler(this.btResetGo_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btSwitchOff);
            this.groupBox2.Controls.Add(this.btSwitchOn);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox2.Location = new System.Drawing.Point(230, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(96, 71);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Switch";
            // 
            // btSwitchOff
            // 
            this.btSwitchOff.Location = new System.Drawing.Point(51, 37);
            this.btSwitchOff.Name = "btSwitchOff";
            this.btSwitchOff.Size = new System.Drawing.Size(39, 21);
            this.btSwitchOff.TabIndex = 4;
            this.btSwitchOff.Text = "Off";
            this.btSwitchOff.UseVisualStyleBackColor = true;
            this.btSwitchOff.Click += new System.EventHandler(this.btSwitchOff_Click);
            // 
            // btSwitchOn
            // 
            this.btSwitchOn.Location = new System.Drawing.Point(6, 37);
            this.btSwitchOn.Name = "btSwitchOn";
            this.btSwitchOn.Size = new System.Drawing.Size(39, 21);
            this.btSwitchOn.TabIndex = 3;
            this.btSwitchOn.Text = "On";
            this.btSwitchOn.UseVisualStyleBackColor = true;
            this.btSwitchOn.Click += new System.EventHandler(this.btSwitchOn_Click);
            // 
            // gbLogData
            // 
            this.gbLogData.Controls.Add(this.bt_eraselog);
            this.gbLogData.Controls.Add(this.btRetrieve);
            this.gbLogData.Dock = System.Windows.Forms.DockStyle.Left;
            this.gbLogData.Location = new System.Drawing.Point(5, 0);
            this.gbLogData.Name = "gbLogData";
            this.gbLogData.Size = new System.Drawing.Size(225, 71);
            this.gbLogData.TabIndex = 2;
            this.gbLogData.TabStop = false;
            this.gbLogData.Text = "Log data";
            this.gbLogData.Visible = false;
            // 
            // bt_eraselog
            // 
            this.bt_eraselog.Location = new System.Drawing.Point(81, 37);
            this.bt_eraselog.Name = "bt_eraselog";
            this.bt_eraselog.Size = new System.Drawing.Size(73, 21);
            this.bt_eraselog.TabIndex = 3;
            this.bt_eraselog.Text = "Erase";
            this.bt_eraselog.UseVisualStyleBackColor = true;
            this.bt_eraselog.Click += new System.EventHandler(this.bt_eraselog_Click);
            // 
            // btRetrieve
            // 
            this.btRetrieve.Location = new System.Drawing.Point(6, 37);
            this.btRetrieve.Name = "btRetrieve";
            this.btRetrieve.Size = new System.Drawing.Size(73, 21);
            this.btRetrieve.TabIndex = 2;
            this.btRetrieve.Text = "Retrieve";
            this.btRetrieve.UseVisualStyleBackColor = true;
            this.btRetrieve.Click += new System.EventHandler(this.btRetrieve_Click);
            // 
            // lbStatus
            // 
            this.lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lbStatus.Location = new System.Drawing.Point(83, 3);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(500, 14);
            this.lbStatus.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.cbStatusMessages);
            this.panel3.Controls.Add(this.lbParts);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 285);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(578, 21);
            this.panel3.TabIndex = 2;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            // 
            // cbStatusMessages
            // 
            this.cbStatusMessages.Data = null;
            this.cbStatusMessages.DisplayMember = "Title";
            this.cbStatusMessages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStatusMessages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbStatusMessages.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbStatusMessages.FormattingEnabled = true;
            this.cbStatusMessages.Location = new System.Drawing.Point(0, 0);
            this.cbStatusMessages.Name = "cbStatusMessages";
            this.cbStatusMessages.SelectedItem = null;
            this.cbStatusMessages.Size = new System.Drawing.Size(494, 21);
            this.cbStatusMessages.TabIndex = 2;
            this.cbStatusMessages.ValueMember = "DataValue";
            // 
            // lbParts
            // 
            this.lbParts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbParts.Location = new System.Drawing.Point(531, 3);
            this.lbParts.Name = "lbParts";
            this.lbParts.Size = new System.Drawing.Size(47, 14);
            this.lbParts.TabIndex = 1;
            // 
            // tmStatus
            // 
            this.tmStatus.Enabled = true;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // tmState
            // 
            this.tmState.Enabled = true;
            this.tmState.Interval = 500;
            this.tmState.Tick += new System.EventHandler(this.tmState_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(578, 354);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Valnelix Diagnose";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udResetDelay)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.gbLogData.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btListNC;
        private Valnelix.UI.Controls.PWListView lvModules;
        private Valnelix.UI.Controls.PWComboBox cbComPorts;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Timer tmStatus;
        private System.Windows.Forms.Timer tmState;
        private System.Windows.Forms.Label lbParts;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox gbLogData;
        private System.Windows.Forms.Button btRetrieve;
        private System.Windows.Forms.Button btListPorts;
        private Valnelix.UI.Controls.PWComboBox cbStatusMessages;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown udResetDelay;
        private System.Windows.Forms.Button btResetGo;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btSwitchOff;
        private System.Windows.Forms.Button btSwitchOn;
        private System.Windows.Forms.Button btListDB;
        private System.Windows.Forms.Button bt_eraselog;
    }
}
