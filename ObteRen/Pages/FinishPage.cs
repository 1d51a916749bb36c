using System.ComponentModel;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;

namespace ObteRen.Pages
{
    /// <summary>
    /// Last page of the main window; MainForm.CloseWindow goes here. Only Finish is left, which
    /// ends the wizard (MainForm_FinishPressed).
    /// </summary>
    public class FinishPage : UpdateWizardPage
    {
        private IContainer components = null;
        private PWRtfBox pwRtfBox1;

        public FinishPage()
        {
            InitializeComponent();
        }

        private void FinishPage_OnShow(object sender, HandledEventArgs e)
        {
            // The handler also runs while the page is not visible; the buttons are set only when
            // it is shown.
            if (!Visible)
            {
                return;
            }
            // All other navigation buttons are disabled, so Finish is the only way out.
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Finish;
        }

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
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.SuspendLayout();
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwRtfBox1.ForeColor = System.Drawing.Color.Black;
            this.pwRtfBox1.Location = new System.Drawing.Point(4, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Microso" +
                "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Update finished.\\}\\par\r\n" +
                "}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(492, 270);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // FinishPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "FinishPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FinishPage_OnShow);
            this.ResumeLayout(false);
        }
    }
}
