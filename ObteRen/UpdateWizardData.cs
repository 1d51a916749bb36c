using System.Collections.Generic;
using Valnelix.UI.Wizard;
using Valnelix.Dal;

namespace ObteRen
{
    /// <summary>
    /// Data shared by the wizard pages. The static flags apply to the whole process; the instance
    /// fields belong to one wizard run.
    /// </summary>
    public class UpdateWizardData : WizardData
    {
        public static bool AutoRestartSource = false;
        public static bool AutoRestartSourceAfterPreparation = false;
        public static bool AutoUpdate = false;
        public static bool AutoActivate = false;
        public static bool Terminate = false;

        public string PortName;
        public PWNetwork Network;
        public List<PWModule> ModulesToUpdate = new List<PWModule>();
        /// <summary>
        /// Writers and readers lock on this list itself. FirmwareActivatePage drains it on each
        /// info tick.
        /// </summary>
        public List<PWModule> RefreshedModules = new List<PWModule>();
        public bool Finished = false;
        public static List<PWModule> AllUpdatableModules = new List<PWModule>();
    }
}
