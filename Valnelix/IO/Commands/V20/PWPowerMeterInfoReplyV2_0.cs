using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// Power information, version 2.0: the module's mac, pulses in the last second and in the
    /// last eight seconds (4 each, signed) and the total pulse count (8). Watts need the module's
    /// calibration; without it Result stays null.
    /// </summary>
    internal class PWPowerMeterInfoReplyV2_0 : IPowerMeterInfoReply
    {
        public PWPowerMeterInfoResult Result { get; protected set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPowerMeterInfoReply)); }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        public PWPowerMeterInfoReplyV2_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        public virtual void ParseData()
        {
            object[] d = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, new object[] { (ulong)0, (short)0, (short)0, (UInt32)0 });
            ReceivedProtocol.ReceivedMac = (ulong)d[0];
            PWModuleInterface module = NetworkInterface.GetModuleByMacId((ulong)d[0]);
            PWNRInterface meter = module == null ? null : module.Specialized as PWNRInterface;
            if (meter == null || meter.Calibration == null)
                return;
            double watt1S = CalcPulses.CorrectedPulsesToWatt(CalcPulses.CorrectPulses((short)d[1], PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneHour, meter.Calibration));
            double watt8S = CalcPulses.CorrectedPulsesToWatt(CalcPulses.CorrectPulses((short)d[2], PowerConsumptionTimeSpan.EightSeconds, PowerConsumptionTimeSpan.OneHour, meter.Calibration));
            Result = new PWPowerMeterInfoResult(watt1S, watt8S, (uint)d[3], 0);
        }
    }
}
