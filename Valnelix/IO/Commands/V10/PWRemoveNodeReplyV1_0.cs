/*
 * Parses a received remove-node reply into a PWRemoveNodeFromNetworkResult. The constructor stores
 * the network interface and the received protocol, and ParseData needs both. ParseData reads two
 * UInt64 values and a byte from the received data. It looks up the first value as a module in the
 * network interface, sets the protocol's ReceivedMac to that module's MacId, and builds the result
 * from the module, the second UInt64 and the byte.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V10
{
    internal class PWRemoveNodeReplyV1_0 : IRemoveNodeReply
    {
        public PWRemoveNodeFromNetworkResult Result { get; private set; }

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public void ParseData()
        {
            // The boxed zeros give the type expected in each slot, in order; the casts below rely
            // on these exact types.
            object[] PreParsed = new Object[] { (UInt64)0, (UInt64)0, (byte)0 };
            PreParsed = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, PreParsed);
            // The first parsed value is used as the key to find the removed module in the network
            // interface.
            PWModuleInterface RemovedNode = NetworkInterface[(ulong)PreParsed[0]];
            // ReceivedMac is taken from the looked-up module rather than from the raw parsed
            // value.
            this.ReceivedProtocol.ReceivedMac = RemovedNode.MacId;
            this.Result = new PWRemoveNodeFromNetworkResult(RemovedNode, (ulong)PreParsed[1], (byte)PreParsed[2]);
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IRemoveNodeReply)); }
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public PWRemoveNodeReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
