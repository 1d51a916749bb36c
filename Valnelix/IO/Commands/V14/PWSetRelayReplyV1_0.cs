using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V14
{
    /// <summary>
    /// Relay position: the module's mac and 01 when the relay is on (closed).
    /// </summary>
    internal class PWSetRelayReplyV1_0 : PWBaseReceivableCommand, ISetRelayReply
    {
        public PWSetRelayReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }
        public bool RelayOpen { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, false);
            MacId = (ulong)d[0];
            RelayOpen = !(bool)d[1];
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
