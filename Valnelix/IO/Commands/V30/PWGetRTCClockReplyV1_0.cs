using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V30
{
    /// <summary>
    /// Real time clock: the coordinator's mac, second, minute, hour, day of the week, day, month and year (from 2000), each 2.
    /// </summary>
    internal class PWGetRTCClockReplyV1_0 : PWBaseReceivableCommand, IGetRTCClockReply
    {
        public PWGetRTCClockReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWClockInfoResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0);
            Result = new PWClockInfoResult((ulong)d[0], new PWClockInfo((byte)d[1], (byte)d[2], (byte)d[3], (byte)d[5], (byte)d[6], (byte)d[7], (byte)d[4]));
            ReceivedProtocol.ReceivedMac = Result.MacId;
        }
    }
}
