namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// The power log area of a module's flash starts at 0x44000; a block is 32 bytes holding
    /// four 8-byte records.
    /// </summary>
    public static class PowerLogFlash
    {
        public const uint LogStartAddress = 278528;

        public static ushort FlashAddressToBlockNumber(uint pvAddress)
        {
            if (pvAddress < LogStartAddress)
                return 0;
            return (ushort)((pvAddress - LogStartAddress) / 32);
        }
    }
}
