/*
 * Decodes a received ESW validation reply. The constructor stores the network interface and the
 * received protocol. ParseData checks the payload length and has the command factory fill a ulong
 * slot and a DateTime slot. It then builds Result from those two values and copies the result's
 * MacId back onto the received protocol.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    class PWEswValidationReplyV1_0 : IESWValidateReply
    {
        public PWEswValidationReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        public void ParseData()
        {
            // A payload of any length other than 24 throws FormatException before parsing, so
            // Result stays unset.
            if (ReceivedProtocol.Data.Length != 24)
                throw new FormatException();

            // The order and types of the slots tell the factory what to decode: a ulong first,
            // then a DateTime.
            object[] parsedData = new object[] { (ulong)0, new DateTime() };

            parsedData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, parsedData);

            // A null date slot is replaced with DateTime.MinValue, because unboxing null to
            // DateTime in the cast below would throw.
            if (parsedData[1] == null)
                parsedData[1] = DateTime.MinValue;

            this.Result = new PWEswImageValidationResult((DateTime)parsedData[1], (ulong)parsedData[0]);

            ReceivedProtocol.ReceivedMac = this.Result.MacId;
        }

        public PWEswImageValidationResult Result { get; private set; }

        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public string CommandNumber
        {
            get
            {
                return Valnelix.IO.Utilities.ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(Valnelix.IO.Commands.Interfaces.Receivable.IESWValidateReply));
            }
        }

        public DataTypes.PWSimpleVersion Version
        {
            get { return new IO.DataTypes.PWSimpleVersion(1, 0); }
        }
    }
}
