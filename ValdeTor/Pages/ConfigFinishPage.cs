using System.Windows.Forms;
using Valnelix.UI.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Last page of the configuration wizard; Finish closes it. (Not named FinishPage: the meter
    /// wizard imports this namespace and has its own.)
    /// </summary>
    public class ConfigFinishPage : ConfigWizardPage
    {
        internal PWRtfBox pwRtfBox1;

        public ConfigFinishPage()
        {
            pwRtfBox1 = new PWRtfBox();
            pwRtfBox1.Dock = DockStyle.Fill;
            pwRtfBox1.Name = "pwRtfBox1";
            pwRtfBox1.Rtf = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil Microsoft Sans Serif;}}\\f0\\fs17\\{rtf:Configuration wizard finished.\\}\\par}";
            Controls.Add(pwRtfBox1);
        }
    }
}
