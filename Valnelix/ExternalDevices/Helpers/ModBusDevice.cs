/*
 * Describes one Modbus slave, with a single-byte bus address and a Parent link to its
 * EthernetDevice. The constructor sets only Name and an empty Model, leaving Guid, ModelGuid,
 * Remarks and Parent null and the address at 0.
 */
using System;

namespace Valnelix.ExternalDevices.Helpers
{
    public class ModBusDevice
    {
        #region Variables;
        public string Guid
        {
            get;
            set;
        }

        public string Name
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

        public byte ModBusAddress
        {
            get;
            set;
        }
        
        public  string Remarks
        {
            get;
            set;
        }
        public EthernetDevice Parent
        {
            get;
            set;
        }

        #endregion
        public ModBusDevice(string name)
        {
            Name = name;
            Model = "";
        }
    }
}
