using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI;

namespace SyteRio.Controls
{
   public class BottomToolBar : PWButtonBar
   {
      private IContainer components;
      private PWImageControl btHelp;

      public BottomToolBar()
      {
         InitializeComponent();

         // Set after InitializeComponent so it replaces the designer's bottombar_bg. The help
         // button's Tag "help" is the value a ButtonPressed handler would match.
         BackgroundImage = Calberix.calberix_bottom_bar_59;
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
      this.btHelp = new Valnelix.UI.Controls.PWImageControl();
      this.SuspendLayout();
      // 
      // btHelp
      // 
      this.btHelp.AutoSize = true;
      this.btHelp.BackColor = System.Drawing.Color.Transparent;
      this.btHelp.Font = Valnelix.UI.Util.Font;
      this.btHelp.Image = global::SyteRio.Properties.Resources.bt_bottom_help;
      this.btHelp.ImageInflation = -1;
      this.btHelp.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btHelp.Location = new System.Drawing.Point(0, 3);
      this.btHelp.Name = "btHelp";
      this.btHelp.Size = new System.Drawing.Size(75, 53);
      this.btHelp.StatusLocation = new System.Drawing.Point(0, 0);
      this.btHelp.StatusSize = 0;
      this.btHelp.TabIndex = 2;
      this.btHelp.Tag = "help";
      this.btHelp.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.btHelp.TextTop = 0;
      this.btHelp.Title = "{Help}";
      // 
      // BottomToolBar
      // 
      this.BackgroundImage = global::SyteRio.Properties.Resources.bottombar_bg;
      this.Controls.Add(this.btHelp);
      this.Name = "BottomToolBar";
      this.Size = new System.Drawing.Size(608, 60);
      this.ResumeLayout(false);
      this.PerformLayout();

      }
      #endregion
      }
}
