namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Acknowledge codes (16 bit, four hex characters on the wire).
    /// </summary>
    public enum AckCode : ushort
    {
        HN_OK = 0x00C1,
        HN_EMBER_STACK_ERROR = 0x00C2,
        HN_COMMAND_NOT_ALLOWED = 0x00C3,
        HN_COMMAND_INVALID = 0x00C4,
        HN_FLASH_ERASED = 0x00C5,
        HN_PUBLIC_NETWORK_INFO_COMPLETE = 0x00C6,
        HN_ACKREQUESTSELFREMOVALFROMNETWORK = 0x00C7,
        HN_ACKSETSCANPARAMS_ACK = 0x00C8,
        HN_ACKSETSCANPARAMS_NACK = 0x00C9
    }
}
