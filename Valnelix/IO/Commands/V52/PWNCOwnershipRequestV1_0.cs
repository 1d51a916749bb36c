using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V52
{
    /// <summary>
    /// Claim the coordinator: the network's extended PAN id and the key (00 public, 01 existing); answered by the outcome.
    /// </summary>
    internal class PWNCOwnershipRequestV1_0 : PWBaseSendableCommand, INCOwnershipRequest
    {
        protected override string Command
        {
            get { return "0004"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        private Results.PWPublicNetworkInfo _info;
        private PWOwnershipKey _key;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 2 || !(pvParameters[0] is Results.PWPublicNetworkInfo) || !(pvParameters[1] is PWOwnershipKey))
                throw new ArgumentException("Invalid arguments. PWPublicNetworkInfo and PWOwnershipKey expected");
            _info = (Results.PWPublicNetworkInfo)pvParameters[0];
            _key = (PWOwnershipKey)pvParameters[1];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(_info.ExtendedPanId, (byte)_key);
        }

        public override Type ReplyType
        {
            get { return typeof(PWOwnershipReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IOwnershipReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IOwnershipReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
