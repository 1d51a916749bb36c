using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Controls;

namespace LanmeNex.Pages
{
    /// <summary>
    /// Closing page. It shows a fixed message and adds no navigation logic of its own.
    /// </summary>
    public class FinishPage : MeterWizardPage
    {
        private IContainer components;

        private PWRtfBox pwRtfBox1;

        public FinishPage()
        {
            InitializeComponent();
        }

        private void FinishPage_BeforeNextPage(object sender, CancelEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose, not from the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft S" +
    "ans Serif;}{\\f1\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Meter " +
    "wizard finished\\}\\f1\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(484, 244);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // FinishPage
            // 
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "FinishPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FinishPage_BeforeNextPage);
            this.ResumeLayout(false);

        }
    }
}
