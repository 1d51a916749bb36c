using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
partial class NetworkSettingsPopup
{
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
        this.label1 = new System.Windows.Forms.Label();
        this.tbName = new PWTextBox();
        this.lbImage = new System.Windows.Forms.Label();
        this.lbMC = new System.Windows.Forms.Label();
        this.tbMC = new PWTextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.tbPort = new PWTextBox();
        this.label4 = new System.Windows.Forms.Label();
        this.tbNC = new PWTextBox();
        this.label5 = new System.Windows.Forms.Label();
        this.tbModuleCount = new Valnelix.UI.Controls.PWNumberBox();
        this.tbSedCount = new Valnelix.UI.Controls.PWNumberBox();
        this.label6 = new System.Windows.Forms.Label();
        this.lvModules = new PWObjectListView();
        this.btMCModule = new PWImageControl();
        this.btNCModule = new PWImageControl();
        this.label2 = new System.Windows.Forms.Label();
        this.pnSettingsMain.SuspendLayout();
        this.pnMain.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnSettingsMain
        // 
        this.pnSettingsMain.Controls.Add(this.label2);
        this.pnSettingsMain.Controls.Add(this.btNCModule);
        this.pnSettingsMain.Controls.Add(this.btMCModule);
        this.pnSettingsMain.Controls.Add(this.lvModules);
        this.pnSettingsMain.Controls.Add(this.tbSedCount);
        this.pnSettingsMain.Controls.Add(this.label6);
        this.pnSettingsMain.Controls.Add(this.tbModuleCount);
        this.pnSettingsMain.Controls.Add(this.label5);
        this.pnSettingsMain.Controls.Add(this.label4);
        this.pnSettingsMain.Controls.Add(this.tbNC);
        this.pnSettingsMain.Controls.Add(this.label3);
        this.pnSettingsMain.Controls.Add(this.tbPort);
        this.pnSettingsMain.Controls.Add(this.lbMC);
        this.pnSettingsMain.Controls.Add(this.tbMC);
        this.pnSettingsMain.Controls.Add(this.label1);
        this.pnSettingsMain.Controls.Add(this.tbName);
        this.pnSettingsMain.Controls.Add(this.lbImage);
        this.pnSettingsMain.Size = new System.Drawing.Size(382, 330);
        // 
        // pnMain
        // 
        this.pnMain.Size = new System.Drawing.Size(382, 458);
        // 
        // _lbTitle
        // 
        this._lbTitle.Size = new System.Drawing.Size(169, 19);
        this._lbTitle.Text = "{Network settings}";
        // 
        // bbBottom
        // 
        this.bbBottom.Location = new System.Drawing.Point(2, 485);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(65, 22);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(44, 13);
        this.label1.TabIndex = 63;
        this.label1.Text = "{Name}";
        // 
        // tbName
        // 
        this.tbName.Location = new System.Drawing.Point(68, 38);
        this.tbName.Name = "tbName";
        this.tbName.Size = new System.Drawing.Size(151, 21);
        this.tbName.TabIndex = 0;
        // 
        // lbImage
        // 
        this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
        this.lbImage.Location = new System.Drawing.Point(9, 9);
        this.lbImage.Name = "lbImage";
        this.lbImage.Size = new System.Drawing.Size(50, 50);
        this.lbImage.TabIndex = 62;
        // 
        // lbMC
        // 
        this.lbMC.AutoSize = true;
        this.lbMC.Location = new System.Drawing.Point(6, 67);
        this.lbMC.Name = "lbMC";
        this.lbMC.Size = new System.Drawing.Size(32, 13);
        this.lbMC.TabIndex = 65;
        this.lbMC.Text = "{MC}";
        // 
        // tbMC
        // 
        this.tbMC.Location = new System.Drawing.Point(9, 83);
        this.tbMC.Name = "tbMC";
        this.tbMC.ReadOnly = true;
        this.tbMC.Size = new System.Drawing.Size(90, 21);
        this.tbMC.TabIndex = 2;
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(229, 22);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(37, 13);
        this.label3.TabIndex = 67;
        this.label3.Text = "{Port}";
        // 
        // tbPort
        // 
        this.tbPort.Location = new System.Drawing.Point(232, 38);
        this.tbPort.Name = "tbPort";
        this.tbPort.ReadOnly = true;
        this.tbPort.Size = new System.Drawing.Size(141, 21);
        this.tbPort.TabIndex = 1;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(127, 67);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(31, 13);
        this.label4.TabIndex = 69;
        this.label4.Text = "{NC}";
        // 
        // tbNC
        // 
        this.tbNC.Location = new System.Drawing.Point(130, 83);
        this.tbNC.Name = "tbNC";
        this.tbNC.ReadOnly = true;
        this.tbNC.Size = new System.Drawing.Size(89, 21);
        this.tbNC.TabIndex = 3;
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(246, 67);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(56, 13);
        this.label5.TabIndex = 71;
        this.label5.Text = "{Modules}";
        // 
        // tbModuleCount
        // 
        this.tbModuleCount.AcceptNegative = false;
        this.tbModuleCount.FormatString = "0";
        this.tbModuleCount.Location = new System.Drawing.Point(249, 83);
        this.tbModuleCount.MaxLength = 12;
        this.tbModuleCount.Name = "tbModuleCount";
        this.tbModuleCount.ReadOnly = true;
        this.tbModuleCount.Size = new System.Drawing.Size(53, 21);
        this.tbModuleCount.TabIndex = 4;
        this.tbModuleCount.Text = "0";
        this.tbModuleCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.tbModuleCount.Value = 0;
        // 
        // tbSedCount
        // 
        this.tbSedCount.AcceptNegative = false;
        this.tbSedCount.FormatString = "0";
        this.tbSedCount.Location = new System.Drawing.Point(320, 83);
        this.tbSedCount.MaxLength = 12;
        this.tbSedCount.Name = "tbSedCount";
        this.tbSedCount.ReadOnly = true;
        this.tbSedCount.Size = new System.Drawing.Size(53, 21);
        this.tbSedCount.TabIndex = 5;
        this.tbSedCount.Text = "0";
        this.tbSedCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.tbSedCount.Value = 0;
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(317, 67);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(41, 13);
        this.label6.TabIndex = 74;
        this.label6.Text = "{SEDs}";
        // 
        // lvModules
        // 
        this.lvModules.AllowColumnReorder = true;
        this.lvModules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right));
        this.lvModules.Location = new System.Drawing.Point(9, 130);
        this.lvModules.Name = "lvModules";
        this.lvModules.NotSelectable = false;
        this.lvModules.ObjectType = null;
        this.lvModules.ReadOnlyPopups = false;
        this.lvModules.ReversedOrder = false;
        this.lvModules.Size = new System.Drawing.Size(364, 199);
        this.lvModules.SortColumn = 0;
        this.lvModules.TabIndex = 6;
        this.lvModules.UseCompatibleStateImageBehavior = false;
        // 
        // btMCModule
        // 
        this.btMCModule.BackColor = System.Drawing.Color.Transparent;
        this.btMCModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.btMCModule.Font = new System.Drawing.Font(UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.btMCModule.ForeColor = System.Drawing.Color.White;
        this.btMCModule.Image = global::Valnelix.UI.Images.stick_20;
        this.btMCModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
        this.btMCModule.Location = new System.Drawing.Point(99, 82);
        this.btMCModule.Name = "btMCModule";
        this.btMCModule.Size = new System.Drawing.Size(22, 22);
        this.btMCModule.StatusLocation = new System.Drawing.Point(0, 0);
        this.btMCModule.StatusSize = 0;
        this.btMCModule.TabIndex = 77;
        this.btMCModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
        this.btMCModule.TextTop = 0;
        this.btMCModule.Title = null;
        this.btMCModule.Click += new System.EventHandler(this.btMCModule_Click);
        // 
        // btNCModule
        // 
        this.btNCModule.BackColor = System.Drawing.Color.Transparent;
        this.btNCModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.btNCModule.Font = new System.Drawing.Font(UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.btNCModule.ForeColor = System.Drawing.Color.White;
        this.btNCModule.Image = global::Valnelix.UI.Images.module_20;
        this.btNCModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
        this.btNCModule.Location = new System.Drawing.Point(219, 82);
        this.btNCModule.Name = "btNCModule";
        this.btNCModule.Size = new System.Drawing.Size(22, 22);
        this.btNCModule.StatusLocation = new System.Drawing.Point(0, 0);
        this.btNCModule.StatusSize = 0;
        this.btNCModule.TabIndex = 78;
        this.btNCModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
        this.btNCModule.TextTop = 0;
        this.btNCModule.Title = null;
        this.btNCModule.Click += new System.EventHandler(this.btNCModule_Click);
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(6, 114);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(56, 13);
        this.label2.TabIndex = 79;
        this.label2.Text = "{Modules}";
        // 
        // NetworkSettingsPopup
        // 
        this.ClientSize = new System.Drawing.Size(386, 497);
        this.DefaultButtonVisible = true;
        this.Name = "NetworkSettingsPopup";
        this.Text = "{Network settings}";
        this.pnSettingsMain.ResumeLayout(false);
        this.pnSettingsMain.PerformLayout();
        this.pnMain.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label lbMC;
    private PWTextBox tbMC;
    private System.Windows.Forms.Label label1;
    private PWTextBox tbName;
    private System.Windows.Forms.Label lbImage;
    private System.Windows.Forms.Label label3;
    private PWTextBox tbPort;
    private Valnelix.UI.Controls.PWNumberBox tbModuleCount;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private PWTextBox tbNC;
    private Valnelix.UI.Controls.PWNumberBox tbSedCount;
    private System.Windows.Forms.Label label6;
    private PWObjectListView lvModules;
    private Valnelix.UI.Controls.PWImageControl btNCModule;
    private Valnelix.UI.Controls.PWImageControl btMCModule;
    private System.Windows.Forms.Label label2;
}
}
