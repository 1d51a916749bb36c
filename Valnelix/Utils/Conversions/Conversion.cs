using System;
using System.Text;

namespace Valnelix.Utils.Conversions
{
    /// <summary>
    /// Conversions between bytes, hex text and type names.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// The bytes as hex pairs separated by spaces, e.g. "0A 03 00 02"; empty for null.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            if (data == null) return string.Empty;
            var sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The bytes as hex pairs, perLine on a line, each line starting with linePrefix; lines
        /// are separated by "\r\n".
        /// </summary>
        public static string HexifyBlock(byte[] data, int perLine, string linePrefix)
        {
            if (data == null) return string.Empty;
            if (perLine < 1) perLine = data.Length;
            var sb = new StringBuilder();
            for (int i = 0; i < data.Length; i += perLine)
            {
                if (i > 0) sb.Append("\r\n");
                var line = new byte[Math.Min(perLine, data.Length - i)];
                Array.Copy(data, i, line, 0, line.Length);
                sb.Append(linePrefix);
                sb.Append(ByteArrayToString(line));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads hex pairs into bytes, e.g. "0a03" or "0A 03" gives 0x0A,0x03. A string of decimal
        /// digits so gives its BCD bytes ("593012" gives 0x59,0x30,0x12).
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex == null) return null;
            hex = hex.Replace(" ", "").Replace("-", "");
            var ret = new byte[hex.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return ret;
        }

        /// <summary>
        /// The type of the given full name, e.g. "System.UInt32"; null when there is none.
        /// </summary>
        public static Type GetType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            return Type.GetType(fullName, false);
        }
    }
}
