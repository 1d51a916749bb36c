using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Reads a 2.0 frame: code, four-digit network handle, data, checksum over code, handle and
    /// data. A frame with a wrong checksum is dropped here.
    /// </summary>
    internal class PWReceiveBufferV2_0 : PWReceiveBuffer
    {
        public PWReceiveBufferV2_0(PWNetworkInterface pvNetwork)
            : base(pvNetwork)
        {
        }

        public override CommandReceivedEventArgs ParseFrame(string pvFrame)
        {
            // The minimum of twelve characters is the code, the handle and the checksum, so data
            // may be empty.
            if (pvFrame.Length < 12)
                throw new FormatException("frame too short");
            string command = pvFrame.Substring(0, 4);
            // The handle is four hex digits. For example, "000A" gives 10.
            ushort handle = PWHexEncoding.HexStringToUInt16(pvFrame.Substring(4, 4));
            string data = pvFrame.Substring(8, pvFrame.Length - 12);
            string crc = pvFrame.Substring(pvFrame.Length - 4);
            // The checksum covers everything before it: code, handle and data. It is checked
            // before the code lookup, so a corrupted code is dropped here rather than reported as
            // unknown.
            if (crc != CRC16.GetCRC16(pvFrame.Substring(0, pvFrame.Length - 4)))
            {
                Network.LogMessage("CRC check failed, frame dropped: " + pvFrame, PWMessageType.IOWarning);
                return null;
            }
            Type commandInterface = GetInterface(command);
            if (commandInterface == null)
                return null;
            ReceivedProtoV2_0 protocol = new ReceivedProtoV2_0(Network, commandInterface, handle, data, crc);
            protocol.Command = command;
            return new CommandReceivedEventArgs(protocol, command, data, crc);
        }
    }
}
