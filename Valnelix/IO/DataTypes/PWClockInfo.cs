/*
 * Holds a module clock value in UTC. It can be built from a DateTime, from year, month and minutes
 * into the month, from an absolute hour count, or from separate time fields, and it is read back
 * as a DateTime, an absolute hour or text. An unset value reads as DateTime.MinValue through
 * Value, while Year, Month and Minutes fall back to the current UTC time. The day of the week is
 * stored only by the field-wise constructors; otherwise it is derived from Value with Sunday
 * mapped to 7.
 */
using System;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Module clock value (UTC)
    /// </summary>
    public class PWClockInfo : PWToStringObject
    {
        /// <summary>
        /// Null means no value has been set: Value then returns DateTime.MinValue and ToString
        /// returns an empty string.
        /// </summary>
        private DateTime? _Value = null;
        /// <summary>
        /// Set only by the two field-wise constructors; when it is null, DayOfTheWeek computes the
        /// day from Value instead.
        /// </summary>
        private ushort? _DOW = null;

        internal ushort DayOfTheWeek
        {
            get
            {
                if (!this._DOW.HasValue)
                    return this.GetDayOfTheWeek();
                return this._DOW.Value;
            }
        }

        public DateTime Value
        {
            get
            {
                if (this._Value.HasValue)
                    return this._Value.Value.ToUniversalTime();
                return DateTime.MinValue;
            }
            // ToUniversalTime treats a value of kind Unspecified as local time and shifts it;
            // values of kind Utc pass through unchanged.
            set { this._Value = value.ToUniversalTime(); }
        }

        internal int Year
        {
            get
            {
                if (!this._Value.HasValue)
                    return DateTime.Now.ToUniversalTime().Year;
                return this.Value.Year;
            }
        }

        internal int Month
        {
            get
            {
                if (!this._Value.HasValue)
                    return DateTime.Now.ToUniversalTime().Month;
                return this.Value.Month;
            }
        }

        /// <summary>
        /// Minutes since the start of the month
        /// </summary>
        internal int Minutes
        {
            get
            {
                if (!this._Value.HasValue)
                {
                    DateTime now = DateTime.Now.ToUniversalTime();
                    return ((now.Day - 1) * 24 + DateTime.Now.ToUniversalTime().Hour) * 60 + DateTime.Now.ToUniversalTime().Minute - 1;
                }
                // Counts from the first of the month, e.g. day 3 at 14:25 gives
                // ((3-1)*24+14)*60+25 = 3745.
                return ((this.Value.Day - 1) * 24 + this.Value.Hour) * 60 + this.Value.Minute;
            }
        }

        public bool Overflow { get; private set; }

        public PWClockInfo(DateTime pvDateTime)
        {
            this.Value = pvDateTime;
        }

        internal PWClockInfo(int pvYear, int pvMonth, int pvMinutes)
        {
            DateTime date = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Full years above 2000 are reduced to an offset, so 2023 and 23 both land in 2023;
            // month 4 with 3745 minutes then gives 2023-04-03 14:25 UTC.
            if (pvYear > 2000)
                pvYear -= 2000;

            date = date.AddYears(pvYear).AddMonths(pvMonth - 1).AddMinutes(pvMinutes);
            this.Value = date;
        }

        internal PWClockInfo(uint pvAbsHour)
        {
            DateTime date = AbsHourCalc.AbsHourToUTCDate(pvAbsHour);
            // When the conversion yields DateTime.MinValue, _Value stays null, so the instance
            // behaves as unset.
            if (date != DateTime.MinValue)
                this.Value = date;
        }

        internal PWClockInfo(ushort pvSeconds, ushort pvMinutes, ushort pvHour, ushort pvDay, ushort pvMonth, ushort pvYear, ushort pvDayOfTheWeek)
        {
            try
            {
                // Two-digit years such as 23 become 2023; years from 1900 upward are used as
                // given.
                if (pvYear < 1900)
                    pvYear += 2000;

                this.Value = new DateTime(pvYear, pvMonth, pvDay, pvHour, pvMinutes, pvSeconds, DateTimeKind.Utc);
                this._DOW = pvDayOfTheWeek;
            }
            catch
            {
                // An invalid field combination makes the DateTime constructor throw; the value
                // then falls back to DateTime.MinValue, and the day of the week is taken from that
                // date.
                this.Value = DateTime.MinValue;
                this._DOW = (ushort)this.Value.DayOfWeek;
            }
        }

        internal PWClockInfo(ushort pvSeconds, ushort pvMinutes, ushort pvHour, ushort pvDayOfTheWeek)
        {
            try
            {
                DateTime now = DateTime.Now.ToUniversalTime();
                // Only the time fields come from the caller; the date is today's UTC date.
                this.Value = new DateTime(now.Year, now.Month, now.Day, pvHour, pvMinutes, pvSeconds, DateTimeKind.Utc);
                this._DOW = pvDayOfTheWeek;
            }
            catch
            {
                this.Value = DateTime.MinValue;
                this._DOW = (ushort)this.Value.DayOfWeek;
            }
        }

        public bool CheckandCorrectOverflow()
        {
            // For years beyond 2200 it returns false without changing anything.
            if (this.Value.Year > 2200)
                return false;

            // Any nonzero minute moves the value forward by 65536 minutes and sets Overflow; once
            // Overflow is set it stays true and is returned on later calls.
            if (this.Value.Minute != 0)
            {
                this.Value = this.Value.AddMinutes(65536d);
                this.Overflow = true;
            }
            return this.Overflow;
        }

        private ushort GetDayOfTheWeek()
        {
            int dow = (int)this.Value.DayOfWeek;
            // Maps .NET's Sunday = 0 to 7, so Monday through Sunday come out as 1 through 7.
            if (dow == 0)
                dow = 7;
            return (ushort)dow;
        }

        public uint ToAbsHour()
        {
            return AbsHourCalc.UtcDateToAbsHour(this.Value);
        }

        public static explicit operator DateTime(PWClockInfo pvClockInfo)
        {
            // An unset instance yields DateTime.MinValue; a null argument throws
            // NullReferenceException.
            return pvClockInfo.Value;
        }

        public override string ToString()
        {
            if (this._Value.HasValue)
                return this._Value.Value.ToUniversalTime().ToString("dd-MM-yy HH:mm:ss");
            return "";
        }
    }
}
