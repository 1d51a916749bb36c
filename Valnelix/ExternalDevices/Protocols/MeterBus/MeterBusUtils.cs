using System;
using System.Collections.Generic;
using System.Text;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Utility class for meter-bus frames (EN 13757-2) and their variable data records
    /// (EN 13757-3).
    /// </summary>
    public static class MeterBusUtils
    {
        /// <summary>
        /// The checksum of a frame: the sum of the bytes, modulo 256.
        /// </summary>
        public static byte CalculateCheckSum(byte[] data)
        {
            byte sum = 0;
            if (data == null) return sum;
            foreach (byte b in data)
            {
                sum += b;
            }
            return sum;
        }

        /// <summary>
        /// Parses a single character, short or long frame. Null when the bytes are not one whole
        /// frame or the checksum is wrong.
        /// </summary>
        public static CommunicationFrame ParseFrame(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            var ret = new CommunicationFrame();
            if (data.Length == 1 && data[0] == (byte)CommunicationFrameType.SingleCharacter)
            {
                ret.Type = CommunicationFrameType.SingleCharacter;
                return ret;
            }
            if (data[0] == (byte)CommunicationFrameType.Short)
            {
                // start, C, A, checksum, stop
                if (data.Length != 5 || data[4] != (byte)CommunicationFrameType.Stop) return null;
                if (CalculateCheckSum(new byte[] { data[1], data[2] }) != data[3]) return null;
                ret.Type = CommunicationFrameType.Short;
                ret.ControlFunction = (ControlFunction)data[1];
                ret.Address = (MeterAddress)data[2];
                return ret;
            }
            if (data[0] == (byte)CommunicationFrameType.Control)
            {
                // start, L, L, start, C, A, CI, user data, checksum, stop; L counts C, A, CI and
                // the user data.
                if (data.Length < 9 || data[1] != data[2] || data[3] != (byte)CommunicationFrameType.Control) return null;
                int length = data[1];
                if (length < 3 || data.Length != length + 6 || data[data.Length - 1] != (byte)CommunicationFrameType.Stop) return null;
                var checksumFrame = new byte[length];
                Array.Copy(data, 4, checksumFrame, 0, length);
                if (CalculateCheckSum(checksumFrame) != data[data.Length - 2]) return null;
                ret.Type = CommunicationFrameType.Control;
                ret.ControlFunction = (ControlFunction)data[4];
                ret.Address = (MeterAddress)data[5];
                ret.CommandInfo = (ControlInformation)data[6];
                ret.UserData = new byte[length - 3];
                Array.Copy(data, 7, ret.UserData, 0, ret.UserData.Length);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Parses the user data of a variable data response: the 12-byte fixed header, then the
        /// data records up to the end or to the manufacturer specific data. A DIF of 0x1F there
        /// means the meter has a next frame. Null when the data is shorter than the header or a
        /// record runs past the end.
        /// </summary>
        public static DataFrame ParseUserData(byte[] data)
        {
            if (data == null || data.Length < 12) return null;
            var header = new byte[12];
            Array.Copy(data, 0, header, 0, header.Length);
            var ret = new DataFrame();
            ret.Header = new DataHeader(header);
            ret.Records = new List<DataRecord>();
            int i = 12;
            while (i < data.Length)
            {
                int start = i;
                byte dif = data[i++];
                if (dif == 0x2F) continue;                                  //idle filler
                if (dif == 0x0F || dif == 0x1F)                             //manufacturer specific data to the end
                {
                    ret.HasNextFrame = dif == 0x1F;
                    break;
                }
                var record = new DataRecord();
                record.DataInformationField = dif;
                record.Type = (DataRecordType)(dif & 0x0F);
                var dife = new List<byte>();
                byte b = dif;
                while ((b & 0x80) == 0x80)
                {
                    if (i >= data.Length) return null;
                    b = data[i++];
                    dife.Add(b);
                }
                record.DataInformationFieldExtension = dife.ToArray();
                if (i >= data.Length) return null;
                byte vif = data[i++];
                record.ValueInformationField = vif;
                var vife = new List<byte>();
                b = vif;
                while ((b & 0x80) == 0x80)
                {
                    if (i >= data.Length) return null;
                    b = data[i++];
                    vife.Add(b);
                }
                record.ValueInformationFieldExtension = vife.ToArray();
                if ((vif & 0x7F) == 0x7C)                                   //plain text unit: length and text
                {
                    if (i >= data.Length) return null;
                    i += 1 + data[i];
                }
                int length = GetDataLength(record.Type);
                bool isText = true;
                if (record.Type == DataRecordType.VariableLength)
                {
                    if (i >= data.Length) return null;
                    byte lvar = data[i++];
                    if (lvar < 0xC0) length = lvar;                         //text
                    else if (lvar < 0xF0) { length = lvar & 0x0F; isText = false; }     //BCD or binary number, not read
                    else return null;
                }
                if (i + length > data.Length) return null;
                record.RecordData = new byte[length];
                Array.Copy(data, i, record.RecordData, 0, length);
                i += length;
                record.DataInformation = new byte[1 + dife.Count];
                record.DataInformation[0] = dif;
                dife.CopyTo(record.DataInformation, 1);
                record.ValueInformation = new byte[1 + vife.Count];
                record.ValueInformation[0] = vif;
                vife.CopyTo(record.ValueInformation, 1);
                record.RawData = new byte[i - start];
                Array.Copy(data, start, record.RawData, 0, record.RawData.Length);
                if (isText) record.Data = ParseRecordData(record.Type, record.RecordData);
                ret.Records.Add(record);
            }
            return ret;
        }

        /// <summary>
        /// A date as data type G (CP16): day and the low year bits in the first byte, month and
        /// the high year bits in the second; the year counts from 2000.
        /// </summary>
        public static byte[] GetDataTypeG(DateTime dt)
        {
            int year = dt.Year % 100;
            return new byte[] { (byte)((dt.Day & 0x1F) | ((year & 0x07) << 5)), (byte)((dt.Month & 0x0F) | ((year & 0x78) << 1)) };
        }

        private static int GetDataLength(DataRecordType type)
        {
            switch (type)
            {
                case DataRecordType.Integer8:
                case DataRecordType.Bcd2:
                    return 1;
                case DataRecordType.Integer16:
                case DataRecordType.Bcd4:
                    return 2;
                case DataRecordType.Integer24:
                case DataRecordType.Bcd6:
                    return 3;
                case DataRecordType.Integer32:
                case DataRecordType.Real32:
                case DataRecordType.Bcd8:
                    return 4;
                case DataRecordType.Integer48:
                case DataRecordType.Bcd12:
                    return 6;
                case DataRecordType.Integer64:
                    return 8;
            }
            return 0;
        }

        /// <summary>
        /// The value of the record data: a long for integers and BCD (least significant byte
        /// first), a float for Real32, the text for variable length text; null otherwise.
        /// </summary>
        private static object ParseRecordData(DataRecordType type, byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            switch (type)
            {
                case DataRecordType.Integer8:
                case DataRecordType.Integer16:
                case DataRecordType.Integer24:
                case DataRecordType.Integer32:
                case DataRecordType.Integer48:
                case DataRecordType.Integer64:
                    long value = 0;
                    for (int i = data.Length - 1; i >= 0; i--) value = (value << 8) | data[i];
                    int bits = data.Length * 8;
                    if (bits < 64 && (value & (1L << (bits - 1))) != 0) value -= 1L << bits;    //negative
                    return value;
                case DataRecordType.Real32:
                    return BitConverter.ToSingle(data, 0);
                case DataRecordType.Bcd2:
                case DataRecordType.Bcd4:
                case DataRecordType.Bcd6:
                case DataRecordType.Bcd8:
                case DataRecordType.Bcd12:
                    long bcd = 0;
                    for (int i = data.Length - 1; i >= 0; i--) bcd = bcd * 100 + (data[i] >> 4) * 10 + (data[i] & 0x0F);
                    return bcd;
                case DataRecordType.VariableLength:
                    var text = (byte[])data.Clone();
                    Array.Reverse(text);
                    return Encoding.ASCII.GetString(text);
            }
            return null;
        }
    }
}
