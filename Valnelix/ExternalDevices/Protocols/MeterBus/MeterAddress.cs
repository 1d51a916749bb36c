namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Primary address of a meter (0 to 250, cast from its number), and the special addresses.
    /// </summary>
    public enum MeterAddress : byte
    {
        Unconfigured = 0x00,
        SecondaryAddressing = 0xFD,
        BroadcastWithReply = 0xFE,
        BroadcastNoReply = 0xFF
    }
}
