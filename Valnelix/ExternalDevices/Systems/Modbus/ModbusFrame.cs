/*
 * Wraps a Modbus payload plus a caller-supplied Tag. GetBytes puts six leading bytes before the
 * data, all zero except the last, which holds the data length in a single byte.
 */
using System;

namespace Valnelix.ExternalDevices.Systems.Modbus
{
    public class ModbusFrame
    {

        #region Variables
        public int Length
        {
            get
            {
                if (Data == null)
                {
                    return 0;
                }
                return Data.Length;
            }
        }
        public byte[] Data
        {
            get;
            set;
        }

        public object Tag;

        #endregion


        /// <summary>
        /// Returns null when Data is null. For example, four data bytes give a ten-byte array with
        /// ret[5] = 4, bytes 0 to 4 zero, and the data copied from index 6.
        /// </summary>
        public byte[] GetBytes()
        {
            if (this.Data == null || this.Data == null)
            {
                return null;
            }

            byte[] data = this.Data;
            byte[] ret = new byte[6 + data.Length];
            ret[5] = (byte)data.Length;
            Array.Copy(data, 0, ret, 6, data.Length);
           
            return ret;
        }

        /// <summary>
        /// Returns string as SlaveResponse object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string message = "SlaveResponse {\r\n";
            message += "\tLength: 0x" + this.Length + "\r\n";
            message += "\tData: ";
            if (this.Data == null)
            {
                message += "null\r\n";
            }
            else
            {
                message += Utils.Conversions.Conversion.ByteArrayToString(this.Data)+ "\r\n";
            }
            message += "}";
            return message;
        }
    }
}
