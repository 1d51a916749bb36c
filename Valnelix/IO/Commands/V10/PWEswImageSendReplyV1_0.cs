using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Firmware transfer to a module done: the module's mac and 01 when it succeeded.
    /// </summary>
    internal class PWEswImageSendReplyV1_0 : PWBaseReceivableCommand, IESWSendReply
    {
        public PWEswImageSendReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }
        public bool Succeeded { get; private set; }

        public override void ParseData()
        {
            // The zero and false only give Parse the types: a mac, then the success flag, in that
            // order.
            object[] d = Parse((ulong)0, false);
            MacId = (ulong)d[0];
            Succeeded = (bool)d[1];
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
