using System;
using System.IO;
using System.Xml;
using Valnelix.Dal;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Settings;

namespace Valnelix.Core.Meters
{
    /// <summary>
    /// A Modbus meter module: its bus address and its meter type, which is looked up by guid in
    /// the meter types of the meter wizard (ModbusConfig.xml in PWSettings.ModBusConfigFolder).
    /// </summary>
    public class ModbusMeter
    {
        private static XmlDocument _types;
        private static DateTime _typesDate;

        public PWModule Module { get; private set; }

        private ModbusMeter(PWModule mod)
        {
            Module = mod;
        }

        public static ModbusMeter Get(PWModule mod)
        {
            return new ModbusMeter(mod);
        }

        public byte BusAddress
        {
            get { return (byte)Module.GetParameter("mbad", 0); }
            set { Module.SetParameter("mbad", (int)value); }
        }

        public string Model
        {
            get { return Module.GetParameter("mbmd", ""); }
            set { Module.SetParameter("mbmd", value ?? ""); }
        }

        public string ModelGuid
        {
            get { return Module.GetParameter("mbmg", ""); }
            set { Module.SetParameter("mbmg", value ?? ""); }
        }

        /// <summary>
        /// The meter type (ModBusSettings) of the types file; a type that is not (or no longer)
        /// there gives an empty type with the model and guid the meter was stored with.
        /// </summary>
        public MeterSettings Settings
        {
            get
            {
                ModBusSettings settings = null;
                lock (typeof(ModbusMeter))
                {
                    string path = PWSettings.ModBusConfigFolder + "ModbusConfig.xml";
                    if (File.Exists(path))
                    {
                        if (_types == null || _typesDate != File.GetLastWriteTime(path))
                        {
                            WizardUtils.ClearCache();
                            _typesDate = File.GetLastWriteTime(path);
                            _types = new XmlDocument();
                            _types.Load(path);
                        }
                        settings = WizardUtils.GetModBusSettingByGUId(_types, ModelGuid);
                    }
                }
                if (settings == null)
                {
                    settings = new ModBusSettings(Model);
                    settings.Guid = ModelGuid;
                    settings.Model = Model;
                }
                return settings;
            }
        }

        /// <summary>Takes the meter off its gateway and deletes its module.</summary>
        public void Delete()
        {
            if (Module.Gateway != null) Module.Gateway.RemoveModule(Module);
            Module.Delete();
        }
    }
}
