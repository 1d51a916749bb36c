using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Stack status: no data; the stick acks, then answers with its stack status.
    /// </summary>
    internal class PWStackStatusRequestV1_0 : PWBaseSendableCommand, IStackStatusRequest
    {
        protected override string Command
        {
            get { return "000A"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        public override string BuildData()
        {
            return String.Empty;
        }

        public override Type ReplyType
        {
            get { return typeof(PWStackStatusReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IStackStatusReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IStackStatusReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
