using System;
using System.Windows.Forms;
using System.Drawing;
using Valnelix.UI.Controls;

namespace SyteRio
{
  partial class MainForm
  {
    private System.ComponentModel.IContainer components;
    private SyteRio.Controls.TopToolBar tbTop;
    private SyteRio.Controls.BottomToolBar tbBottom;
    private PWPanel panel1;
    private System.Windows.Forms.Label label1;
    private PWImageControl btBackup;
    private PWImageControl btRestore;
    private System.Windows.Forms.SaveFileDialog sfDlg;
    private System.Windows.Forms.OpenFileDialog ofDlg;
    private System.Windows.Forms.Label lbProgress;
    private PWTextButton btCancel;
    private System.Windows.Forms.OpenFileDialog ifDlg;
    private System.Windows.Forms.Timer tmProgress;
    private System.Windows.Forms.Timer tmHeartBeat;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.label1 = new System.Windows.Forms.Label();
      this.sfDlg = new System.Windows.Forms.SaveFileDialog();
      this.ofDlg = new System.Windows.Forms.OpenFileDialog();
      this.btRestore = new PWImageControl();
      this.btBackup = new PWImageControl();
      this.panel1 = new PWPanel();
      this.lbProgress = new System.Windows.Forms.Label();
      this.btCancel = new PWTextButton();
      this.ifDlg = new System.Windows.Forms.OpenFileDialog();
      this.tmProgress = new System.Windows.Forms.Timer(this.components);
      this.tmHeartBeat = new System.Windows.Forms.Timer(this.components);
      this.tbBottom = new SyteRio.Controls.BottomToolBar();
      this.tbTop = new SyteRio.Controls.TopToolBar();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Bold);
      this.label1.Location = new System.Drawing.Point(12, 98);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(134, 13);
      this.label1.TabIndex = 13;
      this.label1.Text = "{Backup and Restore}";
      // 
      // btRestore
      // 
      this.btRestore.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.btRestore.BackColor = System.Drawing.Color.Transparent;
      this.btRestore.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btRestore.BackgroundImage")));
      this.btRestore.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.btRestore.Font = Valnelix.UI.Util.Font;
      this.btRestore.ForeColor = System.Drawing.Color.Black;
      this.btRestore.Image = SyteRio.Properties.Resources.inst_hoofdmenu_backup;
      this.btRestore.ImageInflation = -2;
      this.btRestore.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btRestore.Location = new System.Drawing.Point(370, 158);
      this.btRestore.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.btRestore.Name = "btRestore";
      this.btRestore.Size = new System.Drawing.Size(127, 120);
      this.btRestore.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRestore.StatusSize = 0;
      this.btRestore.TabIndex = 15;
      this.btRestore.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.btRestore.TextTop = -24;
      this.btRestore.Title = "{Restore}";
      this.btRestore.Click += new System.EventHandler(this.btRestore_Click);
      // 
      // btBackup
      // 
      this.btBackup.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.btBackup.BackColor = System.Drawing.Color.Transparent;
      this.btBackup.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btBackup.BackgroundImage")));
      this.btBackup.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.btBackup.Font = Valnelix.UI.Util.Font;
      this.btBackup.ForeColor = System.Drawing.Color.Black;
      this.btBackup.Image = SyteRio.Properties.Resources.inst_hoofdmenu_restore;
      this.btBackup.ImageInflation = -2;
      this.btBackup.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btBackup.Location = new System.Drawing.Point(145, 158);
      this.btBackup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.btBackup.Name = "btBackup";
      this.btBackup.Size = new System.Drawing.Size(127, 120);
      this.btBackup.StatusLocation = new System.Drawing.Point(0, 0);
      this.btBackup.StatusSize = 0;
      this.btBackup.TabIndex = 14;
      this.btBackup.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.btBackup.TextTop = -24;
      this.btBackup.Title = "{Back up}";
      this.btBackup.Click += new System.EventHandler(this.btBackup_Click);
      // 
      // panel1
      // 
      this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
      this.panel1.Controls.Add(this.lbProgress);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 358);
      this.panel1.Margin = new System.Windows.Forms.Padding(0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(647, 82);
      this.panel1.TabIndex = 12;
      // 
      // lbProgress
      // 
      this.lbProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.lbProgress.BackColor = System.Drawing.Color.Transparent;
      this.lbProgress.ForeColor = System.Drawing.Color.LightGray;
      this.lbProgress.Location = new System.Drawing.Point(156, 29);
      this.lbProgress.Name = "lbProgress";
      this.lbProgress.Size = new System.Drawing.Size(334, 23);
      this.lbProgress.TabIndex = 0;
      this.lbProgress.Text = "{ }";
      this.lbProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // btCancel
      // 
      this.btCancel.BackColor = System.Drawing.Color.Transparent;
      this.btCancel.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btCancel.ForeColor = System.Drawing.Color.Black;
      this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
      this.btCancel.ImageInflation = 0;
      this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btCancel.Location = new System.Drawing.Point(278, 297);
      this.btCancel.Margin = new System.Windows.Forms.Padding(0);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(90, 21);
      this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
      this.btCancel.StatusSize = 0;
      this.btCancel.TabIndex = 16;
      this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btCancel.TextTop = 0;
      this.btCancel.Title = "{Cancel}";
      this.btCancel.Visible = false;
      this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
      // 
      // ifDlg
      // 
      this.ifDlg.Title = "{Add network}";
      // 
      // tmProgress
      // 
      this.tmProgress.Tick += new System.EventHandler(this.tmProgress_Tick);
      // 
      // tmHeartBeat
      // 
      this.tmHeartBeat.Enabled = true;
      this.tmHeartBeat.Interval = 2000;
      this.tmHeartBeat.Tick += new System.EventHandler(this.tmHeartBeat_Tick);
      // 
      // tbBottom
      // 
      this.tbBottom.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tbBottom.BackgroundImage")));
      this.tbBottom.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.tbBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.tbBottom.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbBottom.Location = new System.Drawing.Point(0, 440);
      this.tbBottom.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tbBottom.Name = "tbBottom";
      this.tbBottom.Size = new System.Drawing.Size(647, 60);
      this.tbBottom.TabIndex = 1;
      this.tbBottom.ButtonPressed += new System.EventHandler(this.tbBottom_ButtonPressed);
      // 
      // tbTop
      // 
      this.tbTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.tbTop.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbTop.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbTop.Location = new System.Drawing.Point(0, 0);
      this.tbTop.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tbTop.Name = "tbTop";
      this.tbTop.Size = new System.Drawing.Size(647, 80);
      this.tbTop.TabIndex = 0;
      this.tbTop.DoubleClick += new System.EventHandler(this.tbTop_DoubleClick);
      // 
      // MainForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.ClientSize = new System.Drawing.Size(647, 500);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btRestore);
      this.Controls.Add(this.btBackup);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.tbBottom);
      this.Controls.Add(this.tbTop);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "MainForm";
      this.Text = "{Backup & Restore}";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
