using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// A sub panel split in two side by side (e.g. a tree at the left, a chart at the right) above
    /// its bottom bar.
    /// </summary>
    public class PWSplitPanel : PWSubPanel
    {
        protected SplitContainer spMain;

        public PWSplitPanel()
        {
            this.spMain = new SplitContainer();
            this.spMain.SuspendLayout();
            this.SuspendLayout();
            this.spMain.Dock = DockStyle.Fill;
            this.spMain.Name = "spMain";
            this.spMain.TabIndex = 0;
            this.Controls.Add(this.spMain);
            this.spMain.BringToFront();
            this.spMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
