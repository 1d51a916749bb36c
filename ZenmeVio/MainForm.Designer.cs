namespace ZenmeVio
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
			this.components = new System.ComponentModel.Container();
			this.tbTop = new ZenmeVio.Controls.TopToolBar();
			this.tbBottom = new Valnelix.UI.Controls.PWButtonBar();
			this.btSettings = new Valnelix.UI.Controls.PWTextButton();
			this.pnScreens = new Valnelix.UI.Controls.PWPanel();
			this.pnReports = new ZenmeVio.Panels.GraphsPanel();
			this.scSchedules = new ZenmeVio.Screens.SchedulesScreen();
			this.scSettings = new ZenmeVio.Screens.SettingsScreen();
			this.tmHeartBeat = new System.Windows.Forms.Timer(this.components);
			this.tbBottom.SuspendLayout();
			this.pnScreens.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbTop
			// 
			this.tbTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.tbTop.Location = new System.Drawing.Point(1, 1);
			this.tbTop.Name = "tbTop";
			this.tbTop.Size = new System.Drawing.Size(944, 80);
			this.tbTop.TabIndex = 0;
			// 
			// tbBottom
			// 
			this.tbBottom.BackColor = System.Drawing.Color.FromArgb(26, 72, 106);
			this.tbBottom.Controls.Add(this.btSettings);
			this.tbBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tbBottom.Location = new System.Drawing.Point(1, 728);
			this.tbBottom.Name = "tbBottom";
			this.tbBottom.Size = new System.Drawing.Size(944, 35);
			this.tbBottom.TabIndex = 2;
			// 
			// btSettings
			// 
			this.btSettings.ForeColor = System.Drawing.Color.White;
			this.btSettings.Location = new System.Drawing.Point(6, 6);
			this.btSettings.Name = "btSettings";
			this.btSettings.Size = new System.Drawing.Size(90, 23);
			this.btSettings.TabIndex = 0;
			this.btSettings.Tag = "settings";
			this.btSettings.Title = "{Settings}";
			// 
			// pnScreens
			// 
			this.pnScreens.Controls.Add(this.pnReports);
			this.pnScreens.Controls.Add(this.scSchedules);
			this.pnScreens.Controls.Add(this.scSettings);
			this.pnScreens.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnScreens.Location = new System.Drawing.Point(1, 81);
			this.pnScreens.Name = "pnScreens";
			this.pnScreens.Size = new System.Drawing.Size(944, 647);
			this.pnScreens.TabIndex = 1;
			// 
			// pnReports
			// 
			this.pnReports.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnReports.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pnReports.Location = new System.Drawing.Point(0, 0);
			this.pnReports.Name = "pnReports";
			this.pnReports.Size = new System.Drawing.Size(944, 647);
			this.pnReports.TabIndex = 0;
			this.pnReports.Visible = false;
			// 
			// scSchedules
			// 
			this.scSchedules.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scSchedules.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.scSchedules.Location = new System.Drawing.Point(0, 0);
			this.scSchedules.Name = "scSchedules";
			this.scSchedules.Size = new System.Drawing.Size(944, 647);
			this.scSchedules.TabIndex = 0;
			this.scSchedules.Visible = false;
			// 
			// scSettings
			// 
			this.scSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scSettings.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.scSettings.Location = new System.Drawing.Point(0, 0);
			this.scSettings.Name = "scSettings";
			this.scSettings.Size = new System.Drawing.Size(944, 647);
			this.scSettings.TabIndex = 1;
			this.scSettings.Visible = false;
			// 
			// tmHeartBeat
			// 
			this.tmHeartBeat.Interval = 1000;
			this.tmHeartBeat.Tick += new System.EventHandler(this.tmHeartBeat_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(946, 764);
			this.Controls.Add(this.pnScreens);
			this.Controls.Add(this.tbBottom);
			this.Controls.Add(this.tbTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "MainForm";
			this.Padding = new System.Windows.Forms.Padding(1);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "{Energy manager}";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			this.tbBottom.ResumeLayout(false);
			this.pnScreens.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private ZenmeVio.Controls.TopToolBar tbTop;
		private Valnelix.UI.Controls.PWButtonBar tbBottom;
		private Valnelix.UI.Controls.PWTextButton btSettings;
		private Valnelix.UI.Controls.PWPanel pnScreens;
		private ZenmeVio.Panels.GraphsPanel pnReports;
		private ZenmeVio.Screens.SchedulesScreen scSchedules;
		private ZenmeVio.Screens.SettingsScreen scSettings;
		private System.Windows.Forms.Timer tmHeartBeat;
	}
}
