namespace Valnelix.UI.Controls
{
    partial class PWSubPanel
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnBottom = new Valnelix.UI.Controls.PWPanel();
            this.SuspendLayout();
            // 
            // pnBottom
            // 
            this.pnBottom.BackgroundImage = Images.inner_bottom_pannel;
            this.pnBottom.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnBottom.ForeColor = System.Drawing.Color.White;
            this.pnBottom.Location = new System.Drawing.Point(0, 285);
            this.pnBottom.Margin = new System.Windows.Forms.Padding(0);
            this.pnBottom.Name = "pnBottom";
            this.pnBottom.Size = new System.Drawing.Size(645, 80);
            this.pnBottom.TabIndex = 4;
            // 
            // PWSubPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pnBottom);
            this.Name = "PWSubPanel";
            this.Size = new System.Drawing.Size(645, 365);
            this.ResumeLayout(false);

        }

        #endregion

        protected PWPanel pnBottom;
    }
}
