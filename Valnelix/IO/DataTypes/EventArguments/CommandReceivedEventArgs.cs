using System;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// One frame received and split into command code, data and checksum.
    /// </summary>
    internal class CommandReceivedEventArgs : EventArgs
    {
        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public string Command { get; private set; }
        public string Data { get; private set; }
        public string Crc { get; private set; }

        /// <summary>
        /// Built by the frame readers. Data may be empty, and Crc holds the frame's last four
        /// characters as they were received.
        /// </summary>
        internal CommandReceivedEventArgs(IReceivedProtocol pvReceivedProtocol, string pvCommand, string pvData, string pvCrc)
        {
            ReceivedProtocol = pvReceivedProtocol;
            Command = pvCommand;
            Data = pvData;
            Crc = pvCrc;
        }
    }
}
