/*
 * Base for the update wizard's pages. Static properties forward to process-wide flags on
 * UpdateWizardData, and instance properties forward to the current wizard's UpdateWizardData, so
 * pages of one wizard share network, port and module lists. ReopenNetwork blocks while rescanning
 * ports and keeps the UI pumping meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI.Wizard;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core.Threads;
using Valnelix.Images;
using System.Threading;

namespace ObteRen.Pages
{
	public class UpdateWizardPage : PWWizardPage
    {
        public static Boolean AutoRestartSource { get { return UpdateWizardData.AutoRestartSource; } set { UpdateWizardData.AutoRestartSource = value; } }
        public static Boolean AutoRestartSourceAfterPreparation { get { return UpdateWizardData.AutoRestartSourceAfterPreparation; } set { UpdateWizardData.AutoRestartSourceAfterPreparation = value; } }
        public static Boolean AutoUpdate { get { return UpdateWizardData.AutoUpdate; } set { UpdateWizardData.AutoUpdate = value; } }
        public static Boolean AutoActivate { get { return UpdateWizardData.AutoActivate; } set { UpdateWizardData.AutoActivate = value; } }
        public static Boolean Terminate { get { return UpdateWizardData.Terminate; } set { UpdateWizardData.Terminate = value; } }
        public static List<PWModule> AllUpdatableModules { get { return UpdateWizardData.AllUpdatableModules; } }
        /// <summary>
        /// Each instance property casts Wizard.WizardData, which throws InvalidCastException if the
        /// wizard holds another data type.
        /// </summary>
        public List<PWModule> RefreshedModules { get { return ((UpdateWizardData)Wizard.WizardData).RefreshedModules; } }
        public string PortName { get { return ((UpdateWizardData)Wizard.WizardData).PortName; } set { ((UpdateWizardData)Wizard.WizardData).PortName = value; } }
        public PWNetwork Network { get { return ((UpdateWizardData)Wizard.WizardData).Network; } set { ((UpdateWizardData)Wizard.WizardData).Network = value; } }
        public List<PWModule> ModulesToUpdate { get { return ((UpdateWizardData)Wizard.WizardData).ModulesToUpdate; } }
        public Boolean Finished { get { return ((UpdateWizardData)Wizard.WizardData).Finished; } set { ((UpdateWizardData)Wizard.WizardData).Finished = value; } }

        /// <summary>
        /// First scans all configured ports, waiting at least delay seconds and until the scan
        /// ends. Then it scans only PortName. Messages are pumped every 100 ms, and any exception
        /// in a wait step is swallowed.
        /// </summary>
        internal void ReopenNetwork(int delay)
        {
            Wizard.Status = "{Searching for MC...}";
            DateTime d = DateTime.Now.AddSeconds(delay);
            Valnelix.Core.Threads.ScanPortsThread.StartThread(Valnelix.Settings.PWSettings.ComPortNames);
            // Both conditions must clear: with delay 10 and a scan that ends after 3 s, the loop
            // still waits the full 10 s.
            while (DateTime.Now < d || Valnelix.Core.Threads.ScanPortsThread.IsRunning)
            {
                try { Thread.Sleep(100); Application.DoEvents(); }
                catch { }
            };
            List<string> l = new List<string>();
            l.Add(PortName);
            Valnelix.Core.Threads.ScanPortsThread.StartThread(l);
            while (Valnelix.Core.Threads.ScanPortsThread.IsRunning)
            {
                try { Thread.Sleep(100); Application.DoEvents(); }
                catch { }
            };
        }
	}
}
