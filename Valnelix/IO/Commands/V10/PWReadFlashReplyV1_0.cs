using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Flash entry: the module's mac, the address (8) and the 32 bytes there (64).
    /// </summary>
    internal class PWReadFlashReplyV1_0 : PWBaseReceivableCommand, IReadFlashReply
    {
        public PWReadFlashReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWFlashEntry Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (uint)0, new PWStringData(64));
            PWModuleInterface module = NetworkInterface.GetModuleByMacId((ulong)d[0]);
            Result = new PWFlashEntry(module, (uint)d[1], ((PWStringData)d[2]).StringValue);
            ReceivedProtocol.ReceivedMac = (ulong)d[0];
        }
    }
}
