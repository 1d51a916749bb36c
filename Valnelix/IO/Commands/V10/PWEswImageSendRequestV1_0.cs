using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Send the stick's firmware image to a module: the module's mac; answered when the module has it.
    /// </summary>
    internal class PWEswImageSendRequestV1_0 : PWBaseSendableCommand, IESWSendRequest
    {
        protected override string Command
        {
            get { return "000F"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Low; }
        }

        private Network.PWModuleInterface _target;

        public override int SendTimeout
        {
            // The transfer waits for the module's reply, so it uses the image timeout from the
            // settings, not the default send timeout.
            get { return RequestProtocol.Sender.Settings.SendEswImagePrepareTimeout; }
        }

        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 1 || !(pvParameters[0] is Network.PWModuleInterface))
                throw new ArgumentException("Invalid arguments. The target module expected");
            // Must be set before sending; BuildData reads its mac and throws when none was set.
            _target = (Network.PWModuleInterface)pvParameters[0];
        }

        public override string BuildData()
        {
            // The target module's mac, not the stick's own as in the default.
            return RequestProtocol.BuildData(_target.MacId);
        }

        public override Type ReplyType
        {
            get { return typeof(PWEswImageSendReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IESWSendReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IESWSendReply pvReply)
        {
            // The reply's flag alone decides; a failed transfer ends the request in error with a
            // message.
            if (pvReply.Succeeded)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Module did not receive the image";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }
    }
}
