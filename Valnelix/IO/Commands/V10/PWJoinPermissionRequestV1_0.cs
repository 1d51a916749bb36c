using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// A module asks to join (unsolicited): its mac.
    /// </summary>
    internal class PWJoinPermissionRequestV1_0 : PWBaseReceivableCommand, IJoinPermissionRequest
    {
        public PWJoinPermissionRequestV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public ulong MacId { get; private set; }

        public override void ParseData()
        {
            // The data carries only the mac; the zero just gives Parse its type.
            MacId = (ulong)Parse((ulong)0)[0];
            ReceivedProtocol.ReceivedMac = MacId;
        }
    }
}
