using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V27
{
    /// <summary>
    /// A Sense reports (unsolicited): its mac, raw humidity and raw temperature (4 each).
    /// </summary>
    internal class PWSenseReportRequestV1_0 : PWBaseReceivableCommand, ISenseReportRequest
    {
        public PWSenseReportRequestV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }
        public PWSenseReportResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, (ushort)0, (ushort)0);
            MacId = (ulong)d[0];
            Result = new PWSenseReportResult(MacId, (ushort)d[1], (ushort)d[2]);
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
