using Valnelix.Dal;
using Valnelix.ExternalDevices;
using Valnelix.ExternalDevices.Helpers;

namespace Valnelix.Core.Gateways
{
    /// <summary>
    /// An Ethernet module (gateway of type "modbus") that reaches Modbus meters over TCP: host,
    /// port and model are the gateway's; its type guid, socket time-out and mode are kept as
    /// parameters.
    /// </summary>
    public class ModbusGateway
    {
        public const string TYPE = "modbus";

        public PWGateway Gateway { get; private set; }

        private ModbusGateway(PWGateway gw)
        {
            Gateway = gw;
        }

        public static ModbusGateway Get(PWGateway gw)
        {
            return new ModbusGateway(gw);
        }

        public string ModelGuid
        {
            get { return Gateway.GetParameter("mbmg", ""); }
            set { Gateway.SetParameter("mbmg", value ?? ""); }
        }

        public int SocketTimeout
        {
            get { return Gateway.GetParameter("mbto", 10); }
            set { Gateway.SetParameter("mbto", value); }
        }

        public string Mode
        {
            get { return Gateway.GetParameter("mbmo", "RTU"); }
            set { Gateway.SetParameter("mbmo", value ?? ""); }
        }

        /// <summary>The connection settings of the gateway.</summary>
        public DeviceSettings Settings
        {
            get
            {
                EthernetSettings settings = new EthernetSettings(Gateway.Model);
                settings.Guid = ModelGuid;
                settings.Model = Gateway.Model;
                settings.Host = Gateway.Host;
                settings.Port = Gateway.Port;
                settings.SocketTimeout = SocketTimeout;
                settings.Mode = Mode;
                return settings;
            }
        }

        public void Delete()
        {
            Gateway.Delete();
        }
    }
}
