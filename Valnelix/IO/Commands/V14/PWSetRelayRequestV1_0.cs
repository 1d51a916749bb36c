using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V14
{
    /// <summary>
    /// Switch the relay: the module's mac and 01 for on (closed) or 00 for off (open); answered by the new position.
    /// </summary>
    internal class PWSetRelayRequestV1_0 : PWBaseSendableCommand, ISetRelayRequest
    {
        protected override string Command
        {
            get { return "0017"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        private bool _relayOpen;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 1 || !(pvParameters[0] is bool))
                throw new ArgumentException("Invalid arguments. One bool (relay open) expected");
            _relayOpen = (bool)pvParameters[0];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, !_relayOpen);
        }

        public override Type ReplyType
        {
            get { return typeof(PWSetRelayReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<ISetRelayReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(ISetRelayReply pvReply)
        {
            CommandResult = new Results.PWSetRelayResult(pvReply.RelayOpen, _relayOpen);
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
