using System;
using System.Globalization;
using System.IO;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Fixed-width upper-case hex text for the numbers of the wire protocol, most significant
    /// digit first.
    /// </summary>
    public static class PWHexEncoding
    {
        public static string UInt64ToHexString(UInt64 pvValue)
        {
            return pvValue.ToString("X16");
        }

        public static string UInt32ToHexString(UInt32 pvValue)
        {
            return pvValue.ToString("X8");
        }

        public static string UInt16ToHexString(UInt16 pvValue)
        {
            return pvValue.ToString("X4");
        }

        public static string UInt8ToHexString(Byte pvValue)
        {
            return pvValue.ToString("X2");
        }

        /// <summary>
        /// A float is sent as the eight hex digits of its IEEE 754 bits.
        /// </summary>
        public static string SingleToHexString(Single pvValue)
        {
            return UInt32ToHexString(BitConverter.ToUInt32(BitConverter.GetBytes(pvValue), 0));
        }

        public static Single HexStringToSingle(string pvValue)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(HexStringToUInt32(pvValue)), 0);
        }

        public static UInt64 HexStringToUInt64(string pvValue)
        {
            return UInt64.Parse(pvValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        public static UInt32 HexStringToUInt32(string pvValue)
        {
            return UInt32.Parse(pvValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        public static UInt16 HexStringToUInt16(string pvValue)
        {
            return UInt16.Parse(pvValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        public static Int16 HexStringToInt16(string pvValue)
        {
            return unchecked((Int16)HexStringToUInt16(pvValue));
        }

        public static Byte HexStringToUInt8(string pvValue)
        {
            return Byte.Parse(pvValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A firmware image starts with its build time: four bytes, most significant first, in
        /// seconds since 1970-01-01 UTC. Null when the stream is too short.
        /// </summary>
        public static DateTime? ReadTimestampFromStream(Stream pvStream)
        {
            byte[] buffer = new byte[4];
            if (pvStream.Read(buffer, 0, 4) != 4)
                return null;
            uint seconds = ((uint)buffer[0] << 24) | ((uint)buffer[1] << 16) | ((uint)buffer[2] << 8) | buffer[3];
            return TimestampToDateTime(seconds);
        }

        /// <summary>
        /// Timestamps (firmware dates) are seconds since 1970-01-01 UTC in 32 bits.
        /// </summary>
        public static DateTime TimestampToDateTime(UInt32 pvSeconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(pvSeconds);
        }

        public static UInt32 DateTimeToTimestamp(DateTime pvDate)
        {
            return (UInt32)(pvDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
