using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V52
{
    /// <summary>
    /// Ownership outcome: the key used (2), allowed (2), then the network as in a public network info reply.
    /// </summary>
    internal class PWOwnershipReplyV1_0 : PWBaseReceivableCommand, IOwnershipReply
    {
        public PWOwnershipReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWOwnershipResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((byte)0, false, (byte)0, (ulong)0, (ulong)0, (ulong)0, (ulong)0, (ushort)0, (byte)0);
            PWPublicNetworkInfo info = new PWPublicNetworkInfo((byte)d[2], (ulong)d[3], (ulong)d[4], (ulong)d[5], (ulong)d[6], (ushort)d[7], (byte)d[8]);
            Result = new PWOwnershipResult((PWOwnershipKey)(byte)d[0], (bool)d[1], info);
        }
    }
}
