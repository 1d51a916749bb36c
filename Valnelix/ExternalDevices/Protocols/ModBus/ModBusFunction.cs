namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// Modbus function codes, as sent in the second byte of a request.
    /// </summary>
    public enum ModBusFunction : byte
    {
        ReadHoldingRegisters = 0x03
    }
}
