using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Ping: the module's mac; answered by a pong.
    /// </summary>
    internal class PWPingRequestV1_0 : PWBaseSendableCommand, IPingRequest
    {
        protected override string Command
        {
            get { return "000D"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWPingReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IPingReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IPingReply pvReply)
        {
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
