namespace LanmeNex.Pages
{
    partial class ModulesTreePage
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModulesTreePage));
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvEthernetModules = new Valnelix.UI.Controls.PWTreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.pwPanel2 = new Valnelix.UI.Controls.PWPanel();
            this.btNewModule = new Valnelix.UI.Controls.PWImageControl();
            this.btDeleteModule = new Valnelix.UI.Controls.PWImageControl();
            this.lvMeterModules = new Valnelix.UI.Controls.PWListView();
            this.label2 = new System.Windows.Forms.Label();
            this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
            this.btNewMeter = new Valnelix.UI.Controls.PWImageControl();
            this.btDeleteMeter = new Valnelix.UI.Controls.PWImageControl();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pwPanel2.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sa" +
                "ns Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Ethernet modules and modbus meters" +
                ".\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 63);
            this.pwRtfBox1.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(4, 63);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvEthernetModules);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.pwPanel2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lvMeterModules);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            this.splitContainer1.Panel2.Controls.Add(this.pwPanel1);
            this.splitContainer1.Size = new System.Drawing.Size(484, 207);
            this.splitContainer1.SplitterDistance = 206;
            this.splitContainer1.TabIndex = 3;
            // 
            // tvEthernetModules
            // 
            this.tvEthernetModules.AllowDrop = true;
            this.tvEthernetModules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvEthernetModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvEthernetModules.Location = new System.Drawing.Point(0, 13);
            this.tvEthernetModules.Name = "tvEthernetModules";
            this.tvEthernetModules.ShowRootLines = false;
            this.tvEthernetModules.Size = new System.Drawing.Size(206, 164);
            this.tvEthernetModules.TabIndex = 0;
            this.tvEthernetModules.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvEthernetModules_ItemDrag);
            this.tvEthernetModules.DoubleClick += new System.EventHandler(this.tvEthernetModules_DoubleClick);
            this.tvEthernetModules.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvEthernetModules_DragDrop);
            this.tvEthernetModules.DragOver += new System.Windows.Forms.DragEventHandler(this.tvEthernetModules_DragOver);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(97, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "{Ethernet modules}";
            // 
            // pwPanel2
            // 
            this.pwPanel2.Controls.Add(this.btNewModule);
            this.pwPanel2.Controls.Add(this.btDeleteModule);
            this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pwPanel2.Location = new System.Drawing.Point(0, 177);
            this.pwPanel2.Name = "pwPanel2";
            this.pwPanel2.Size = new System.Drawing.Size(206, 30);
            this.pwPanel2.TabIndex = 5;
            // 
            // btNewModule
            // 
            this.btNewModule.BackColor = System.Drawing.Color.Transparent;
            this.btNewModule.Font = Valnelix.UI.Util.Font;
            this.btNewModule.ForeColor = System.Drawing.Color.Black;
            this.btNewModule.Image = ((System.Drawing.Image)(resources.GetObject("btNewModule.Image")));
            this.btNewModule.ImageInflation = 0;
            this.btNewModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNewModule.Location = new System.Drawing.Point(2, 6);
            this.btNewModule.Name = "btNewModule";
            this.btNewModule.Size = new System.Drawing.Size(90, 21);
            this.btNewModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNewModule.StatusSize = 0;
            this.btNewModule.TabIndex = 0;
            this.btNewModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNewModule.TextTop = 0;
            this.btNewModule.Title = "{New}";
            this.btNewModule.Click += new System.EventHandler(this.btNewModule_Click);
            // 
            // btDeleteModule
            // 
            this.btDeleteModule.BackColor = System.Drawing.Color.Transparent;
            this.btDeleteModule.Font = Valnelix.UI.Util.Font;
            this.btDeleteModule.ForeColor = System.Drawing.Color.Black;
            this.btDeleteModule.Image = ((System.Drawing.Image)(resources.GetObject("btDeleteModule.Image")));
            this.btDeleteModule.ImageInflation = 0;
            this.btDeleteModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btDeleteModule.Location = new System.Drawing.Point(98, 6);
            this.btDeleteModule.Name = "btDeleteModule";
            this.btDeleteModule.Size = new System.Drawing.Size(90, 21);
            this.btDeleteModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btDeleteModule.StatusSize = 0;
            this.btDeleteModule.TabIndex = 1;
            this.btDeleteModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btDeleteModule.TextTop = 0;
            this.btDeleteModule.Title = "{Delete}";
            this.btDeleteModule.Click += new System.EventHandler(this.btDeleteModule_Click);
            // 
            // lvMeterModules
            // 
            this.lvMeterModules.AllowDrop = true;
            this.lvMeterModules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvMeterModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMeterModules.FullRowSelect = true;
            this.lvMeterModules.ItemType = null;
            this.lvMeterModules.Location = new System.Drawing.Point(0, 13);
            this.lvMeterModules.Name = "lvMeterModules";
            this.lvMeterModules.Size = new System.Drawing.Size(274, 164);
            this.lvMeterModules.SortColumn = 0;
            this.lvMeterModules.TabIndex = 0;
            this.lvMeterModules.UseCompatibleStateImageBehavior = false;
            this.lvMeterModules.View = System.Windows.Forms.View.Details;
            this.lvMeterModules.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvMeterModules_ItemDrag);
            this.lvMeterModules.DoubleClick += new System.EventHandler(this.lvMeterModules_DoubleClick);
            this.lvMeterModules.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvMeterModules_DragDrop);
            this.lvMeterModules.DragOver += new System.Windows.Forms.DragEventHandler(this.lvMeterModules_DragOver);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "{Modbus meters}";
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.btNewMeter);
            this.pwPanel1.Controls.Add(this.btDeleteMeter);
            this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pwPanel1.Location = new System.Drawing.Point(0, 177);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Size = new System.Drawing.Size(274, 30);
            this.pwPanel1.TabIndex = 4;
            // 
            // btNewMeter
            // 
            this.btNewMeter.BackColor = System.Drawing.Color.Transparent;
            this.btNewMeter.Font = Valnelix.UI.Util.Font;
            this.btNewMeter.ForeColor = System.Drawing.Color.Black;
            this.btNewMeter.Image = ((System.Drawing.Image)(resources.GetObject("btNewMeter.Image")));
            this.btNewMeter.ImageInflation = 0;
            this.btNewMeter.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNewMeter.Location = new System.Drawing.Point(3, 6);
            this.btNewMeter.Name = "btNewMeter";
            this.btNewMeter.Size = new System.Drawing.Size(90, 21);
            this.btNewMeter.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNewMeter.StatusSize = 0;
            this.btNewMeter.TabIndex = 0;
            this.btNewMeter.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNewMeter.TextTop = 0;
            this.btNewMeter.Title = "{New}";
            this.btNewMeter.Click += new System.EventHandler(this.btNewMeter_Click);
            // 
            // btDeleteMeter
            // 
            this.btDeleteMeter.BackColor = System.Drawing.Color.Transparent;
            this.btDeleteMeter.Font = Valnelix.UI.Util.Font;
            this.btDeleteMeter.ForeColor = System.Drawing.Color.Black;
            this.btDeleteMeter.Image = ((System.Drawing.Image)(resources.GetObject("btDeleteMeter.Image")));
            this.btDeleteMeter.ImageInflation = 0;
            this.btDeleteMeter.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btDeleteMeter.Location = new System.Drawing.Point(99, 6);
            this.btDeleteMeter.Name = "btDeleteMeter";
            this.btDeleteMeter.Size = new System.Drawing.Size(90, 21);
            this.btDeleteMeter.StatusLocation = new System.Drawing.Point(0, 0);
            this.btDeleteMeter.StatusSize = 0;
            this.btDeleteMeter.TabIndex = 1;
            this.btDeleteMeter.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btDeleteMeter.TextTop = 0;
            this.btDeleteMeter.Title = "{Delete}";
            this.btDeleteMeter.Click += new System.EventHandler(this.btDeleteMeter_Click);
            // 
            // ModulesTreePage
            // 
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "ModulesTreePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.ModulesTreePage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.ModulesTreePage_OnShow);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.pwPanel2.ResumeLayout(false);
            this.pwPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private Valnelix.UI.Controls.PWTreeView tvEthernetModules;
        private Valnelix.UI.Controls.PWListView lvMeterModules;
        private Valnelix.UI.Controls.PWPanel pwPanel2;
        private Valnelix.UI.Controls.PWPanel pwPanel1;
        private Valnelix.UI.Controls.PWImageControl btNewModule;
        private Valnelix.UI.Controls.PWImageControl btDeleteModule;
        private Valnelix.UI.Controls.PWImageControl btNewMeter;
        private Valnelix.UI.Controls.PWImageControl btDeleteMeter;
    }
}
