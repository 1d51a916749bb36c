using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Read flash: the module's mac and the flash address; answered by the 32 bytes there, which the result type parses.
    /// </summary>
    internal class PWReadFlashRequestV1_0 : PWBaseSendableCommand, IReadFlashRequest
    {
        protected override string Command
        {
            get { return "0048"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Low; }
        }

        private uint _address;
        private Type _resultType;

        /// <summary>
        /// The flash address (uint), the number of entries (1) and the result type (a
        /// PWReadFlashResult).
        /// </summary>
        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 3 || !(pvParameters[0] is uint) || !(pvParameters[2] is Type))
                throw new ArgumentException("Invalid arguments. Address, count and result type expected");
            _address = (uint)pvParameters[0];
            _resultType = (Type)pvParameters[2];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, _address);
        }

        public override Type ReplyType
        {
            get { return typeof(PWReadFlashReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IReadFlashReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IReadFlashReply pvReply)
        {
            if (pvReply.Result.FlashAddress != _address)
                return;
            Results.Flash.PWReadFlashResult result = (Results.Flash.PWReadFlashResult)Activator.CreateInstance(_resultType);
            result.ParseAndAddData(pvReply.Result);
            CommandResult = result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
