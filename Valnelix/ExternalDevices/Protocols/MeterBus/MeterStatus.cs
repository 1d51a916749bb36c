namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Status byte of the fixed data header.
    /// </summary>
    public class MeterStatus
    {
        /// <summary>
        /// Gets the raw status byte.
        /// </summary>
        public byte RawData { get; private set; }

        public MeterStatus(byte data)
        {
            RawData = data;
        }
    }
}
