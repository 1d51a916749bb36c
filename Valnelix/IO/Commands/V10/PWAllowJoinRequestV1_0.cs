using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Allow joining: the coordinator's mac and 01 to let new modules join, 00 to stop; the ack completes it.
    /// </summary>
    internal class PWAllowJoinRequestV1_0 : PWBaseSendableCommand, IAllowJoinRequest
    {
        protected override string Command
        {
            get { return "0044"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        /// <summary>
        /// False until set, so without parameters the request sends 00 and stops joining.
        /// </summary>
        private bool _allow;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one bool is required; anything else throws and keeps the previous value.
            if (pvParameters.Length != 1 || !(pvParameters[0] is bool))
                throw new ArgumentException("Invalid arguments. One bool (allow) expected");
            _allow = (bool)pvParameters[0];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, _allow);
        }
    }
}
