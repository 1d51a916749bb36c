using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// A power log record: the pulses counted in one log interval.
    /// </summary>
    public class PWCircleLogDataFlashEntry : PWLogDataFlashEntry
    {
        public long RawPulses { get; private set; }
        public uint FirmwareTimestamp { get; private set; }
        public int LogInterval { get; private set; }

        public PWCircleLogDataFlashEntry(PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, uint pvFirmwareTimestamp)
            : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            FirmwareTimestamp = pvFirmwareTimestamp;
            RawPulses = ParsePulses(pvData);
        }

        public PWCircleLogDataFlashEntry(PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, int pvLogInterval)
            : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            LogInterval = pvLogInterval;
            RawPulses = ParsePulses(pvData);
        }

        /// <summary>
        /// The energy of the interval in kWh, from the pulses counted over pvSeconds and the
        /// module's calibration (one corrected pulse is one milliwatt-hour).
        /// </summary>
        public double CalculateKWh(uint pvSeconds)
        {
            PWNRInterface nr = Module == null ? null : Module.Specialized as PWNRInterface;
            return CalcPulses.CorrectPulses(RawPulses, pvSeconds, (int)pvSeconds, nr == null ? null : nr.Calibration) / 1000000.0;
        }

        /// <summary>
        /// A record's content is eight hex characters: the signed pulse count. Longer data (a
        /// whole reply) carries no count.
        /// </summary>
        private static long ParsePulses(string pvData)
        {
            if (pvData == null || pvData.Length != 8)
                return 0;
            return unchecked((int)PWHexEncoding.HexStringToUInt32(pvData));
        }
    }
}
