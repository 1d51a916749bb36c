using System;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Absolute hours: whole hours since 2000-01-01 00:00 UTC. Zero stands for no date.
    /// </summary>
    public static class AbsHourCalc
    {
        private static readonly DateTime AbsHourBase = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime AbsHourToUTCDate(uint pvAbsHour)
        {
            // Both 0 and uint.MaxValue are read as no date and give DateTime.MinValue.
            if (pvAbsHour == 0 || pvAbsHour == uint.MaxValue)
                return DateTime.MinValue;
            return AbsHourBase.AddHours(pvAbsHour);
        }

        public static uint UtcDateToAbsHour(DateTime pvDate)
        {
            // Any date up to the base gives 0, which is the no-date value.
            if (pvDate <= AbsHourBase)
                return 0;
            // The cast truncates partial hours. For example, 2000-01-02 01:59 UTC gives 25.
            return (uint)(pvDate.ToUniversalTime() - AbsHourBase).TotalHours;
        }
    }
}
