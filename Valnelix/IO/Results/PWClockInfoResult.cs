/*
 * A module's clock info, plus a schedule CRC when one is supplied. CheckCRC finds the module's
 * calibration by searching every network. It then turns a 672-entry watt schedule into raw pulse
 * counts and compares their CRC16 with ScheduleCRC.
 */
using System.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    public class PWClockInfoResult : PWCommandResult
    {
        #region Properties

        public PWClockInfo ClockInfo { get; private set; }

        public ushort ScheduleCRC { get; private set; }

        public ulong MacId { get; private set; }

        #endregion Properties

        public bool CheckCRC(int[] schedule)
        {
            // Any other length returns false before the module is looked up.
            if (schedule.Length != 672) return (false);
            int[] schedulePulses = new int[672];
            PWNRInterface lNRint = null;
            PWModuleInterface lMod = null;
            // The first network holding a module with this MAC whose specialized interface is
            // PWNRInterface wins.
            foreach (PWNetworkInterface nwi in PWNetworks.Instance.NetworkList)
            {
                lMod = nwi.GetModuleByMacId(MacId);
                if (lMod != null && lMod.Specialized != null && (lMod.Specialized is PWNRInterface))
                {
                    lNRint = (PWNRInterface)(lMod.Specialized);
                    break;
                }
            }
            // A missing module throws IOException, and a module without calibration throws
            // PWCalibrationNullException.
            if (lNRint == null) throw new IOException("Module not found");
            if (lNRint.Calibration == null) throw new PWCalibrationNullException();
            for (int i = 0; i < schedule.Length; i++)
            {
                // The values 0 and -1 are copied through unchanged rather than converted.
                if (schedule[i] == 0) schedulePulses[i] = 0;
                else if (schedule[i] == (-1)) schedulePulses[i] = (-1);
                else
                {
                    // Watts are turned into corrected pulses per second, then back into raw pulses
                    // using the module's calibration, and truncated to ushort.
                    double lPulses = CalcPulses.WattToCorrectedPulses(schedule[i], PowerConsumptionTimeSpan.OneSecond);
                    ushort lRawPulses = (ushort)CalcPulses.UncorrectPulses(lPulses, PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneSecond, lNRint.Calibration.OffsetNoise, lNRint.Calibration.OffsetTotal, lNRint.Calibration.GainA, lNRint.Calibration.GainB);
                    // i & 1 adds 1 at odd indices only: a raw count of 100 stays 100 at index 2
                    // but becomes 101 at index 3.
                    schedulePulses[i] = lRawPulses + (i & 1);
                }
            }
            // The stored CRC is turned into a hex string so it can be compared with the string
            // CRC16 computed over the pulse array.
            return ((PWHexEncoding.UInt16ToHexString(ScheduleCRC)) == CRC16.GetCRC16String(schedulePulses));
        }

        internal PWClockInfoResult(ulong pvModuleMac, PWClockInfo pvClockInfo, ushort pvScheduleCheckSum)
        {
            MacId = pvModuleMac;
            ClockInfo = pvClockInfo;
            ScheduleCRC = pvScheduleCheckSum;
        }

        /// <summary>
        /// This constructor leaves ScheduleCRC at 0.
        /// </summary>
        internal PWClockInfoResult(ulong pvModuleMac, PWClockInfo pvClockInfo)
        {
            MacId = pvModuleMac;
            ClockInfo = pvClockInfo;
        }
    }
}
