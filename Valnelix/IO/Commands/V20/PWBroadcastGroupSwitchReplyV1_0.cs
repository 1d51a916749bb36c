/*
 * Parses a received broadcast group switch reply. The first 16 characters of the data hold the
 * group MAC, and every following 4-character chunk holds a port byte and a value byte. Each port
 * byte becomes a single-port PWPortMask that keys the value in Values. If the length after the MAC
 * is not a multiple of 4, the error is logged and recorded on the sent command, and Values stays
 * empty.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    // in the original protocol message, a broadcast switch group command is meant to switch one or more sockets of a group ON
    // this class' version switches one or more sockets to the same position (in Open or Closed)
    

    internal class PWBroadcastGroupSwitchReplyV1_0 : IBroadcastGroupSwitchReply
    {
        public PWBroadcastGroupSwitchReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
            // Keyed by port mask: Dictionary.Add throws if the same port byte appears twice in one
            // reply.
            this.Values = new System.Collections.Generic.Dictionary<PWPortMask, byte>();
        }

        public Dictionary<PWPortMask, byte> Values { get; private set; }

        public ulong GroupMacId { get; private set; }

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public void ParseData()
        {
            // Example: 24 characters give 16 for the MAC and 8 for two port entries; 18 characters
            // leave 2, which fails here.
            if ((ReceivedProtocol.Data.Length - 16) % 4 != 0)
            {
                this.NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                // The failure is reported through the sent command, so this path needs
                // ReceivedProtocol.SentCommand to be set.
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }


            object[] PreParsed = new Object[] { (UInt64)0 };
            // Only the first 16 characters are parsed here; the remainder is sliced off below.
            PreParsed = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(0, 16), PreParsed);
            GroupMacId = (UInt64)PreParsed[0];
            string Rest = ReceivedProtocol.Data.Substring(16);
            for (int i = 0; i < Rest.Length; i += 4)
            {
                PreParsed = new Object[] { (byte)0, (byte)0 };
                PreParsed = PWCommandFactory.Instance.ParseData(Rest.Substring(i, 4), PreParsed);
                // The port byte becomes a mask with just that port set, mapped to the second byte
                // of the chunk.
                this.Values.Add(PortMaskCalculator.SetPorts(new byte[] { (byte)PreParsed[0] }), (byte)(PreParsed[1]));
            }

        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IBroadcastGroupSwitchReply)); }
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
