using System;
using System.Linq;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Response on Valnelix.IO.Commands.PWSenseReportRequest
    /// </summary>
    public class PWSenseReportResult
    {
        /// <param name="pvSenseMacId">Mac-Id of the Sense device</param>
        /// <param name="pvRawHumidity">Raw 12-bit humidity value as retrieved from the Sense , see documentation for further explanation</param>
        public PWSenseReportResult(UInt64 pvSenseMacId, UInt16 pvRawHumidity, UInt16 pvRawTemperature)
        {
            this.MacId = pvSenseMacId;
            this.RawHumidity = pvRawHumidity;
            this.RawTemperature = pvRawTemperature;
        }
        /// <summary>
        /// The mac-Id of the Sense device which generates the humidity and temperature values as contained in this result
        /// </summary>
        public UInt64 MacId { get; private set; }

        /// <summary>
        /// Kept private so callers see only the converted values.
        /// </summary>
        private UInt16 RawTemperature { get; set; }

        private UInt16 RawHumidity { get; set; }

        /// <summary>
        /// Temperature, in Celcius
        /// </summary>
        public double Temperature { get { return SenseValuesCalculator.ConvertTemperatureRaw2Celcius(this.RawTemperature); } }

        /// <summary>
        /// Humidity in RH
        /// </summary>
        public double Humidity { get { return SenseValuesCalculator.ConvertHumidityRaw2RH(this.RawHumidity); } }
    }
}
