using System;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Results;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Turns raw meter pulses into corrected pulses and watts. The meter's calibration corrects
    /// the pulse rate x (per second, offset by OffsetNoise) as GainA·x + GainB·x² + OffsetTotal.
    /// One corrected pulse is one milliwatt-hour.
    /// </summary>
    public static class CalcPulses
    {
        private const double PulsesPerWattHour = 1000.0;

        public static double CorrectPulses(short pvPulses, PowerConsumptionTimeSpan pvMeasured, PowerConsumptionTimeSpan pvTarget, PWModuleCalibrationInfoResult pvCalibration)
        {
            return CorrectPulses(pvPulses, (int)pvMeasured, (int)pvTarget, pvCalibration);
        }

        /// <summary>
        /// Pulses counted over pvMeasuredSeconds, corrected and scaled to pvTargetSeconds.
        /// </summary>
        public static double CorrectPulses(double pvPulses, double pvMeasuredSeconds, int pvTargetSeconds, PWModuleCalibrationInfoResult pvCalibration)
        {
            if (pvCalibration == null)
                throw new PWCalibrationNullException();
            // A counter that stopped reports -1; nothing was measured.
            if (pvPulses == -1 || pvPulses == 0)
                return 0;
            double x = pvPulses / pvMeasuredSeconds + pvCalibration.OffsetNoise;
            double perSecond = pvCalibration.GainA * x + pvCalibration.GainB * x * x + pvCalibration.OffsetTotal;
            return perSecond * pvTargetSeconds;
        }

        /// <summary>
        /// Corrected pulses per hour to watt.
        /// </summary>
        public static double CorrectedPulsesToWatt(double pvCorrectedPulsesPerHour)
        {
            return pvCorrectedPulsesPerHour / PulsesPerWattHour;
        }

        public static double WattToCorrectedPulses(int pvWatt, PowerConsumptionTimeSpan pvSpan)
        {
            return pvWatt * PulsesPerWattHour / 3600.0 * (int)pvSpan;
        }

        /// <summary>
        /// The inverse of CorrectPulses: the raw pulses over pvOut that give pvCorrected over pvIn.
        /// </summary>
        public static double UncorrectPulses(double pvCorrected, PowerConsumptionTimeSpan pvIn, PowerConsumptionTimeSpan pvOut, float pvOffsetNoise, float pvOffsetTotal, float pvGainA, float pvGainB)
        {
            double y = pvCorrected / (int)pvIn - pvOffsetTotal;
            double x;
            if (Math.Abs(pvGainB) < 1e-12)
                x = y / pvGainA;
            else
                x = (-pvGainA + Math.Sqrt(pvGainA * pvGainA + 4 * pvGainB * y)) / (2 * pvGainB);
            return (x - pvOffsetNoise) * (int)pvOut;
        }
    }
}
