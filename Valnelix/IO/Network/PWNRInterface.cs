using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A powered router module (Circle): power meter, relay, clock and power log.
    /// </summary>
    public class PWNRInterface : PWAbstractSpecialized
    {
        /// <summary>
        /// The meter's calibration; null until read (or loaded), and power values need it.
        /// </summary>
        public PWModuleCalibrationInfoResult Calibration { get; internal set; }

        internal PWNRInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        internal override void LoadData(PWModuleData pvData)
        {
            if (pvData.Properties.ContainsKey("GainA") && pvData.Properties.ContainsKey("GainB")
                && pvData.Properties.ContainsKey("OffsetTotal") && pvData.Properties.ContainsKey("OffsetNoise")
                // Gains of 0 were never filled: the calibration is then read from the module.
                && Convert.ToSingle(pvData.Properties["GainA"]) != 0)
            {
                Calibration = new PWModuleCalibrationInfoResult(Module.MacId,
                    Convert.ToSingle(pvData.Properties["GainA"]), Convert.ToSingle(pvData.Properties["GainB"]),
                    Convert.ToSingle(pvData.Properties["OffsetTotal"]), Convert.ToSingle(pvData.Properties["OffsetNoise"]));
            }
        }

        internal override void SaveData(PWModuleData pvData)
        {
            if (Calibration != null)
            {
                pvData.Properties["GainA"] = Calibration.GainA;
                pvData.Properties["GainB"] = Calibration.GainB;
                pvData.Properties["OffsetTotal"] = Calibration.OffsetTotal;
                pvData.Properties["OffsetNoise"] = Calibration.OffsetNoise;
            }
        }

        /// <summary>
        /// Reads the calibration; a successful read is kept in Calibration, and with the module's
        /// stored data, before the caller's handler runs.
        /// </summary>
        public ulong SendModuleCalibrationInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<ICalibrationRequest>(tag, AfterCalibrationRequest + resultHandler, priority);
        }

        private void AfterCalibrationRequest(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            if (e.CommandState == PWCommandState.Success && e.CommandResult is PWModuleCalibrationInfoResult)
            {
                Calibration = (PWModuleCalibrationInfoResult)e.CommandResult;
                if (PWNetworks.Instance.Storage == null) return;
                try
                {
                    Module.SaveData();
                }
                catch (Exception exc)
                {
                    Module.NetworkInterface.LogMessage("The calibration is not stored: " + exc.Message, PWMessageType.HostDataException);
                }
            }
        }

        public ulong SendPowerMeterInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<IPowerMeterInfoRequest>(tag, resultHandler, priority);
        }

        public ulong SendGetClockInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<IGetClockRequest>(tag, resultHandler, priority);
        }

        public ulong SendSetRelayPositionRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, bool relayOpen)
        {
            return Send<ISetRelayRequest>(tag, resultHandler, priority, relayOpen);
        }

        /// <summary>
        /// Reads the power log entry with this number (four records of 8 bytes each).
        /// </summary>
        public ulong SendPowerMeterLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort logAddress)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, logAddress, Module, typeof(PWCircleLogDataResult));
        }

        /// <summary>
        /// Sets the module's clock (year, month, minutes); with resetLog the log starts again at
        /// its first address.
        /// </summary>
        public ulong SendSetYearMonthAndFlashAddressRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWClockInfo clock, bool resetLog)
        {
            return Send<ISetYearMonthFlashRequest>(tag, resultHandler, priority, clock, resetLog);
        }
    }
}
