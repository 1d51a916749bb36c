namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Raw Sense readings (16 bits of full scale) to degrees Celsius and relative humidity.
    /// </summary>
    public static class SenseValuesCalculator
    {
        public static double ConvertTemperatureRaw2Celcius(ushort pvRaw)
        {
            return -46.85 + 175.72 * pvRaw / 65536.0;
        }

        public static double ConvertHumidityRaw2RH(ushort pvRaw)
        {
            return -6.0 + 125.0 * pvRaw / 65536.0;
        }
    }
}
