using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI;
using Valnelix.Settings;
using Valnelix.Core;

namespace SyteRio.Controls
{
   public class TopToolBar : PWButtonBar
   {
      private IContainer components;
      private PictureBox piLogo;
      public Label lbVersion;
      private PWImageControl btClose;

      public TopToolBar()
      {
         InitializeComponent();
         // Runs after InitializeComponent so these images replace the ones the designer assigns;
         // moving them above that call would let the designer values win.
         BackgroundImage=Calberix.calberix_top_bar_80;
         piLogo.Image = Calberix.calberix_em_logo_50;
         btClose.Image = Calberix.calberix_bt_close_15;
       }

      private void TopToolBar_ButtonPressed(object sender, EventArgs e)
      {
         Control ctrl = (Control)sender;
         // Only tagged controls act; a press on one without a Tag is ignored.
         if(ctrl.Tag==null)
            return;

         Form form = FindForm();

         switch(ctrl.Tag.ToString())
         {
            // Matches the Tag string set on btClose in the designer, so the tag and this case must
            // stay in step.
            case "close":
               form.Close();
               break;
         }
      }
      // Clean up any resources being used.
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
         this.piLogo = new System.Windows.Forms.PictureBox();
         this.lbVersion = new System.Windows.Forms.Label();
         this.btClose = new Valnelix.UI.Controls.PWImageControl();
         ((System.ComponentModel.ISupportInitialize)(this.piLogo)).BeginInit();
         this.SuspendLayout();
         //
         // piLogo
         //
         this.piLogo.BackColor = System.Drawing.Color.Transparent;
         this.piLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
         this.piLogo.Image = global::SyteRio.Properties.Resources.logo_top_50;
         this.piLogo.Location = new System.Drawing.Point(16, 16);
         this.piLogo.Name = "piLogo";
         this.piLogo.Size = new System.Drawing.Size(210, 48);
         this.piLogo.TabIndex = 7;
         this.piLogo.TabStop = false;
         // 
         // lbVersion
         // 
         this.lbVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.lbVersion.BackColor = System.Drawing.Color.Transparent;
         this.lbVersion.ForeColor = Color.DimGray;
         this.lbVersion.Location = new System.Drawing.Point(518, 62);
         this.lbVersion.Name = "lbVersion";
         this.lbVersion.Size = new System.Drawing.Size(165, 18);
         this.lbVersion.TabIndex = 9;
         this.lbVersion.Text = "version info";
         this.lbVersion.TextAlign = System.Drawing.ContentAlignment.BottomRight;
         // 
         // btClose
         // 
         this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btClose.BackColor = System.Drawing.Color.Transparent;
         this.btClose.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.btClose.ForeColor = System.Drawing.Color.White;
         this.btClose.Image = global::SyteRio.Properties.Resources.bt_close_15;
         this.btClose.ImageInflation = 0;
         this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
         this.btClose.Location = new System.Drawing.Point(668, -1);
         this.btClose.Name = "btClose";
         this.btClose.Size = new System.Drawing.Size(16, 16);
         this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
         this.btClose.StatusSize = 0;
         this.btClose.TabIndex = 10;
         this.btClose.Tag = "close";
         this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
         this.btClose.TextTop = 0;
         this.btClose.Title = null;
         // 
         // TopToolBar
         // 
         this.BackgroundImage = Properties.Resources.topbar_bg2;
         this.Controls.Add(this.btClose);
         this.Controls.Add(this.lbVersion);
         this.Controls.Add(this.piLogo);
         this.Name = "TopToolBar";
         this.Size = new System.Drawing.Size(683, 80);
         this.ButtonPressed += new EventHandler(TopToolBar_ButtonPressed);
         ((System.ComponentModel.ISupportInitialize)(this.piLogo)).EndInit();
         this.ResumeLayout(false);

      }
      #endregion
   }
}
