using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// A screen of the main window: a 25-pixel bar on top with the screen's title and a Back
    /// button, above the screen's own content. The window asks MayLeave before it switches to
    /// another screen.
    /// </summary>
    public class PWMainPanel : PWUserControl
    {
        public delegate bool MayLeaveHandler();

        /// <summary>
        /// Asked before the window leaves the screen; false keeps it.
        /// </summary>
        public event MayLeaveHandler MayLeave;

        protected PWPanel pnTop;
        protected Label lbTopTitle;
        protected PWImageControl btBack;

        public PWMainPanel()
        {
            this.pnTop = new PWPanel();
            this.lbTopTitle = new Label();
            this.btBack = new PWImageControl();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.BackgroundImage = Calberix.calberix_center_bar_80;
            this.pnTop.BackgroundImageLayout = ImageLayout.Stretch;
            this.pnTop.Controls.Add(this.btBack);
            this.pnTop.Controls.Add(this.lbTopTitle);
            this.pnTop.Dock = DockStyle.Top;
            this.pnTop.Location = new Point(0, 0);
            this.pnTop.Name = "pnTop";
            this.pnTop.Size = new Size(902, 25);
            this.pnTop.TabIndex = 0;
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.AutoSize = true;
            this.lbTopTitle.BackColor = Color.Transparent;
            this.lbTopTitle.Font = new Font(Util.FontName, 8.25f, FontStyle.Bold);
            this.lbTopTitle.ForeColor = Color.White;
            this.lbTopTitle.Location = new Point(6, 6);
            this.lbTopTitle.Name = "lbTopTitle";
            this.lbTopTitle.Text = "Title";
            // 
            // btBack
            // 
            this.btBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btBack.ForeColor = Color.White;
            this.btBack.Location = new Point(822, 2);
            this.btBack.Name = "btBack";
            this.btBack.Size = new Size(75, 21);
            this.btBack.Title = "{Back}";
            // 
            // PWMainPanel
            // 
            this.Controls.Add(this.pnTop);
            this.Name = "PWMainPanel";
            this.Size = new Size(902, 614);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The title in the top bar; a translation code is translated.
        /// </summary>
        public void SetTitle(string title)
        {
            lbTopTitle.Text = _T(title);
        }

        /// <summary>
        /// True when no handler keeps the screen.
        /// </summary>
        public bool CheckMayLeave()
        {
            if (MayLeave != null)
                return MayLeave();
            return true;
        }
    }
}
