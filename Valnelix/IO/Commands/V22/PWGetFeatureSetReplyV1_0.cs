using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V22
{
    /// <summary>
    /// Feature set: the module's mac and its features (8).
    /// </summary>
    internal class PWGetFeatureSetReplyV1_0 : PWBaseReceivableCommand, IGetFeatureSetReply
    {
        public PWGetFeatureSetReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWGetFeatureSetResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (uint)0);
            Result = new PWGetFeatureSetResult((ulong)d[0], (PWFeatureSet)(int)(uint)d[1]);
            ReceivedProtocol.ReceivedMac = Result.MacId;
        }
    }
}
