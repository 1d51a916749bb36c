namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Control information field (CI) of a long frame.
    /// </summary>
    public enum ControlInformation : byte
    {
        DataSend = 0x51,
        RspVariableData = 0x72
    }
}
