namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// Exception code of a Modbus error reply (function code with bit 0x80 set); None when the
    /// reply is not an error.
    /// </summary>
    public enum ReturnStatus : byte
    {
        None = 0x00,
        IllegalFunction = 0x01,
        IllegalDataAddress = 0x02,
        IllegalDataValue = 0x03,
        SlaveDeviceFailure = 0x04,
        Acknowledge = 0x05,
        SlaveDeviceBusy = 0x06,
        MemoryParityError = 0x08,
        GatewayPathUnavailable = 0x0A,
        GatewayTargetDeviceFailedToRespond = 0x0B
    }
}
