namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Medium byte of the fixed data header.
    /// </summary>
    public enum MediumType : byte
    {
        Other = 0x00,
        Oil = 0x01,
        Electricity = 0x02,
        Gas = 0x03,
        Heat = 0x04,
        Steam = 0x05,
        HotWater = 0x06,
        Water = 0x07
    }
}
