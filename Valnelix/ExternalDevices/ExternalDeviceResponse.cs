using System;

#if NETCF
using Valnelix.Util;
#else
#endif

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Represents the received data from a external meter or device.
    /// </summary>
    public class ExternalDeviceResponse
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public byte Address { get; set; }
        /// <summary>
        /// Gets the data type.
        /// </summary>
        /// <value>The type of the data.</value>
        public DataType DataType { get; internal set; }
        /// <summary>
        /// Gets the type of the direction.
        /// </summary>
        /// <value>The type of the direction.</value>
        public DirectionType DirectionType { get; internal set; }
        /// <summary>
        /// Gets the type of the line.
        /// </summary>
        /// <value>The type of the line.</value>
        public LineType LineType { get; internal set; }
        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get; set; }
        /// <summary>
        /// Gets the tag of the request.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag { get; internal set; }
        /// <summary>
        /// Gets or sets the type of the tariff.
        /// </summary>
        /// <value>The type of the tariff.</value>
        public TariffType TariffType { get; set; }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; internal set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string str = "ExternalDeviceResponse {\r\n";
            str += "\tAddress: 0x" + Address.ToString("X2") + "\r\n";
            str += "\tDataType: " + DataType.ToString() + "\r\n";
            str += "\tDirectionType: " + ExternalDeviceUtil.ParseDirectionType(DirectionType) + "\r\n";
            str += "\tModel: " + Model + "\r\n";
            str += "\tTag: ";
            if (Tag == null) str += "null\r\n";
            else str += Tag.ToString()+ "\r\n";
            str += "\tValue: ";
            if (Value == null) str += "null\r\n";
            else str += Value.ToString() + "\r\n";
            str += "}";
            return str;
        }
    }
}
