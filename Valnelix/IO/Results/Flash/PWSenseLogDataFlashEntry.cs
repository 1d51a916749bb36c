using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// A Sense log record: humidity and temperature.
    /// </summary>
    public class PWSenseLogDataFlashEntry : PWLogDataFlashEntry
    {
        public ushort RawHumidity { get; private set; }
        public ushort RawTemperature { get; private set; }

        /// <summary>The record's date is missing or before the epoch, as the module's clock was not set.</summary>
        public bool DateNotSynced
        {
            get { return YearMonthMinute == null || YearMonthMinute.Value < GlobalSettings.ValnelixEpoch; }
        }

        public double Temperature
        {
            get { return SenseValuesCalculator.ConvertTemperatureRaw2Celcius(RawTemperature); }
        }

        public double Humidity
        {
            get { return SenseValuesCalculator.ConvertHumidityRaw2RH(RawHumidity); }
        }

        internal PWSenseLogDataFlashEntry(PWModuleInterface pvModule, uint pvStartAddress, string pvData, PWClockInfo pvClock, bool pvOldDateFormat, ushort pvRawHumidity, ushort pvRawTemperature)
            : base(pvModule, pvStartAddress, pvData, pvClock, pvOldDateFormat)
        {
            RawHumidity = pvRawHumidity;
            RawTemperature = pvRawTemperature;
        }
    }
}
