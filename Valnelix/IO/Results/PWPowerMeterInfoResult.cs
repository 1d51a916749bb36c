namespace Valnelix.IO.Results
{
    /// <summary>
    /// Power of a module over the last second and the last eight seconds, in watt, and its
    /// pulse counters.
    /// </summary>
    public class PWPowerMeterInfoResult : PWCommandResult
    {
        public double WattUsage1S { get; private set; }
        public double WattUsage8S { get; private set; }
        public uint TotalPulses { get; private set; }
        public uint TotalPulsesProduced { get; private set; }

        internal PWPowerMeterInfoResult(double pvWatt1S, double pvWatt8S, uint pvTotalPulses, uint pvTotalPulsesProduced)
        {
            WattUsage1S = pvWatt1S;
            WattUsage8S = pvWatt8S;
            TotalPulses = pvTotalPulses;
            TotalPulsesProduced = pvTotalPulsesProduced;
        }
    }
}
