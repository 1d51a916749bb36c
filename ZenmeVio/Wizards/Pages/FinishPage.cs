using System.Windows.Forms;
using Valnelix.UI.Controls;
using ValdeTor.Pages;

namespace ZenmeVio.Wizards.Pages
{
    /// <summary>
    /// Last page of the "Add modules" wizard: a fixed message; Finish closes the wizard.
    /// </summary>
    public class FinishPage : ConfigWizardPage
    {
        private PWRtfBox pwRtfBox1;

        public FinishPage()
        {
            pwRtfBox1 = new PWRtfBox();
            pwRtfBox1.Dock = DockStyle.Fill;
            pwRtfBox1.Name = "pwRtfBox1";
            pwRtfBox1.Rtf = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil Microsoft Sans Serif;}}\\f0\\fs17\\{rtf:Modules added.\\}\\par}";
            Controls.Add(pwRtfBox1);
        }
    }
}
