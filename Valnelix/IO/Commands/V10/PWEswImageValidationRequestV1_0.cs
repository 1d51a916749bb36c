using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Validate the firmware image: the module's mac; answered by the image's timestamp.
    /// </summary>
    internal class PWEswImageValidationRequestV1_0 : PWBaseSendableCommand, IESWValidateRequest
    {
        protected override string Command
        {
            get { return "004A"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWEswValidationReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            // Without this item the ack would complete the request; the reply's result is kept and
            // marks success.
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IESWValidateReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IESWValidateReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
