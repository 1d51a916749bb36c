using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Module info: the module's mac; answered by its module info.
    /// </summary>
    internal class PWModuleInfoRequestV1_0 : PWBaseSendableCommand, IModuleInfoRequest
    {
        protected override string Command
        {
            get { return "0023"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWModuleInfoReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            // Waits for the module info reply instead of letting the ack complete the request; its
            // result becomes the command result.
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IModuleInfoReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IModuleInfoReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
