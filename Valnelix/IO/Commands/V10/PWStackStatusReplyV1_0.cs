using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Stack status: stick mac (16), base version major and minor (2+2), command group version major and minor (2+2), stack up (2), extended PAN id (16), PAN id (4).
    /// </summary>
    internal class PWStackStatusReplyV1_0 : PWBaseReceivableCommand, IStackStatusReply
    {
        public PWStackStatusReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWStackStatusResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (byte)0, (byte)0, (byte)0, (byte)0, false, (ulong)0, (ushort)0);
            PWComplexVersion version = new PWComplexVersion(new PWSimpleVersion((byte)d[1], (byte)d[2]), new PWSimpleVersion((byte)d[3], (byte)d[4]));
            Result = new PWStackStatusResult(version, (ulong)d[0], (bool)d[5], (ulong)d[6], (ushort)d[7]);
        }
    }
}
