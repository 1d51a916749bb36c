using System.Windows.Forms;
using Valnelix.UI.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// First page of the configuration wizard: what it will do. (Not named WelcomePage: the meter
    /// wizard imports this namespace and has its own.)
    /// </summary>
    public class ConfigWelcomePage : ConfigWizardPage
    {
        internal PWRtfBox pwRtfBox1;

        public ConfigWelcomePage()
        {
            pwRtfBox1 = new PWRtfBox();
            pwRtfBox1.Dock = DockStyle.Fill;
            pwRtfBox1.Name = "pwRtfBox1";
            pwRtfBox1.Rtf = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil Microsoft Sans Serif;}}\\f0\\fs17\\{rtf:Configuration wizard welcome.\\}\\par}";
            Controls.Add(pwRtfBox1);
        }
    }
}
