using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using Valnelix.UI;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Core.Activations;
using Valnelix.UI.Wizard;


namespace ValdeTor
{
    /// <summary>
    /// State shared by the configuration wizard pages. Every field starts unset except TypeFilter,
    /// which starts at -1.
    /// </summary>
    public class ConfigWizardData : WizardData
    {
        public IList<PWNetwork> Networks;
        public PWNetwork        Network;
        public string           Key;
        public string           SmileId;

        public int TypeFilter = -1;

        public delegate bool        AddMacHandler(string mac);
        public AddMacHandler        AddMacAddress;
    }
}
