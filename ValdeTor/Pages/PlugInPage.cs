using System.Windows.Forms;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI;

namespace ValdeTor.Pages
{
    public partial class PlugInPage : ConfigWizardPage
    {
        /// <summary>
        /// Static page that only shows the placement instructions text.
        /// </summary>
        public PlugInPage()
        {
            InitializeComponent();
        }
    }
}
