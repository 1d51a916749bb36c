/*
 * Shows one read-only text in a rich-text box that fills the page, and disposes the component
 * container with the page.
 */
using System.ComponentModel;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;

namespace ObteRen.Pages
{
    /// <summary>
    /// First page of the update wizard. It only shows a text; Next goes on to the update check.
    /// </summary>
    public class WelcomePage : UpdateWizardPage
    {
        private IContainer components = null;
        private PWRtfBox pwRtfBox1;

        public WelcomePage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fill docking makes the page's layout size the box, so the Location and Size set here are
        /// overridden; layout stays suspended until the box is added.
        /// </summary>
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
                "ft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Update Wizard\\}\\par\r\n" +
                "}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(492, 270);
            this.pwRtfBox1.TabIndex = 1;
            // 
            // WelcomePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pwRtfBox1);
            this.Name = "WelcomePage";
            this.ResumeLayout(false);
        }
    }
}
