namespace Valnelix.IO.Results
{
    /// <summary>
    /// Calibration of a power meter; it turns raw pulses into corrected pulses (CalcPulses).
    /// </summary>
    public class PWModuleCalibrationInfoResult : PWCommandResult
    {
        public ulong MacId { get; private set; }
        public float GainA { get; private set; }
        public float GainB { get; private set; }
        public float OffsetTotal { get; private set; }
        public float OffsetNoise { get; private set; }

        internal PWModuleCalibrationInfoResult(ulong pvMacId, float pvGainA, float pvGainB, float pvOffsetTotal, float pvOffsetNoise)
        {
            MacId = pvMacId;
            GainA = pvGainA;
            GainB = pvGainB;
            OffsetTotal = pvOffsetTotal;
            OffsetNoise = pvOffsetNoise;
        }
    }
}
