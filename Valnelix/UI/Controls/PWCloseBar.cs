using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// This object is a close bar to be used on skinned <see cref="Form"/>s.
    /// Buttons on this control are hard coded.
    /// </summary>
    public class PWCloseBar : PWUserControl
    {
        private System.ComponentModel.IContainer components;

        private Controls.PWImageControl btMinimize;
        private Controls.PWImageControl btNormalize;
        private Controls.PWImageControl btClose;
        private PWImageControl btMaximize;
        /// <summary>
        /// Close, maximize and minimize take their images from Calberix after the designer step.
        /// btNormalize keeps the image loaded from resources.
        /// </summary>
        public PWCloseBar()
        {
            InitializeComponent();
            this.btClose.Image = Calberix.calberix_window_bt_close;
            this.btMaximize.Image = Calberix.calberix_window_bt_maximize;
            this.btMinimize.Image = Calberix.calberix_window_bt_minimize;
        }


        /// <summary>
        /// Makes sure that the correct buttons are visible depending on the current window state.
        /// </summary>
        private void PWCloseBar_LocationChanged(object sender, EventArgs e)
        {
            Form mainForm = this.FindForm();
            if (mainForm == null) return;
            // btNormalize and btMaximize share the slot at x = 23, so the window state picks which
            // of them shows. This runs only when the bar's location changes; until then the
            // designer visibility applies.
            switch (mainForm.WindowState)
            {
                case FormWindowState.Minimized:
                    this.btMaximize.Visible = this.btNormalize.Visible = true;
                    this.btMinimize.Visible = false;
                    break;
                case FormWindowState.Maximized:
                    this.btMinimize.Visible = this.btNormalize.Visible = true;
                    this.btMaximize.Visible = false;
                    break;
                case FormWindowState.Normal:
                    this.btMinimize.Visible = this.btMaximize.Visible = true;
                    this.btNormalize.Visible = false;
                    break;
                default:
                    break;
            }
            // Heights are forced back to 18 after every state check.
            btClose.Height = btNormalize.Height = btMinimize.Height = btMaximize.Height = 18;
        }


        #region Component Designer generated code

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWCloseBar));
            this.btMinimize = new Controls.PWImageControl();
            this.btNormalize = new Controls.PWImageControl();
            this.btClose = new Controls.PWImageControl();
            this.btMaximize = new PWImageControl();
            this.SuspendLayout();
            // 
            // btMinimize
            // 
            this.btMinimize.BackColor = System.Drawing.Color.Transparent;
            this.btMinimize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btMinimize.Font = Valnelix.UI.Util.Font;
            this.btMinimize.ForeColor = System.Drawing.Color.White;
            this.btMinimize.Image = ((System.Drawing.Image)(resources.GetObject("btMinimize.Image")));
            this.btMinimize.ImageInflation = 0;
            this.btMinimize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btMinimize.Location = new System.Drawing.Point(4, 2);
            this.btMinimize.Name = "btMinimize";
            this.btMinimize.Size = new System.Drawing.Size(18, 18);
            this.btMinimize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btMinimize.StatusSize = 0;
            this.btMinimize.TabIndex = 0;
            this.btMinimize.TabStop = false;
            this.btMinimize.Tag = "minimize";
            this.btMinimize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btMinimize.TextTop = 0;
            this.btMinimize.Title = null;
            // 
            // btNormalize
            // 
            this.btNormalize.BackColor = System.Drawing.Color.Transparent;
            this.btNormalize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btNormalize.Font = Valnelix.UI.Util.Font;
            this.btNormalize.ForeColor = System.Drawing.Color.White;
            this.btNormalize.Image = ((System.Drawing.Image)(resources.GetObject("btNormalize.Image")));
            this.btNormalize.ImageInflation = 0;
            this.btNormalize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNormalize.Location = new System.Drawing.Point(23, 2);
            this.btNormalize.Name = "btNormalize";
            this.btNormalize.Size = new System.Drawing.Size(18, 18);
            this.btNormalize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNormalize.StatusSize = 0;
            this.btNormalize.TabIndex = 1;
            this.btNormalize.TabStop = false;
            this.btNormalize.Tag = "normalize";
            this.btNormalize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNormalize.TextTop = 18;
            this.btNormalize.Title = null;
            // 
            // btClose
            // 
            this.btClose.BackColor = System.Drawing.Color.Transparent;
            this.btClose.Font = Valnelix.UI.Util.Font;
            this.btClose.ForeColor = System.Drawing.Color.White;
            this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
            this.btClose.ImageInflation = 0;
            this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btClose.Location = new System.Drawing.Point(42, 2);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(18, 18);
            this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
            this.btClose.StatusSize = 0;
            this.btClose.TabIndex = 2;
            this.btClose.TabStop = false;
            this.btClose.Tag = "close";
            this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btClose.TextTop = 0;
            this.btClose.Title = null;
            // 
            // btMaximize
            // 
            this.btMaximize.BackColor = System.Drawing.Color.Transparent;
            this.btMaximize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btMaximize.Font = Valnelix.UI.Util.Font;
            this.btMaximize.ForeColor = System.Drawing.Color.White;
            this.btMaximize.Image = ((System.Drawing.Image)(resources.GetObject("btMaximize.Image")));
            this.btMaximize.ImageInflation = 0;
            this.btMaximize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btMaximize.Location = new System.Drawing.Point(23, 2);
            this.btMaximize.Name = "btMaximize";
            this.btMaximize.Size = new System.Drawing.Size(18, 18);
            this.btMaximize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btMaximize.StatusSize = 0;
            this.btMaximize.TabIndex = 3;
            this.btMaximize.TabStop = false;
            this.btMaximize.Tag = "maximize";
            this.btMaximize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btMaximize.TextTop = 0;
            this.btMaximize.Title = null;
            this.btMaximize.Visible = false;
            // 
            // PWCloseBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.btMaximize);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btNormalize);
            this.Controls.Add(this.btMinimize);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "PWCloseBar";
            this.Size = new System.Drawing.Size(64, 24);
            this.LocationChanged += new System.EventHandler(this.PWCloseBar_LocationChanged);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
