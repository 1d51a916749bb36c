/*
 * Parses a power-meter info reply in the 2.1 format and turns its two pulse counts into watts.
 * ParseData rejects data that is not exactly 40 characters or that names an unknown module,
 * marking the sent command as Error with a message. Only NR and NC modules whose specialised
 * interface is a PWNRInterface with calibration produce a PWPowerMeterInfoResult. Other cases
 * return with no Result and no error.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.V20;

namespace Valnelix.IO.Commands.V21
{
    internal class PWPowerMeterInfoReplyV2_1 :
        PWPowerMeterInfoReplyV2_0
    {
        #region Constructors

        public PWPowerMeterInfoReplyV2_1(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            :base(pvNetworkInterface,pvReceivedProtocol)
        {
            
        }

        #endregion
              
        #region ICommand Members

        public override void ParseData()
        {
            // The length check comes first so that the fixed-field parse below never runs on data
            // of the wrong size.
            if (this.ReceivedProtocol.Data.Length != 40)
            {
                this.NetworkInterface.LogMessage("Invalid data length", DataTypes.PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            object[] retValues;
            // Template: MAC, 1-second pulse count, 8-second pulse count, then two unsigned values
            // passed through to the result unchanged.
            object[] mac = { (ulong)0, (short)0, (short)0, (UInt32)0, (UInt32)0 };

            retValues = mac;

            retValues = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, retValues);

            PWModuleInterface Module = this.NetworkInterface.GetModuleByMacId((ulong)retValues[0]);
            if(Module == null)
            {
                this.NetworkInterface.LogMessage("Powermeter info of invalid module received", DataTypes.PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            if (Module.ModuleType == PWModuleType.NR || Module.ModuleType  == PWModuleType.NC)
            {
                if (Module.Specialized != null && Module.Specialized is PWNRInterface)
                {
                    PWNRInterface meter = (PWNRInterface)Module.Specialized;

                    // Without calibration the reply is ignored silently: no result, no error
                    // state, and ReceivedMac is left as it was.
                    if (meter.Calibration == null)
                    {
                        return;
                    }

                    double CorrectedPulses = 0;

                    // Each count is corrected with the module's calibration, given its own
                    // sampling span (1 s here, 8 s below) and the one-hour span, and is then
                    // converted to watts.
                    CorrectedPulses = CalcPulses.CorrectPulses((short)retValues[1],
                                                               PowerConsumptionTimeSpan.OneSecond,
                                                               PowerConsumptionTimeSpan.OneHour, meter.Calibration);
                    double Consumed1S = CalcPulses.CorrectedPulsesToWatt(CorrectedPulses);

                    CorrectedPulses = CalcPulses.CorrectPulses((short)retValues[2],
                                                               PowerConsumptionTimeSpan.EightSeconds,
                                                               PowerConsumptionTimeSpan.OneHour, meter.Calibration);
                    double Consumed8S = CalcPulses.CorrectedPulsesToWatt(CorrectedPulses);

                    Result = new PWPowerMeterInfoResult(Consumed1S, Consumed8S, (uint)retValues[3], (uint)retValues[4]);

                    // ReceivedMac is set only on this success path.
                    this.ReceivedProtocol.ReceivedMac = (ulong)retValues[0];
                }
            }
        }

        #endregion

        #region IPluginVersion Members

        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 1); }
        }

        #endregion
    }
}
