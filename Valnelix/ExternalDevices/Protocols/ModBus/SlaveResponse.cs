using System;

using Valnelix.Utils.Conversions;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
    /// <summary>
    /// Response sent by a Modbus slave.
    /// </summary>
    public class SlaveResponse
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public byte Address { get; set; }
        /// <summary>
        /// Gets the byte count.
        /// </summary>
        /// <value>The byte count.</value>
        public int ByteCount { get { return Data != null ? Data.Length : 0; } }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }
        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public DataType DataType { get; set; }
        /// <summary>
        /// Gets or sets the type of the direction.
        /// </summary>
        /// <value>The type of the direction.</value>
        public DirectionType DirectionType { get; set; }
        /// <summary>
        /// Gets or sets the check sum.
        /// </summary>
        /// <value>The check sum.</value>
        public byte[] CheckSum { get; set; }
        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        /// <value>The function.</value>
        public ModBusFunction Function { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
        public bool HasError { get; set; }
        /// <summary>
        /// Gets or sets the type of the line.
        /// </summary>
        /// <value>The type of the line.</value>
        public LineType LineType { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public ReturnStatus Status { get; set; }
        /// <summary>
        /// Optional.
        /// Gets or sets the tag for custom reference.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag { get; set; }
        /// <summary>
        /// Gets or sets the type of the tariff.
        /// </summary>
        /// <value>The type of the tariff.</value>
        public TariffType Tarifftype { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }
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
            if (Data == null || CheckSum == null) return null;
            var bytes = new byte[5 + Data.Length];
            bytes[0] = Address;
            bytes[1] = (byte)Function;
            bytes[2] = (byte)ByteCount;
            Array.Copy(Data, 0, bytes, 3, Data.Length);
            bytes[bytes.Length - 2] = CheckSum[0];  //CheckSum should always have a length of two
            bytes[bytes.Length - 1] = CheckSum[1];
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
            string str = "SlaveResponse {\r\n";
            str += "\tAddress: 0x" + Address.ToString("X2") + "\r\n";
            str += "\tFunction: " + Function.ToString() + "\r\n";
            str += "\tByteCount: " + ByteCount + "\r\n";
            str += "\tData: ";
            if (Data == null) str += "null\r\n";
            else str += Conversion.ByteArrayToString(Data) + "\r\n";
            str += "\tDataType: " + DataType.ToString() + "\r\n";
            str += "\tValue: ";
            if (Value == null) str += "null\r\n";
            else str += Value.ToString() + "\r\n";
            str += "\tCheckSum: ";
            if (CheckSum == null) str += "null\r\n";
            else str += Conversion.ByteArrayToString(CheckSum) + "\r\n";
            str += "\tHasError: " + HasError + "\r\n";
            str += "\tStatus: " + Status.ToString() + "\r\n";
            str += "}";
            return str;
        }
    }
}
