using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V12
{
    /// <summary>
    /// Calibration: the module's mac; answered by its four calibration values.
    /// </summary>
    internal class PWCalibrationRequestV1_0 : PWBaseSendableCommand, ICalibrationRequest
    {
        protected override string Command
        {
            get { return "0026"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return typeof(PWCalibrationReplyV1_0); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<ICalibrationReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(ICalibrationReply pvReply)
        {
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
