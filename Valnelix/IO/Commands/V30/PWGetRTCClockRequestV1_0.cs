using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V30
{
    /// <summary>
    /// Real time clock of the coordinator: its mac; answered by date and time.
    /// </summary>
    internal class PWGetRTCClockRequestV1_0 : PWBaseSendableCommand, IGetRTCClockRequest
    {
        protected override string Command
        {
            get { return "0029"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWGetRTCClockReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IGetRTCClockReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IGetRTCClockReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
