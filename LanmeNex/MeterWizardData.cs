using System.Windows.Forms;
using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using ValdeTor;

namespace LanmeNex
{
    /// <summary>
    /// Shared state for all MeterWizardPage pages, which cast WizardData to this type. Loading any
    /// page resets the device, meter and settings fields.
    /// </summary>
    public class MeterWizardData : ConfigWizardData
    {
        public string ModuleSettingsFileName;
        public string MeterSettingsFileName;
        public string MetersFileName;

        public XmlDocument ModuleSettingsXmlDoc;
        public XmlDocument MeterSettingsXmlDoc;
        public XmlDocument MetersXmlDoc;

        public EthernetDevice ModulelessMeters;

        public EthernetSettings CurrentEthernetSetting;
        public Valnelix.ExternalDevices.Protocols.ModBus.ModBusSettings CurrentMeterSetting;
        public EthernetDevice CurrentDevice;
        public ModBusDevice CurrentMeter;

        public bool Saved;

    }
}
