using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V24
{
    /// <summary>
    /// A module joined (unsolicited): its mac.
    /// </summary>
    internal class PWModuleJoinedNetworkRequestV2_4 : PWBaseReceivableCommand, IModuleJoinedRequest
    {
        public PWModuleJoinedNetworkRequestV2_4(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }

        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 4); }
        }

        public override void ParseData()
        {
            MacId = (ulong)Parse((ulong)0)[0];
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
