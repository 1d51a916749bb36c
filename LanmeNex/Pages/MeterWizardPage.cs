using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.UI;
using Valnelix.UI.Wizard.Forms;
using ValdeTor.Pages;

namespace LanmeNex.Pages
{
    /// <summary>
    /// Base for the meter wizard pages. Every property reads or writes the shared MeterWizardData,
    /// so values carry across pages; the casts assume Wizard.WizardData is a MeterWizardData.
    /// </summary>
    public class MeterWizardPage : ConfigWizardPage
    {
        public XmlDocument MetersXmlDoc
        {
            // Only usable once Wizard is set; OnLoad assigns it from ParentForm when it is
            // missing.
            get => ((MeterWizardData) Wizard.WizardData).MetersXmlDoc;
        }
        public XmlDocument ModuleSettingsXmlDoc
        {
            get => ((MeterWizardData) Wizard.WizardData).ModuleSettingsXmlDoc;
        }
        public XmlDocument MeterSettingsXmlDoc
        {
            get => ((MeterWizardData) Wizard.WizardData).MeterSettingsXmlDoc;
        }
        public bool Saved
        {
            get => ((MeterWizardData) Wizard.WizardData).Saved;
            set => ((MeterWizardData) Wizard.WizardData).Saved = value;
        }
        public EthernetDevice CurrentDevice
        {
            get => ((MeterWizardData) Wizard.WizardData).CurrentDevice;
            set => ((MeterWizardData) Wizard.WizardData).CurrentDevice = value;
        }
        protected override void OnLoad(System.EventArgs e)
        {
            if (Wizard == null)
                Wizard = ParentForm as WizardForm;
            if (Wizard != null)
            {
                // Each derived page runs this on load, so loading any page replaces the shared
                // device, meter and settings with empty instances.
                CurrentDevice = new EthernetDevice(string.Empty);
                CurrentMeter = new ModBusDevice(string.Empty);
                CurrentEthernetSetting = new EthernetSettings(string.Empty);
                CurrentMeterSetting = new ModBusSettings(string.Empty);
            }
            // Called after Wizard is set, so Load event handlers raised by the base can use the
            // properties.
            base.OnLoad(e);
        }
        public ModBusDevice CurrentMeter
        {
            get => ((MeterWizardData) Wizard.WizardData).CurrentMeter;
            set => ((MeterWizardData) Wizard.WizardData).CurrentMeter = value;
        }
        public EthernetSettings CurrentEthernetSetting
        {
            get => ((MeterWizardData) Wizard.WizardData).CurrentEthernetSetting;
            set => ((MeterWizardData) Wizard.WizardData).CurrentEthernetSetting = value;
        }
        public ModBusSettings CurrentMeterSetting
        {
            get => ((MeterWizardData) Wizard.WizardData).CurrentMeterSetting;
            set => ((MeterWizardData) Wizard.WizardData).CurrentMeterSetting = value;
        }
        public EthernetDevice ModulelessMeters
        {
            get => ((MeterWizardData) Wizard.WizardData).ModulelessMeters;
            set => ((MeterWizardData) Wizard.WizardData).ModulelessMeters = value;
        }
        public MeterWizardPage()
        {
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Font
            // 
            this.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, 
                                                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = nameof(MeterWizardPage);
            this.ResumeLayout(false);
        }
    }
}
