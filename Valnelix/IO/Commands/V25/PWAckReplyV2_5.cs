/*
 * Parses an acknowledgement reply, command 0100, into an ack code and an optional source MAC. The
 * constructor stores the received protocol before calling ParseData, because parsing reads its
 * data.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V25
{
    internal class PWAckReplyV2_5 : IAckReply
    {
        #region IAckReply Members

        public AckCode Ack_Code { get; private set; }
        public ulong? SourceMac { get; private set; }

        #endregion
       
        #region ICommand Members

        public void ParseData()
        {
            object[] retValues;
            // Template: MAC, then a 4-character string holding the ack code in hex. For example
            // "0012" becomes 18 through the Int16 and ushort casts.
            object[] mac = { (ulong)0, new PWStringData(4)};

            retValues = mac;

            retValues = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, retValues);

            this.Ack_Code = (AckCode)(ushort)PWHexEncoding.HexStringToInt16(((PWStringData)retValues[1]).StringValue);
            // A zero MAC means there is no source: SourceMac stays null and ReceivedMac is left
            // unchanged.
            if ((ulong)retValues[0] != 0)
            {
                this.SourceMac = (ulong)retValues[0];
                this.ReceivedProtocol.ReceivedMac = this.SourceMac.Value;
            }
        }


        #endregion
        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public Network.PWNetworkInterface NetworkInterface { get; private set; }

        #endregion
        #region ICommand Members

        public string CommandNumber
        {
            get { return "0100"; }
        }

        #endregion
        #region IPluginVersion Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 5); }
        }

        #endregion

        public PWAckReplyV2_5(Network.PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.ReceivedProtocol = pvReceivedProtocol;
            this.NetworkInterface = pvNetworkInterface;
            ParseData();
        }

        public void UndoParseData()
        {
        }
    }
}
