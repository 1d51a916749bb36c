using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Acknowledge, version 1.0 (code 0000): the ack code (four hex digits), followed by the mac it concerns when there is one.
    /// </summary>
    internal class PWAckReplyV1_0 : PWBaseReceivableCommand, IAckReply
    {
        public PWAckReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public AckCode Ack_Code { get; private set; }
        public ulong? SourceMac { get; private set; }

        public override void ParseData()
        {
            // Data must hold at least four characters, or Substring throws.
            Ack_Code = (AckCode)PWHexEncoding.HexStringToUInt16(ReceivedProtocol.Data.Substring(0, 4));
            SourceMac = null;
            // Only data of at least 20 hex digits (4 code and 16 mac) carries a mac; shorter
            // leaves SourceMac null and ReceivedMac untouched.
            if (ReceivedProtocol.Data.Length >= 20)
            {
                SourceMac = PWHexEncoding.HexStringToUInt64(ReceivedProtocol.Data.Substring(4, 16));
                ReceivedProtocol.ReceivedMac = SourceMac.Value;
            }
        }
    }
}
