using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// Energy of an appliance per day and tariff type (table Appliance_Log): one row per appliance,
    /// day and TariffType (a LogDataType value; with the Produced flag for production), the kWh of
    /// each hour in Usage_00..Usage_23 (1E-09: no value) and their sum in TotalUsage. Also the
    /// bookkeeping of formatted log lists: usage or production with costs or revenue and CO2,
    /// split in off-peak and peak.
    /// </summary>
    public class PWApplianceLog : PWDataObject
    {
        internal static PWApplianceLog _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWApplianceLog();
        }

        public int ApplianceId;
        public DateTime LogDate;
        public int TariffType;
        public double TotalUsageThisDay;
        private bool _newRow;

        public PWApplianceLog()
        {
        }

        private string Key
        {
            // Used both to fetch and to update the row. LogDate must hold a date without time, as
            // Get ensures.
            get { return string.Format("[ApplianceID]={0} AND [TariffType]={1} AND [LogDate]={2}", ApplianceId, TariffType, PWDBObject.ToSQLDateTime(LogDate)); }
        }

        /// <summary>The day row of an appliance and tariff type; a new one when not stored yet.</summary>
        public static PWApplianceLog Get(DateTime date, int applianceId, int tariffType)
        {
            PWApplianceLog l = new PWApplianceLog();
            l.ApplianceId = applianceId;
            l.LogDate = date.Date;
            l.TariffType = tariffType;
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE {1}", _tablename, l.Key));
            // Decides between insert and update in Store.
            l._newRow = r == null;
            l.data = r ?? new Hashtable();
            l.updatedData = new Hashtable();
            return l;
        }

        /// <summary>kWh of the hour; 0 without a value.</summary>
        public double GetHour(int hour)
        {
            object o = data[string.Format("Usage_{0:00}", hour)];
            // Missing values, non-double values, and values at or below the no-value marker read
            // as 0.
            return o is double && (double)o > Constant.UNEXISTING_LOG_VALUE ? (double)o : 0.0;
        }

        public void SetHour(int hour, double kwh)
        {
            Set(string.Format("Usage_{0:00}", hour), kwh);
        }

        public void CalcDayTotal()
        {
            TotalUsageThisDay = 0;
            for (int h = 0; h < 24; h++) TotalUsageThisDay += GetHour(h);
        }

        public void Store()
        {
            // A stored row without changes is not rewritten. A new row is always inserted.
            if (!HasPendingUpdate && !_newRow) return;
            // The total is recomputed from the hours before every write.
            CalcDayTotal();
            Set("ApplianceID", ApplianceId);
            Set("TariffType", TariffType);
            Set("LogDate", LogDate);
            Set("TotalUsage", TotalUsageThisDay);
            Set("ChangedDate", DateTime.Now);
            PWDBObject.ExecuteQuery(_newRow
                ? PWDBObject.BuildInsert(_tablename, updatedData)
                : PWDBObject.BuildUpdate(_tablename, updatedData, Key));
            // After the insert, later Stores on this object update the same row.
            _newRow = false;
            updatedData = new Hashtable();
        }

        /// <summary>Sets the kWh of an hour of the appliance (production when negative, or when
        /// production is asked).</summary>
        public static void SetHourUsage(PWAppliance appl, DateTime hour, double kwh, bool production)
        {
            int type = appl.TariffType;
            // The Produced bit is added to the type and the amount is stored as a positive number.
            // Example: −0.4 kWh at 14:00 with type 1 goes to the row of type 1|Produced as
            // Usage_14 = 0.4.
            if (production || kwh < 0) type |= (int)PWEnum.LogDataType.Produced;
            PWApplianceLog l = Get(hour.Date, appl.Id, type);
            // Overwrites the hour; it does not add to it.
            l.SetHour(hour.Hour, Math.Abs(kwh));
            l.Store();
        }

        /// <summary>First and last logged day; today for both when nothing is logged.</summary>
        public static DateTime[] GetLogPeriod()
        {
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT MIN([LogDate]) AS [min], MAX([LogDate]) AS [max] FROM [{0}]", _tablename));
            if (r == null) return new[] { DateTime.Today, DateTime.Today };
            return new[] { (DateTime)r["min"], (DateTime)r["max"] };
        }

        /// <summary>Per day of the period, summed over the appliances: u/up usage off-peak/peak,
        /// p/pp production off-peak/peak, hu0..hu23 and hp0..hp23 usage and production per hour;
        /// ld the day, ti the tariff type.</summary>
        public static List<Hashtable> GetData(IList<PWAppliance> appls, DateTime startdate, DateTime enddate, int tarifftype)
        {
            List<Hashtable> result = new List<Hashtable>();
            // A null or empty list, or a start after the end, gives an empty result.
            if (appls == null || appls.Count == 0 || startdate > enddate) return result;
            StringBuilder ids = new StringBuilder();
            foreach (PWAppliance a in appls) ids.Append(',').Append(a.Id);
            int produced = tarifftype | (int)PWEnum.LogDataType.Produced;
            // ToString from index 1 drops the leading comma: ",3,7" becomes "3,7".
            string q = string.Format("SELECT * FROM [{0}] WHERE [ApplianceID] IN ({1}) AND {2} AND ([TariffType]={3} OR [TariffType]={4}) ORDER BY [LogDate]",
                _tablename, ids.ToString(1, ids.Length - 1), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate), tarifftype, produced);
            // Sorted by day whatever the row order. Rows of one day from several appliances are
            // summed into one entry.
            SortedDictionary<DateTime, Hashtable> days = new SortedDictionary<DateTime, Hashtable>();
            foreach (Hashtable r in PWDBObject.FetchList(q))
            {
                PWApplianceLog l = new PWApplianceLog();
                l.data = r;
                DateTime day = ((DateTime)r["LogDate"]).Date;
                Hashtable d;
                if (!days.TryGetValue(day, out d))
                {
                    d = days[day] = new Hashtable();
                    d["ld"] = day;
                    d["ti"] = tarifftype;
                    for (int h = 0; h < 24; h++) d["hu" + h] = d["hp" + h] = 0.0;
                }
                // Rows with the produced type go to hp; all other rows go to hu.
                string prefix = (int)r["TariffType"] == produced ? "hp" : "hu";
                for (int h = 0; h < 24; h++) d[prefix + h] = (double)d[prefix + h] + l.GetHour(h);
            }
            foreach (Hashtable d in days.Values)
            {
                DateTime day = (DateTime)d["ld"];
                // The peak split uses the tariff valid on that day.
                PWTariff t = PWTariff.GetByDate(day, (PWEnum.LogDataType)tarifftype);
                double u = 0, up = 0, p = 0, pp = 0;
                for (int h = 0; h < 24; h++)
                {
                    if (t.IsPeakTime(day.AddHours(h)))
                    {
                        up += (double)d["hu" + h];
                        pp += (double)d["hp" + h];
                    }
                    else
                    {
                        u += (double)d["hu" + h];
                        p += (double)d["hp" + h];
                    }
                }
                d["u"] = u;
                d["up"] = up;
                d["p"] = p;
                d["pp"] = pp;
                result.Add(d);
            }
            return result;
        }

        /// <summary>The days of GetData per hour, day, week (Monday first), month or year.</summary>
        public static PWFormattedLogDataList FormatData(List<Hashtable> list, PWEnum.LogPeriodType interval, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            PWFormattedLogDataList l = new PWFormattedLogDataList(interval, vtype, dtype);
            PWFormattedLogData item = null;
            DateTime period = DateTime.MinValue;
            foreach (Hashtable d in list)
            {
                DateTime day = (DateTime)d["ld"];
                // The base tariff is found by the data group bits of the type; the peak tariff by
                // the type with __TARIFF1.
                PWTariff t_base = PWTariff.GetByDate(day, dtype & PWEnum.LogDataType.DATAGROUPMASK);
                PWTariff t_peak = PWTariff.GetByDate(day, dtype | PWEnum.LogDataType.__TARIFF1);
                // For Hour or finer, every day becomes 24 items with no grouping.
                if (interval <= PWEnum.LogPeriodType.Hour)
                {
                    for (int h = 0; h < 24; h++)
                    {
                        item = new PWFormattedLogData(dtype);
                        item.date = day.AddHours(h);
                        item.index = h;
                        bool peak = t_base.IsPeakTime(item.date);
                        double hu = (double)d["hu" + h], hp = (double)d["hp" + h];
                        AddToData(l, t_base, t_peak, item, peak ? hu : 0, peak ? 0 : hu);
                        // Passed as negative values so AddToData books them as production, not
                        // usage.
                        if (hp > 0) AddToData(l, t_base, t_peak, item, peak ? -hp : 0, peak ? 0 : -hp);
                        AddToList(l, item);
                    }
                    continue;
                }
                DateTime start = PeriodStart(day, interval);
                // Relies on days arriving in date order, as GetData returns them. Unsorted input
                // would split a period into several items.
                if (item == null || start != period)
                {
                    if (item != null) AddToList(l, item);
                    item = new PWFormattedLogData(dtype);
                    item.date = period = start;
                    // Weeks get year × 100 + week number, e.g. week 7 gives year × 100 + 7. Month
                    // and year items get day 1.
                    item.index = interval == PWEnum.LogPeriodType.Week ? start.Year * 100 + PWFormat.WeekNumber(start) : start.Day;
                }
                AddToData(l, t_base, t_peak, item, (double)d["up"], (double)d["u"]);
                // Production is added only when there is some, so periods without production get
                // no production entry.
                if ((double)d["p"] + (double)d["pp"] > 0) AddToData(l, t_base, t_peak, item, -(double)d["pp"], -(double)d["p"]);
            }
            // The last grouped period is added here. Hour items were already added inside the
            // loop.
            if (item != null && interval > PWEnum.LogPeriodType.Hour) AddToList(l, item);
            return l;
        }

        private static DateTime PeriodStart(DateTime day, PWEnum.LogPeriodType interval)
        {
            switch (interval)
            {
                case PWEnum.LogPeriodType.Week:
                    // Steps back to Monday: Sunday (0) goes back (0 + 6) % 7 = 6 days, Monday goes
                    // back 0.
                    return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
                case PWEnum.LogPeriodType.Month:
                    return new DateTime(day.Year, day.Month, 1);
                case PWEnum.LogPeriodType.Year:
                    return new DateTime(day.Year, 1, 1);
                default:
                    return day;
            }
        }

        /// <summary>Gives every log row of the appliance the tariff type (e.g. when it became a producer).</summary>
        public static void ResetApplianceTariff(PWAppliance appl, PWEnum.LogDataType type)
        {
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [TariffType]={1},[ChangedDate]={2} WHERE [ApplianceID]={3}",
                _tablename, (int)type, PWDBObject.ToSQLDateTime(DateTime.Now), appl.Id));
        }

        /// <summary>The appliance's total: usage minus production logged since its reset date.</summary>
        public static void CalcApplianceTotal(PWAppliance appl)
        {
            double total = 0;
            // Sums per stored tariff type from the reset date on, including the reset date.
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT [TariffType] AS [ti], SUM([TotalUsage]) AS [total] FROM [{0}] WHERE [ApplianceID]={1} AND [LogDate]>={2} GROUP BY [TariffType]",
                _tablename, appl.Id, PWDBObject.ToSQLDate(appl.TotalResetDate))))
            {
                double v = r["total"] is double ? (double)r["total"] : 0.0;
                // Produced rows are subtracted. Example: 12.5 kWh usage and 4 kWh production give
                // 8.5.
                total += ((int)r["ti"] & (int)PWEnum.LogDataType.Produced) != 0 ? -v : v;
            }
            appl.TotalUsage = total;
            appl.Store();
        }

        /// <summary>Adds a period to the list and widens the list's dates and value range.</summary>
        public static void AddToList(PWFormattedLogDataList l, PWFormattedLogData item)
        {
            // The first item sets both dates.
            if (l.list.Count == 0 || item.date < l.firstdate) l.firstdate = item.date;
            if (l.list.Count == 0 || item.date > l.lastdate) l.lastdate = item.date;
            // Net value: negative when production exceeds usage, which can lower minvalue below
            // zero.
            double v = item.usage + item.peakusage - item.production - item.peakproduction;
            l.maxvalue = Math.Max(l.maxvalue, v);
            l.minvalue = Math.Min(l.minvalue, v);
            l.list.Add(item);
        }

        /// <summary>Adds energy to a period (peak and off-peak part) with its costs or revenue and
        /// CO2, and to the totals of the list. Negative energy, or a production data type, is
        /// production.</summary>
        public static void AddToData(PWFormattedLogDataList l, PWTariff t_base, PWTariff t_peak, PWFormattedLogData item, double peak, double offpeak)
        {
            // A production data type books even positive amounts as production.
            bool produced = (item.datatype & PWEnum.LogDataType.Produced) != 0 || peak < 0 || offpeak < 0;
            peak = Math.Abs(peak);
            offpeak = Math.Abs(offpeak);
            double tariff = t_base.Tariff;
            // A separate peak tariff is used when one exists; otherwise the base tariff's
            // PeakTariff applies.
            double peaktariff = t_peak.Id > 0 ? t_peak.Tariff : t_base.PeakTariff;
            if (produced)
            {
                item.production += offpeak;
                item.peakproduction += peak;
                item.revenue += offpeak * tariff;
                item.peakrevenue += peak * peaktariff;
                l.totalproduction += offpeak;
                l.totalpeakproduction += peak;
                l.totalrevenue += offpeak * tariff;
                l.totalpeakrevenue += peak * peaktariff;
            }
            else
            {
                item.usage += offpeak;
                item.peakusage += peak;
                item.costs += offpeak * tariff;
                item.peakcosts += peak * peaktariff;
                // CO2 is counted only for usage, and peak usage uses the same base rate per kWh.
                item.co2emission += offpeak * t_base.CO2PerkWh;
                item.peakco2emission += peak * t_base.CO2PerkWh;
                l.totalusage += offpeak;
                l.totalpeakusage += peak;
                l.totalcosts += offpeak * tariff;
                l.totalpeakcosts += peak * peaktariff;
                l.totalemission += offpeak * t_base.CO2PerkWh;
                l.totalpeakemission += peak * t_base.CO2PerkWh;
            }
        }
    }
}
