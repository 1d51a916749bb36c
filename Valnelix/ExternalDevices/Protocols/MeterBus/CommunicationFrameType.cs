namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Start characters of the meter-bus frames (EN 13757-2), and the stop character.
    /// </summary>
    public enum CommunicationFrameType : byte
    {
        SingleCharacter = 0xE5,
        Short = 0x10,
        Control = 0x68,
        Stop = 0x16
    }
}
