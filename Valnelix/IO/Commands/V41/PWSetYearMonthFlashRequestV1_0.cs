using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V41
{
    /// <summary>
    /// Set the clock: the module's mac, year (from 2000), month, minutes in the month and 01 to restart the log; the ack completes it.
    /// </summary>
    internal class PWSetYearMonthFlashRequestV1_0 : PWBaseSendableCommand, ISetYearMonthFlashRequest
    {
        protected override string Command
        {
            get { return "0016"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        private PWClockInfo _clock;
        private bool _resetLog;

        public override void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 2 || !(pvParameters[0] is PWClockInfo) || !(pvParameters[1] is bool))
                throw new ArgumentException("Invalid arguments. PWClockInfo and bool expected");
            _clock = (PWClockInfo)pvParameters[0];
            _resetLog = (bool)pvParameters[1];
        }

        public override string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)(_clock.Year - 2000), (byte)_clock.Month, (ushort)_clock.Minutes, _resetLog);
        }
    }
}
