/*
 * Parses an unsolicited announce-awake message from a module into the module's MAC and its wake-up
 * reason. The MAC is also stored on the received protocol so the message can be tied to that
 * module.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    internal class PWAnnounceAwakeRequestV1_0 : IAnnounceAwakeRequest
    {
        #region Properties

        public ulong MacId { get; private set; }

        public PWWakeupReason Reason { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IAnnounceAwakeRequest)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        #endregion Properties

        public PWAnnounceAwakeRequestV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        #region Methods

        public void ParseData()
        {
            // The payload layout is a 64-bit MAC followed by one reason byte.
            var lOData = new object[] { (ulong)0, (byte)0 };
            lOData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lOData);
            // An all-ones MAC stops parsing. MacId then stays 0, Reason keeps its default value
            // and ReceivedMac is not touched.
            if ((ulong)lOData[0] == ulong.MaxValue) return;
            MacId = (ulong)lOData[0];
            ReceivedProtocol.ReceivedMac = MacId;
            // Enum.ToObject accepts byte values that PWWakeupReason does not define, so an unknown
            // reason becomes an unnamed enum value rather than throwing.
            Reason = (PWWakeupReason)Enum.ToObject(typeof(PWWakeupReason), (byte)lOData[1]);
        }

        #endregion Methods
    }
}
