/*
 * Holds configuration for one Ethernet gateway and the Modbus devices behind it in ModBusDevices,
 * with host, port, socket timeout and mode as plain settable properties.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.ExternalDevices.Helpers
{
    public class EthernetDevice
    {
        public string Guid
        {
            get;
            set;
        }
        public string Model
        {
            get;
            set;
        }
        public string ModelGuid
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
        public string Remarks
        {
            get;
            set;
        }
        public string Host
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }
        public int SocketTimeout
        {
            get;
            set;
        }
        public string Mode
        {
            get;
            set;
        }
        public List<ModBusDevice> ModBusDevices
        {
            get;
            set;
        }

        /// <summary>
        /// Sets defaults of port 502, SocketTimeout 10, Mode "RTU", an empty Model and an empty
        /// device list; Guid, ModelGuid, Remarks and Host stay null.
        /// </summary>
        public EthernetDevice(string name)
        {
            Name = name;
            Model = "";
            Port = 502;
            SocketTimeout = 10;
            Mode = "RTU";
            ModBusDevices = new List<ModBusDevice>();
        }

    }
}
