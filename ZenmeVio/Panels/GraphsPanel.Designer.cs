namespace ZenmeVio.Panels
{
	partial class GraphsPanel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label10;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphsPanel));
			this.tvAppliances = new Valnelix.UI.Special.PWLevelTreeView();
			this.pwPanel6 = new Valnelix.UI.Controls.PWPanel();
			this.ckFlatTree = new Valnelix.UI.Controls.PWCheckBox();
			this.btRefreshTree = new Valnelix.UI.Controls.PWImageControl();
			this.panel2 = new Valnelix.UI.Controls.PWPanel();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.dpUntil = new Valnelix.UI.Controls.PWDateTimePicker();
			this.dpFrom = new Valnelix.UI.Controls.PWDateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.cbPeriodType = new Valnelix.UI.Controls.PWComboBox();
			this.uxChartFilteringType = new Valnelix.UI.Controls.PWComboBox();
			this.cbViewType = new Valnelix.UI.Controls.PWComboBox();
			this.uxChartDataType = new Valnelix.UI.Controls.PWComboBox();
			this.pnExport = new Valnelix.UI.Controls.PWPanel();
			this.btExport = new Valnelix.UI.Controls.PWImageControl();
			this.pnRefresh = new Valnelix.UI.Controls.PWPanel();
			this.btRefresh = new Valnelix.UI.Controls.PWImageControl();
			this.pnUsage = new Valnelix.UI.Controls.PWPanel();
			this.lbTotalUsage = new System.Windows.Forms.Label();
			this.lbCurrentUsage = new System.Windows.Forms.Label();
			this.pbRefreshCurrent = new Valnelix.UI.Controls.PWProgressBar();
			this.tmRefresh = new System.Windows.Forms.Timer(this.components);
			this.gcChart = new ZenmeVio.Controls.GraphControl();
			this.tmUsage = new System.Windows.Forms.Timer(this.components);
			this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
			this.btSwitchOff = new Valnelix.UI.Controls.PWImageControl();
			this.btSwitchOn = new Valnelix.UI.Controls.PWImageControl();
			this.pwPanel2 = new Valnelix.UI.Controls.PWPanel();
			this.pwHelpIcon3 = new Valnelix.UI.Controls.PWHelpIcon();
			this.cbComparativeObject = new Valnelix.UI.Controls.PWComboBox();
			this.label6 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			this.spMain.Panel1.SuspendLayout();
			this.spMain.Panel2.SuspendLayout();
			this.spMain.SuspendLayout();
			this.pnBottom.SuspendLayout();
			this.pwPanel6.SuspendLayout();
			this.panel2.SuspendLayout();
			this.pnExport.SuspendLayout();
			this.pnRefresh.SuspendLayout();
			this.pnUsage.SuspendLayout();
			this.pwPanel1.SuspendLayout();
			this.pwPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// spMain
			// 
			// 
			// spMain.Panel1
			// 
			this.spMain.Panel1.Controls.Add(this.tvAppliances);
			this.spMain.Panel1.Controls.Add(this.pwPanel6);
			this.spMain.Panel1.Controls.Add(this.pwPanel2);
			// 
			// spMain.Panel2
			// 
			this.spMain.Panel2.Controls.Add(this.gcChart);
			this.spMain.Size = new System.Drawing.Size(1068, 507);
			this.spMain.SplitterDistance = 300;
			// 
			// pnBottom
			// 
			this.pnBottom.Controls.Add(this.pnUsage);
			this.pnBottom.Controls.Add(this.pnRefresh);
			this.pnBottom.Controls.Add(this.panel2);
			this.pnBottom.Controls.Add(this.pnExport);
			this.pnBottom.Controls.Add(this.pwPanel1);
			this.pnBottom.Location = new System.Drawing.Point(0, 507);
			this.pnBottom.Size = new System.Drawing.Size(1068, 80);
			// 
			// label10
			// 
			label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			label10.BackColor = System.Drawing.Color.Transparent;
			label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			label10.Location = new System.Drawing.Point(2, 6);
			label10.Name = "label10";
			label10.Size = new System.Drawing.Size(112, 14);
			label10.TabIndex = 57;
			label10.Text = "{Switch now}";
			label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// tvAppliances
			// 
			this.tvAppliances.AllowDrop = true;
			this.tvAppliances.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tvAppliances.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvAppliances.Flat = false;
			this.tvAppliances.GroupAppliancesPerType = false;
			this.tvAppliances.HasTrunk = false;
			this.tvAppliances.HideSelection = false;
			this.tvAppliances.Location = new System.Drawing.Point(2, 23);
			this.tvAppliances.Name = "tvAppliances";
			this.tvAppliances.ReadOnlyPopups = false;
			this.tvAppliances.ShowScheduleStatus = false;
			this.tvAppliances.Size = new System.Drawing.Size(298, 457);
			this.tvAppliances.Sorted = true;
			this.tvAppliances.TabIndex = 15;
			this.tvAppliances.Tag = "rooms";
			this.tvAppliances.UpdatePostponed = false;
			this.tvAppliances.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAppliances_AfterSelect);
			// 
			// pwPanel6
			// 
			this.pwPanel6.Controls.Add(this.ckFlatTree);
			this.pwPanel6.Controls.Add(this.btRefreshTree);
			this.pwPanel6.Dock = System.Windows.Forms.DockStyle.Top;
			this.pwPanel6.Location = new System.Drawing.Point(2, 2);
			this.pwPanel6.Name = "pwPanel6";
			this.pwPanel6.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			this.pwPanel6.Size = new System.Drawing.Size(298, 21);
			this.pwPanel6.TabIndex = 16;
			// 
			// ckFlatTree
			// 
			this.ckFlatTree.AutoSize = true;
			this.ckFlatTree.Dock = System.Windows.Forms.DockStyle.Right;
			this.ckFlatTree.Location = new System.Drawing.Point(163, 0);
			this.ckFlatTree.Name = "ckFlatTree";
			this.ckFlatTree.Size = new System.Drawing.Size(101, 21);
			this.ckFlatTree.TabIndex = 53;
			this.ckFlatTree.Text = "{Flat structure}";
			this.ckFlatTree.UseVisualStyleBackColor = true;
			this.ckFlatTree.CheckedChanged += new System.EventHandler(this.ckFlatTree_CheckedChanged);
			// 
			// btRefreshTree
			// 
			this.btRefreshTree.BackColor = System.Drawing.Color.Transparent;
			this.btRefreshTree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btRefreshTree.Dock = System.Windows.Forms.DockStyle.Right;
			this.btRefreshTree.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btRefreshTree.ForeColor = System.Drawing.Color.White;
			this.btRefreshTree.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
			this.btRefreshTree.ImageInflation = 1;
			this.btRefreshTree.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.btRefreshTree.Location = new System.Drawing.Point(264, 0);
			this.btRefreshTree.Name = "btRefreshTree";
			this.btRefreshTree.Size = new System.Drawing.Size(14, 21);
			this.btRefreshTree.StatusLocation = new System.Drawing.Point(0, 0);
			this.btRefreshTree.StatusSize = 0;
			this.btRefreshTree.TabIndex = 51;
			this.btRefreshTree.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btRefreshTree.TextTop = 18;
			this.btRefreshTree.Title = null;
			this.btRefreshTree.ToolTipText = "{Refresh}";
			this.btRefreshTree.Click += new System.EventHandler(this.btRefreshTree_Click);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.panel2.Controls.Add(this.label3);
			this.panel2.Controls.Add(this.label4);
			this.panel2.Controls.Add(this.dpUntil);
			this.panel2.Controls.Add(this.dpFrom);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Controls.Add(this.label5);
			this.panel2.Controls.Add(this.cbPeriodType);
			this.panel2.Controls.Add(this.uxChartFilteringType);
			this.panel2.Controls.Add(this.cbViewType);
			this.panel2.Controls.Add(this.uxChartDataType);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel2.Location = new System.Drawing.Point(687, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(296, 80);
			this.panel2.TabIndex = 61;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.Location = new System.Drawing.Point(143, 14);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(59, 14);
			this.label3.TabIndex = 57;
			this.label3.Text = "{From}";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.Location = new System.Drawing.Point(143, 44);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(59, 14);
			this.label4.TabIndex = 56;
			this.label4.Text = "{Until}";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// dpUntil
			// 
			this.dpUntil.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dpUntil.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dpUntil.Location = new System.Drawing.Point(204, 40);
			this.dpUntil.MinDate = new System.DateTime(2007, 7, 1, 0, 0, 0, 0);
			this.dpUntil.Name = "dpUntil";
			this.dpUntil.Size = new System.Drawing.Size(86, 21);
			this.dpUntil.TabIndex = 55;
			this.dpUntil.CloseUp += new System.EventHandler(this.dpUntil_CloseUp);
			this.dpUntil.Leave += new System.EventHandler(this.dpUntil_CloseUp);
			// 
			// dpFrom
			// 
			this.dpFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dpFrom.Location = new System.Drawing.Point(204, 10);
			this.dpFrom.MinDate = new System.DateTime(2007, 7, 1, 0, 0, 0, 0);
			this.dpFrom.Name = "dpFrom";
			this.dpFrom.Size = new System.Drawing.Size(86, 21);
			this.dpFrom.TabIndex = 54;
			this.dpFrom.CloseUp += new System.EventHandler(this.dpFrom_CloseUp);
			this.dpFrom.Leave += new System.EventHandler(this.dpFrom_CloseUp);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(33, 13);
			this.label1.TabIndex = 42;
			this.label1.Text = "{Per}";
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(10, 13);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(39, 13);
			this.label5.TabIndex = 41;
			this.label5.Text = "{View}";
			// 
			// cbPeriodType
			// 
			this.cbPeriodType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbPeriodType.Data = null;
			this.cbPeriodType.DisplayMember = "Title";
			this.cbPeriodType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPeriodType.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbPeriodType.FormattingEnabled = true;
			this.cbPeriodType.Location = new System.Drawing.Point(59, 40);
			this.cbPeriodType.Name = "cbPeriodType";
			this.cbPeriodType.SelectedItem = null;
			this.cbPeriodType.Size = new System.Drawing.Size(80, 21);
			this.cbPeriodType.TabIndex = 53;
			this.cbPeriodType.ValueMember = "DataValue";
			this.cbPeriodType.SelectedIndexChanged += new System.EventHandler(this.cbPeriodType_SelectedIndexChanged);
			// 
			// uxChartFilteringType
			// 
			this.uxChartFilteringType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.uxChartFilteringType.Data = null;
			this.uxChartFilteringType.DisplayMember = "Title";
			this.uxChartFilteringType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.uxChartFilteringType.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.uxChartFilteringType.FormattingEnabled = true;
			this.uxChartFilteringType.Location = new System.Drawing.Point(59, 40);
			this.uxChartFilteringType.Name = "uxChartFilteringType";
			this.uxChartFilteringType.SelectedItem = null;
			this.uxChartFilteringType.Size = new System.Drawing.Size(80, 21);
			this.uxChartFilteringType.TabIndex = 53;
			this.uxChartFilteringType.ValueMember = "DataValue";
			// 
			// cbViewType
			// 
			this.cbViewType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbViewType.Data = null;
			this.cbViewType.DisplayMember = "Title";
			this.cbViewType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbViewType.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbViewType.FormattingEnabled = true;
			this.cbViewType.Location = new System.Drawing.Point(59, 10);
			this.cbViewType.Name = "cbViewType";
			this.cbViewType.SelectedItem = null;
			this.cbViewType.Size = new System.Drawing.Size(80, 21);
			this.cbViewType.TabIndex = 52;
			this.cbViewType.ValueMember = "DataValue";
			this.cbViewType.SelectedIndexChanged += new System.EventHandler(this.cbViewType_SelectedIndexChanged);
			// 
			// uxChartDataType
			// 
			this.uxChartDataType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.uxChartDataType.Data = null;
			this.uxChartDataType.DisplayMember = "Title";
			this.uxChartDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.uxChartDataType.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.uxChartDataType.FormattingEnabled = true;
			this.uxChartDataType.Location = new System.Drawing.Point(59, 10);
			this.uxChartDataType.Name = "uxChartDataType";
			this.uxChartDataType.SelectedItem = null;
			this.uxChartDataType.Size = new System.Drawing.Size(80, 21);
			this.uxChartDataType.TabIndex = 52;
			this.uxChartDataType.ValueMember = "DataValue";
			// 
			// pnExport
			// 
			this.pnExport.Controls.Add(this.btExport);
			this.pnExport.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnExport.Location = new System.Drawing.Point(983, 0);
			this.pnExport.Name = "pnExport";
			this.pnExport.Size = new System.Drawing.Size(85, 80);
			this.pnExport.TabIndex = 60;
			// 
			// btExport
			// 
			this.btExport.BackColor = System.Drawing.Color.Transparent;
			this.btExport.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btExport.ForeColor = System.Drawing.Color.White;
			this.btExport.Image = global::ZenmeVio.Properties.Resources.export_24;
			this.btExport.ImageInflation = -1;
			this.btExport.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btExport.Location = new System.Drawing.Point(4, 13);
			this.btExport.Name = "btExport";
			this.btExport.Size = new System.Drawing.Size(78, 48);
			this.btExport.StatusLocation = new System.Drawing.Point(0, 0);
			this.btExport.StatusSize = 0;
			this.btExport.TabIndex = 54;
			this.btExport.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btExport.TextTop = 0;
			this.btExport.Title = "{Export}";
			this.btExport.ToolTipText = null;
			this.btExport.Click += new System.EventHandler(this.btExport_Click);
			// 
			// pnRefresh
			// 
			this.pnRefresh.Controls.Add(this.btRefresh);
			this.pnRefresh.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnRefresh.Location = new System.Drawing.Point(613, 0);
			this.pnRefresh.Name = "pnRefresh";
			this.pnRefresh.Size = new System.Drawing.Size(74, 80);
			this.pnRefresh.TabIndex = 64;
			// 
			// btRefresh
			// 
			this.btRefresh.BackColor = System.Drawing.Color.Transparent;
			this.btRefresh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btRefresh.ForeColor = System.Drawing.Color.White;
			this.btRefresh.Image = global::ZenmeVio.Properties.Resources.button_refresh;
			this.btRefresh.ImageInflation = -1;
			this.btRefresh.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btRefresh.Location = new System.Drawing.Point(3, 13);
			this.btRefresh.Name = "btRefresh";
			this.btRefresh.Size = new System.Drawing.Size(68, 55);
			this.btRefresh.StatusLocation = new System.Drawing.Point(0, 0);
			this.btRefresh.StatusSize = 0;
			this.btRefresh.TabIndex = 60;
			this.btRefresh.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btRefresh.TextTop = 0;
			this.btRefresh.Title = "{Refresh}";
			this.btRefresh.ToolTipText = null;
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			// 
			// pnUsage
			// 
			this.pnUsage.Controls.Add(this.lbTotalUsage);
			this.pnUsage.Controls.Add(this.lbCurrentUsage);
			this.pnUsage.Controls.Add(this.pbRefreshCurrent);
			this.pnUsage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnUsage.Location = new System.Drawing.Point(114, 0);
			this.pnUsage.Name = "pnUsage";
			this.pnUsage.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.pnUsage.Size = new System.Drawing.Size(499, 80);
			this.pnUsage.TabIndex = 63;
			// 
			// lbTotalUsage
			// 
			this.lbTotalUsage.AutoSize = true;
			this.lbTotalUsage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbTotalUsage.Location = new System.Drawing.Point(0, 41);
			this.lbTotalUsage.Name = "lbTotalUsage";
			this.lbTotalUsage.Size = new System.Drawing.Size(83, 14);
			this.lbTotalUsage.TabIndex = 56;
			this.lbTotalUsage.Text = "{Total usage}";
			// 
			// lbCurrentUsage
			// 
			this.lbCurrentUsage.AutoSize = true;
			this.lbCurrentUsage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbCurrentUsage.Location = new System.Drawing.Point(0, 13);
			this.lbCurrentUsage.Name = "lbCurrentUsage";
			this.lbCurrentUsage.Size = new System.Drawing.Size(96, 14);
			this.lbCurrentUsage.TabIndex = 57;
			this.lbCurrentUsage.Text = "{Current usage}";
			this.lbCurrentUsage.UseMnemonic = false;
			// 
			// pbRefreshCurrent
			// 
			this.pbRefreshCurrent.AutoProgress = false;
			this.pbRefreshCurrent.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbRefreshCurrent.BackgroundImage")));
			this.pbRefreshCurrent.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pbRefreshCurrent.Interval = 0;
			this.pbRefreshCurrent.Location = new System.Drawing.Point(5, 64);
			this.pbRefreshCurrent.Name = "pbRefreshCurrent";
			this.pbRefreshCurrent.Percentage = 0;
			this.pbRefreshCurrent.Size = new System.Drawing.Size(363, 10);
			this.pbRefreshCurrent.Steps = 0;
			this.pbRefreshCurrent.TabIndex = 49;
			this.pbRefreshCurrent.ToolTipText = null;
			this.pbRefreshCurrent.Visible = false;
			// 
			// tmRefresh
			// 
			this.tmRefresh.Interval = 500;
			this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
			// 
			// gcChart
			// 
			this.gcChart.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.gcChart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcChart.Location = new System.Drawing.Point(0, 2);
			this.gcChart.Name = "gcChart";
			this.gcChart.Size = new System.Drawing.Size(762, 503);
			this.gcChart.TabIndex = 1;
			this.gcChart.ToolTipText = null;
			// 
			// tmUsage
			// 
			this.tmUsage.Interval = 5000;
			this.tmUsage.Tick += new System.EventHandler(this.tmUsage_Tick);
			// 
			// pwPanel1
			// 
			this.pwPanel1.Controls.Add(this.btSwitchOff);
			this.pwPanel1.Controls.Add(this.btSwitchOn);
			this.pwPanel1.Controls.Add(label10);
			this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pwPanel1.Location = new System.Drawing.Point(0, 0);
			this.pwPanel1.Name = "pwPanel1";
			this.pwPanel1.Size = new System.Drawing.Size(114, 80);
			this.pwPanel1.TabIndex = 65;
			// 
			// btSwitchOff
			// 
			this.btSwitchOff.BackColor = System.Drawing.Color.Transparent;
			this.btSwitchOff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btSwitchOff.ForeColor = System.Drawing.Color.White;
			this.btSwitchOff.Image = global::ZenmeVio.Properties.Resources.lightbulb_grey;
			this.btSwitchOff.ImageInflation = -1;
			this.btSwitchOff.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btSwitchOff.Location = new System.Drawing.Point(63, 18);
			this.btSwitchOff.Name = "btSwitchOff";
			this.btSwitchOff.Size = new System.Drawing.Size(45, 55);
			this.btSwitchOff.StatusLocation = new System.Drawing.Point(0, 0);
			this.btSwitchOff.StatusSize = 0;
			this.btSwitchOff.TabIndex = 59;
			this.btSwitchOff.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btSwitchOff.TextTop = 0;
			this.btSwitchOff.Title = "{Off}";
			this.btSwitchOff.ToolTipText = null;
			this.btSwitchOff.Click += new System.EventHandler(this.btSwitchOff_Click);
			// 
			// btSwitchOn
			// 
			this.btSwitchOn.BackColor = System.Drawing.Color.Transparent;
			this.btSwitchOn.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btSwitchOn.ForeColor = System.Drawing.Color.White;
			this.btSwitchOn.Image = global::ZenmeVio.Properties.Resources.lightbulb_blue;
			this.btSwitchOn.ImageInflation = -1;
			this.btSwitchOn.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btSwitchOn.Location = new System.Drawing.Point(6, 18);
			this.btSwitchOn.Name = "btSwitchOn";
			this.btSwitchOn.Size = new System.Drawing.Size(46, 55);
			this.btSwitchOn.StatusLocation = new System.Drawing.Point(0, 0);
			this.btSwitchOn.StatusSize = 0;
			this.btSwitchOn.TabIndex = 58;
			this.btSwitchOn.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btSwitchOn.TextTop = 0;
			this.btSwitchOn.Title = "{On}";
			this.btSwitchOn.ToolTipText = null;
			this.btSwitchOn.Click += new System.EventHandler(this.btSwitchOn_Click);
			// 
			// pwPanel2
			// 
			this.pwPanel2.Controls.Add(this.pwHelpIcon3);
			this.pwPanel2.Controls.Add(this.cbComparativeObject);
			this.pwPanel2.Controls.Add(this.label6);
			this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pwPanel2.Location = new System.Drawing.Point(2, 480);
			this.pwPanel2.Name = "pwPanel2";
			this.pwPanel2.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			this.pwPanel2.Size = new System.Drawing.Size(298, 25);
			this.pwPanel2.TabIndex = 17;
			// 
			// pwHelpIcon3
			// 
			this.pwHelpIcon3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwHelpIcon3.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon3.HelpText = "{rtf:Reports, Comparison}";
			this.pwHelpIcon3.HelpTitle = "{Comparison graph}";
			this.pwHelpIcon3.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon3.Image")));
			this.pwHelpIcon3.ImageInflation = 1;
			this.pwHelpIcon3.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.pwHelpIcon3.Location = new System.Drawing.Point(280, 3);
			this.pwHelpIcon3.Name = "pwHelpIcon3";
			this.pwHelpIcon3.Size = new System.Drawing.Size(16, 21);
			this.pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwHelpIcon3.StatusSize = 0;
			this.pwHelpIcon3.TabIndex = 62;
			this.pwHelpIcon3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwHelpIcon3.TextTop = 0;
			this.pwHelpIcon3.Title = "";
			this.pwHelpIcon3.ToolTipText = null;
			// 
			// cbComparativeObject
			// 
			this.cbComparativeObject.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbComparativeObject.Data = null;
			this.cbComparativeObject.DisplayMember = "Title";
			this.cbComparativeObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbComparativeObject.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbComparativeObject.FormattingEnabled = true;
			this.cbComparativeObject.Location = new System.Drawing.Point(100, 3);
			this.cbComparativeObject.Name = "cbComparativeObject";
			this.cbComparativeObject.SelectedItem = null;
			this.cbComparativeObject.Size = new System.Drawing.Size(179, 21);
			this.cbComparativeObject.TabIndex = 8;
			this.cbComparativeObject.ValueMember = "DataValue";
			this.cbComparativeObject.SelectedIndexChanged += new System.EventHandler(this.cbComparativeObject_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(0, 5);
			this.label6.Name = "label6";
			this.label6.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
			this.label6.Size = new System.Drawing.Size(73, 15);
			this.label6.TabIndex = 7;
			this.label6.Text = "{Compare to}";
			// 
			// GraphsPanel
			// 
			this.Name = "GraphsPanel";
			this.Size = new System.Drawing.Size(1068, 587);
			this.spMain.Panel1.ResumeLayout(false);
			this.spMain.Panel2.ResumeLayout(false);
			this.spMain.ResumeLayout(false);
			this.pnBottom.ResumeLayout(false);
			this.pwPanel6.ResumeLayout(false);
			this.pwPanel6.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.pnExport.ResumeLayout(false);
			this.pnRefresh.ResumeLayout(false);
			this.pnUsage.ResumeLayout(false);
			this.pnUsage.PerformLayout();
			this.pwPanel1.ResumeLayout(false);
			this.pwPanel2.ResumeLayout(false);
			this.pwPanel2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private Valnelix.UI.Special.PWLevelTreeView tvAppliances;
		private Valnelix.UI.Controls.PWPanel pwPanel6;
		private Valnelix.UI.Controls.PWImageControl btRefreshTree;
		private ZenmeVio.Controls.GraphControl gcChart;
		protected Valnelix.UI.Controls.PWPanel panel2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private Valnelix.UI.Controls.PWDateTimePicker dpUntil;
		private Valnelix.UI.Controls.PWDateTimePicker dpFrom;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private Valnelix.UI.Controls.PWComboBox cbPeriodType;
		private Valnelix.UI.Controls.PWComboBox uxChartFilteringType;
		private Valnelix.UI.Controls.PWComboBox cbViewType;
		private Valnelix.UI.Controls.PWComboBox uxChartDataType;
		protected Valnelix.UI.Controls.PWPanel pnExport;
		private Valnelix.UI.Controls.PWImageControl btExport;
		protected Valnelix.UI.Controls.PWPanel pnRefresh;
		private Valnelix.UI.Controls.PWImageControl btRefresh;
		protected Valnelix.UI.Controls.PWPanel pnUsage;
		private System.Windows.Forms.Label lbTotalUsage;
		private System.Windows.Forms.Label lbCurrentUsage;
		protected Valnelix.UI.Controls.PWProgressBar pbRefreshCurrent;
		private System.Windows.Forms.Timer tmRefresh;
		private System.Windows.Forms.Timer tmUsage;
		private Valnelix.UI.Controls.PWCheckBox ckFlatTree;
		private Valnelix.UI.Controls.PWPanel pwPanel1;
		private Valnelix.UI.Controls.PWImageControl btSwitchOff;
		private Valnelix.UI.Controls.PWImageControl btSwitchOn;
		private Valnelix.UI.Controls.PWPanel pwPanel2;
		private Valnelix.UI.Controls.PWComboBox cbComparativeObject;
		private System.Windows.Forms.Label label6;
		private Valnelix.UI.Controls.PWHelpIcon pwHelpIcon3;
	}
}
