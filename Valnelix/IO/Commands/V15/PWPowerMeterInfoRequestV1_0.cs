using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V15
{
    /// <summary>
    /// Power information: the module's mac; answered by its pulse counts, which the reply turns into watts with the calibration. The reply layout depends on the module's command group version.
    /// </summary>
    internal class PWPowerMeterInfoRequestV1_0 : PWBaseSendableCommand, IPowerMeterInfoRequest
    {
        protected override string Command
        {
            get { return "0012"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public override Type ReplyType
        {
            get { return Utilities.ProtocolDefinition.Instance.GetCommandImplementation(typeof(IPowerMeterInfoReply), RequestProtocol.Sender.ModuleInfo, null); }
        }

        protected override IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[] { new PWCommandFilterItem<IPowerMeterInfoReply>(ReplyReceived) }; }
        }

        private void ReplyReceived(IPowerMeterInfoReply pvReply)
        {
            // Without a calibration the reply cannot give watts.
            if (pvReply.Result == null)
            {
                if (RequestProtocol.CommandState != PWCommandState.Error)
                {
                    ErrorMessage = "Calibration unknown";
                    RequestProtocol.CommandState = PWCommandState.Error;
                }
                return;
            }
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }
    }
}
