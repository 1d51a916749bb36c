using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V11
{
    /// <summary>
    /// Clock: the module's mac; answered by its clock, in the layout of the module's command group version.
    /// </summary>
    internal class PWGetClockRequestV1_0 : PWBaseSendableCommand, IGetClockRequest
    {
        protected override string Command
        {
            get { return "003E"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return Utilities.ProtocolDefinition.Instance.GetCommandImplementation(typeof(IGetClockReply), RequestProtocol.Sender.ModuleInfo, null); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IGetClockReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IGetClockReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
