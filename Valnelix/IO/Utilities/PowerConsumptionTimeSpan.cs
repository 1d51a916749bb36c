namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Measuring periods of a power meter; the value is the length in seconds.
    /// </summary>
    public enum PowerConsumptionTimeSpan
    {
        OneSecond = 1,
        EightSeconds = 8,
        OneHour = 3600
    }
}
