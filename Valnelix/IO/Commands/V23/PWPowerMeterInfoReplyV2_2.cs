/*
 * Parses the version 2.2 power-meter info reply and turns its two raw pulse counts into watts with
 * the module's calibration. ParseData checks the payload length, decodes it through
 * PWCommandFactory with a six-slot template, and finds the module by MAC. It then widens each
 * sample window by a swing fraction before scaling to an hour. A wrong length or an unknown MAC
 * marks the sent command as Error. A module that is not NR or NC, has no PWNRInterface, or has no
 * calibration leaves Result unset without any error.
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
using Valnelix.IO.Commands.V21;

namespace Valnelix.IO.Commands.V23
{
    /// <summary>
    /// Power-meter info reply, version 2.2. Its payload adds a 16-bit swing value that lengthens
    /// each sampling window.
    /// </summary>
    internal class PWPowerMeterInfoReplyV2_2 :
        PWPowerMeterInfoReplyV2_1
    {
        #region Constructors

        public PWPowerMeterInfoReplyV2_2(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            :base(pvNetworkInterface,pvReceivedProtocol)
        {
            
        }

        #endregion
              
        #region ICommand Members

        public override void ParseData()
        {
            // This version requires 44 characters, four more than 2.1, for the extra 16-bit field.
            if (this.ReceivedProtocol.Data.Length != 44)
            {
                this.NetworkInterface.LogMessage("Invalid data length", DataTypes.PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            object[] retValues;
            // The sixth slot, a UInt16, carries the swing value that follows the five fields also
            // read by version 2.1.
            object[] mac = { (ulong)0, (short)0, (short)0, (UInt32)0, (UInt32)0, (UInt16)0 };

            retValues = mac;

            retValues = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, retValues);

            // The calibration lives on the module, so a MAC with no matching module cannot be
            // converted and fails the sent command.
            PWModuleInterface Module = this.NetworkInterface.GetModuleByMacId((ulong)retValues[0]);
            if(Module == null)
            {
                this.NetworkInterface.LogMessage("Powermeter info of invalid module received", DataTypes.PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            if (Module.ModuleType == PWModuleType.NR || Module.ModuleType == PWModuleType.NC)
            {
                if (Module.Specialized != null && Module.Specialized is PWNRInterface)
                {
                    PWNRInterface meter = (PWNRInterface)Module.Specialized;

                    // A missing calibration ends parsing silently, with Result unset and the
                    // command state untouched.
                    if (meter.Calibration == null)
                    {
                        return;
                    }

                    double CorrectedPulses = 0;

                    // The .0 forces floating-point division; integer division would drop the
                    // fraction. For example, 23437 / 46875.0 ≈ 0.5, so the 1 s window becomes
                    // about 1.5 s.
                    double ucSwing = (UInt16)(retValues[5]) / 46875.0; // Do not remove the .0 after 46875!!

                    // The window lengths are given in seconds (1 + swing and 8 + swing), scaled to
                    // 3600 seconds, i.e. one hour.
                    CorrectedPulses = CalcPulses.CorrectPulses((short)retValues[1],
                                                               1 + ucSwing,
                                                               3600, meter.Calibration);
                    double Consumed1S = CalcPulses.CorrectedPulsesToWatt(CorrectedPulses);

                    // With a swing of 0 the windows are exactly 1 s and 8 s, which gives the same
                    // scaling as version 2.1.
                    CorrectedPulses = CalcPulses.CorrectPulses((short)retValues[2],
                                                               8 + ucSwing,
                                                               3600, meter.Calibration);
                    double Consumed8S = CalcPulses.CorrectedPulsesToWatt(CorrectedPulses);

                    // The two uint fields pass into the result unchanged; only the pulse counts
                    // are converted.
                    Result = new PWPowerMeterInfoResult(Consumed1S, Consumed8S, (uint)retValues[3], (uint)retValues[4]);

                    // ReceivedMac is assigned last, so every early return above leaves it unset.
                    this.ReceivedProtocol.ReceivedMac = (ulong)retValues[0];
                }
            }
        }

        #endregion

        #region IPluginVersion Members

        public override PWSimpleVersion Version
        {
            // A new version object is built on each read.
            get { return new PWSimpleVersion(2, 2); }
        }

        #endregion
    }
}
