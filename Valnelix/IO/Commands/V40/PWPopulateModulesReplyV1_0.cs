/*
 * Reads one entry of the coordinator's node table from a received frame. ParseData splits the
 * frame's data into two macs and two bytes, keeps the node's mac, index and count, and sets the
 * received protocol's mac to the coordinator's.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V40
{
    /// <summary>
    /// Node table entry: the coordinator's mac, the node's mac, the entry's index and the number of nodes (2 each).
    /// </summary>
    internal class PWPopulateModulesReplyV1_0 : PWBaseReceivableCommand, IPopulateModulesReply
    {
        public PWPopulateModulesReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }
        public byte Index { get; private set; }
        public byte Count { get; private set; }

        public override void ParseData()
        {
            // Consumes 36 hex characters: 16 + 16 for the two macs, then 2 + 2 for index and
            // count.
            object[] d = Parse((ulong)0, (ulong)0, (byte)0, (byte)0);
            MacId = (ulong)d[1];
            Index = (byte)d[2];
            Count = (byte)d[3];
            // The frame is tied to the coordinator's mac (d[0]), not to the listed node's mac that
            // MacId holds.
            ReceivedProtocol.ReceivedMac = (ulong)d[0];
        }
    }
}
