using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Activate the firmware image: the module's mac and the delay in seconds; the ack completes it.
    /// </summary>
    internal class PWEswImageActivateRequestV1_0 : PWBaseSendableCommand, IESWActivateRequest
    {
        protected override string Command
        {
            get { return "004B"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        /// <summary>
        /// Zero until set, so without parameters activation is sent with a delay of 0.
        /// </summary>
        private byte _delay;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            // A boxed int is not a byte here, so callers must pass an explicit byte; anything else
            // throws.
            if (pvParameters.Length != 1 || !(pvParameters[0] is byte))
                throw new ArgumentException("Invalid arguments. One byte (delay) expected");
            _delay = (byte)pvParameters[0];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, _delay);
        }
    }
}
