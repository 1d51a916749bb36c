using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// One network the stick hears: channel (2), source mac (16), extended PAN id (16), unique network id (16), coordinator mac (16), PAN id (4), index (2).
    /// </summary>
    internal class PWPublicNetworkInfoReplyV1_0 : PWBaseReceivableCommand, IPublicNetworkInfoReply
    {
        public PWPublicNetworkInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWPublicNetworkInfo Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((byte)0, (ulong)0, (ulong)0, (ulong)0, (ulong)0, (ushort)0, (byte)0);
            Result = new PWPublicNetworkInfo((byte)d[0], (ulong)d[1], (ulong)d[2], (ulong)d[3], (ulong)d[4], (ushort)d[5], (byte)d[6]);
        }
    }
}
