using Valnelix.ExternalDevices.Protocols.ModBus;

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    /// <summary>
    /// A meter on a Modbus device: its bus address (unit id) and its meter type.
    /// </summary>
    public class ModbusMeter : ExternalMeter
    {
        /// <summary>
        /// Gets or sets the bus address.
        /// </summary>
        public byte BusAddress { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusMeter"/> class.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="busAddress">The bus address.</param>
        /// <param name="settings">The meter type.</param>
        public ModbusMeter(string guid, byte busAddress, ModBusSettings settings)
            : base(guid)
        {
            BusAddress = busAddress;
            Settings = settings;
        }
    }
}
