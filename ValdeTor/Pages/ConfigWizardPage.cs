using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Base of the configuration wizard pages: the wizard's ConfigWizardData, typed.
    /// </summary>
    public class ConfigWizardPage : PWWizardPage
    {
        public ConfigWizardData Data
        {
            get { return Wizard == null ? null : Wizard.WizardData as ConfigWizardData; }
        }

        public PWNetwork Network
        {
            get { return Data.Network; }
            set { Data.Network = value; }
        }
    }
}
