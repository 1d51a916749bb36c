using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V45
{
    /// <summary>
    /// Sleep behaviour: the module's mac, seconds awake, minutes asleep and the maintenance interval in minutes; the ack completes it.
    /// </summary>
    internal class PWSetSleepBehaviourRequestV1_0 : PWBaseSendableCommand, ISetSleepBehaviourRequest
    {
        protected override string Command
        {
            get { return "0050"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        private byte _awake;
        private ushort _sleep;
        private ushort _maintenance;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 3 || !(pvParameters[0] is byte) || !(pvParameters[1] is int) || !(pvParameters[2] is int))
                throw new ArgumentException("Invalid arguments. Byte, int and int expected");
            _awake = (byte)pvParameters[0];
            _sleep = (ushort)(int)pvParameters[1];
            _maintenance = (ushort)(int)pvParameters[2];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, _awake, _sleep, _maintenance);
        }
    }
}
