using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Reads a 1.0 frame: four-character code, data, four-character checksum.
    /// </summary>
    internal class PWReceiveBuffer
    {
        protected PWNetworkInterface Network { get; private set; }

        public PWReceiveBuffer(PWNetworkInterface pvNetwork)
        {
            Network = pvNetwork;
        }

        /// <summary>
        /// The frame's event args, or null for a frame of an unknown code.
        /// </summary>
        public virtual CommandReceivedEventArgs ParseFrame(string pvFrame)
        {
            // The minimum of eight characters is the code plus the checksum, so data may be empty.
            // A shorter frame throws, and the worker drops it with a warning.
            if (pvFrame.Length < 8)
                throw new FormatException("frame too short");
            string command = pvFrame.Substring(0, 4);
            // For example, "0011ABCD1234" gives code 0011, data ABCD and checksum 1234.
            string data = pvFrame.Substring(4, pvFrame.Length - 8);
            string crc = pvFrame.Substring(pvFrame.Length - 4);
            // An unknown code is logged in GetInterface and gives null rather than an exception.
            Type commandInterface = GetInterface(command);
            if (commandInterface == null)
                return null;
            ReceivedProtoV1_0 protocol = new ReceivedProtoV1_0(Network, commandInterface, data, crc);
            protocol.Command = command;
            return new CommandReceivedEventArgs(protocol, command, data, crc);
        }

        protected Type GetInterface(string pvCommand)
        {
            Type commandInterface = ProtocolDefinition.Instance.GetReceivableInterfaceFromCommandNumber(pvCommand);
            if (commandInterface == null)
                Network.LogMessage("Unknown command received: " + pvCommand, PWMessageType.IOWarning);
            return commandInterface;
        }
    }
}
