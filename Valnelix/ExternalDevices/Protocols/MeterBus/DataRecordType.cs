namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Coding of a record's data: the low four bits of its data information field (DIF).
    /// </summary>
    public enum DataRecordType : byte
    {
        NoData = 0x0,
        Integer8 = 0x1,
        Integer16 = 0x2,
        Integer24 = 0x3,
        Integer32 = 0x4,
        Real32 = 0x5,
        Integer48 = 0x6,
        Integer64 = 0x7,
        SelectionForReadout = 0x8,
        Bcd2 = 0x9,
        Bcd4 = 0xA,
        Bcd6 = 0xB,
        Bcd8 = 0xC,
        VariableLength = 0xD,
        Bcd12 = 0xE,
        SpecialFunction = 0xF
    }
}
