using System;

using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Represents utillities for External devices.
    /// </summary>
    public static class ExternalDeviceUtil
    {
        /// <summary>
        /// Parses the type of the line.
        /// </summary>
        /// <param name="lineType">Type of the line.</param>
        /// <returns></returns>
        public static string ParseLineType(LineType lineType)
        {
            // Builds a list of the flag names set in lineType, separated by spaces and ending with
            // a trailing space. None is returned on its own before the loop and skipped inside it,
            // so it is never listed next to real flags. A combined enum value is listed too when
            // all of its bits are set.
            var ret = string.Empty;
            if (lineType == LineType.None) return lineType.ToString();
            foreach (LineType type in Enum.GetValues(typeof(LineType)))
            {
                if (type != LineType.None && ((lineType & type) == type)) ret += type.ToString() + " ";
            }
            return ret;
        }
        /// <summary>
        /// Parses the type of the direction.
        /// </summary>
        /// <param name="directionType">Type of the direction.</param>
        /// <returns></returns>
        public static string ParseDirectionType(DirectionType directionType)
        {
            // Same scheme as ParseLineType: None returns its own name, and otherwise the set flags
            // are listed with a trailing space.
            var ret = string.Empty;
            if (directionType == DirectionType.None) return directionType.ToString();
            foreach (DirectionType type in Enum.GetValues(typeof(DirectionType)))
            {
                if (type != DirectionType.None && ((directionType & type) == type)) ret += type.ToString() + " ";
            }
            return ret;
        }

        /// <summary>
        /// Parses the type of the tariff.
        /// </summary>
        /// <param name="tariffType">Type of the tariff.</param>
        /// <returns></returns>
        public static string ParseTariffType(TariffType tariffType)
        {
            // Same scheme as ParseLineType, applied to tariff flags.
            var ret = string.Empty;
            if (tariffType == TariffType.None) return tariffType.ToString();
            foreach (TariffType type in Enum.GetValues(typeof(TariffType)))
            {
                if (type != TariffType.None && ((tariffType & type) == type)) ret += type.ToString() + " ";
            }
            return ret;
        }
        /// <summary>
        /// Parses the value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="type">The type.</param>
        /// <param name="multiplier">The multiplier.</param>
        /// <returns></returns>
        public static double ParseValue(byte[] data, Type type, double multiplier)
        {
            // Reads from index 0 in the platform's byte order, which is why callers reverse
            // register bytes before this call. data must hold at least as many bytes as the target
            // type. A type not listed here gives 0, which cannot be told apart from a real zero
            // reading. Example: the int bytes 0x0A,0,0,0 on a little-endian platform with a
            // multiplier of 0.1 give 1.0.
            if (type == typeof(double)) return BitConverter.ToDouble(data, 0) * multiplier;
            if (type == typeof(short)) return BitConverter.ToInt16(data, 0) * multiplier;
            if (type == typeof(int)) return BitConverter.ToInt32(data, 0) * multiplier;
            if (type == typeof(Int64)) return BitConverter.ToInt64(data, 0) * multiplier;
            if (type == typeof(float)) return BitConverter.ToSingle(data, 0) * multiplier;
            if (type == typeof(ushort)) return BitConverter.ToUInt16(data, 0) * multiplier;
            if (type == typeof(uint)) return BitConverter.ToUInt32(data, 0) * multiplier;
            if (type == typeof(UInt64)) return BitConverter.ToUInt64(data, 0) * multiplier;
            return 0;


        }
    }
}
