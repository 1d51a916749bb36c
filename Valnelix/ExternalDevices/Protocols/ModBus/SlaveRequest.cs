using System;

using Valnelix.Utils.Conversions;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// Request sent to a Modbus slave.
    /// </summary>
    public class SlaveRequest
    {
        /// <summary>
        /// Optional.
        /// Gets or sets the tag for custom reference.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag { get; set; }
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public byte Address { get; set; }
        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        /// <value>The function.</value>
        public ModBusFunction Function { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }
        /// <summary>
        /// Gets or sets the check sum.
        /// </summary>
        /// <value>The check sum.</value>
        public byte[] CheckSum { get; set; }
        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public ModBusSettings Setting { get; set; }
        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            if (Data == null) return null;
            byte[] bytes;
            if (CheckSum != null) bytes = new byte[4 + Data.Length];
            else bytes = new byte[2 + Data.Length];
            bytes[0] = Address;
            bytes[1] = (byte)Function;
            Array.Copy(Data, 0, bytes, 2, Data.Length);
            if (CheckSum != null)
            {
                bytes[bytes.Length - 2] = CheckSum[0];
                bytes[bytes.Length - 1] = CheckSum[1];
            }
            return bytes;
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string str = "SlaveRequest {\r\n";
            str += "\tAddress: 0x" + Address.ToString("X2") + "\r\n";
            str += "\tFunction: " + Function.ToString() + "\r\n";
            str += "\tData: ";
            if (Data == null) str += "null\r\n";
            else str += Conversion.ByteArrayToString(Data) + "\r\n";
            str += "\tCheckSum: ";
            if (CheckSum == null) str += "null\r\n";
            else str += Conversion.ByteArrayToString(CheckSum) + "\r\n";
            str += "}";
            return str;
        }
    }
}
