using System.Text;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// The frame checksum: CRC-16 with polynomial 0x1021 and start value 0 over the ASCII
    /// characters, given as four upper-case hex digits.
    /// </summary>
    public static class CRC16
    {
        public static string GetCRC16(string pvData)
        {
            return PWHexEncoding.UInt16ToHexString(Compute(Encoding.ASCII.GetBytes(pvData)));
        }

        /// <summary>
        /// Checksum of a list of 16-bit values (a schedule), each as its four hex digits.
        /// </summary>
        public static string GetCRC16String(int[] pvData)
        {
            StringBuilder sb = new StringBuilder(pvData.Length * 4);
            foreach (int value in pvData)
                sb.Append(PWHexEncoding.UInt16ToHexString(unchecked((ushort)value)));
            return GetCRC16(sb.ToString());
        }

        private static ushort Compute(byte[] pvData)
        {
            ushort crc = 0;
            foreach (byte b in pvData)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
