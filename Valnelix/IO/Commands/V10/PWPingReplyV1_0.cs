using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Pong: the module's mac, signal in and out (2+2) and the round trip in ms (4).
    /// </summary>
    internal class PWPingReplyV1_0 : PWBaseReceivableCommand, IPingReply
    {
        public PWPingReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (byte)0, (byte)0, (ushort)0);
            MacId = (ulong)d[0];
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
