/*
 * Stores usage per module per hour in one table per interval, named after the base table and the
 * interval, with one Usage_MM column for each interval start in the hour. Get hands out one cached
 * object per interval, module and hour, loading the row on first access. Set(minute, usage) fills
 * a column, and Store sums the columns into TotalUsage and inserts or updates the row. GetData
 * sums the rows of several appliances per hour and tariff index, and FormatDataPerInterval turns
 * that result into a PWFormattedLogDataList. It pads hours that have no data and splits each value
 * into the base or peak share using the tariff's peak hours.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using Valnelix.Util.PWEnum;
using Valnelix.Util;

namespace Valnelix.Dal
{

    /// <summary>
    /// Tabel "MinuteLog"
    /// 
    /// Bevat energie en gasverbruik per interval van een module.
    /// </summary>
    public class PWMinuteLog : PWDataObject
    {
        internal static PWMinuteLog _instance;
        internal static string _tablename;
        /// <summary>
        /// True when Load found no row, so the next Store inserts instead of updating.
        /// </summary>
        private bool _newRow;

        /// <summary>
        /// Keyed by interval, then module id, then hour start. Nothing here removes entries.
        /// </summary>
        internal static Dictionary<int, Dictionary<int, Dictionary<DateTime, PWMinuteLog>>> _cache = new Dictionary<int, Dictionary<int, Dictionary<DateTime, PWMinuteLog>>>(10);

        public static bool AlterTable(int interval)
        {
            // Accepts only intervals that divide 60 evenly. For 15, 60/15 = 4 equals 4.0, so it
            // passes. For 7, 8 differs from 8.57…, so it returns false. An interval of 0 throws in
            // the integer division.
            if (60 / interval != 60.0 / interval) return false; // invalid interval	
            int i;
            if (PWDBObject.ForceQuery(string.Format(
                "CREATE TABLE [{0}_{1}] ([ModuleID] INT DEFAULT 0, [ApplianceID] INT DEFAULT 0, [TariffType] INT DEFAULT 1,[TariffIndex] INT DEFAULT 1, [Interval] INT DEFAULT {1}, [LogDate] DATE DEFAULT #2000-01-01#, [TotalUsage] DOUBLE DEFAULT 0,[ChangedDate] DATE DEFAULT #2000-01-01#)",
                _tablename, interval
                ))
         )
            {
                // Columns are added only when the CREATE succeeded. For interval 15 they are
                // Usage_00, Usage_15, Usage_30 and Usage_45. The method returns true even when the
                // table already existed.
                for (i = 0; i < 60; i += interval)
                {
                    PWDBObject.ForceQuery(
                      string.Format(
                      "ALTER TABLE [{0}_{1}] ADD COLUMN [Usage_{2:00}] DOUBLE DEFAULT {3}"
                      , _tablename, interval, i, 1e-09)
                    );
                }
            }
            return true;
        }


        /// <summary>
        /// Get / create instance of PWMinuteLog from cache or database
        /// </summary>
        /// <param name="modid">id of module</param>
        /// <param name="dt">hour of datetime (minutes and seconds will be stripped)</param>
        /// <param name="interval">storage interval in minutes</param>
        /// <returns></returns>
        public static PWMinuteLog Get(int modid, DateTime dt, int interval)
        {
            lock (PWMinuteLog._cache)
            {
                Dictionary<int, Dictionary<DateTime, PWMinuteLog>> l;
                if (!_cache.TryGetValue(interval, out l))
                {
                    l = _cache[interval] = new Dictionary<int, Dictionary<DateTime, PWMinuteLog>>(10);
                }

                Dictionary<DateTime, PWMinuteLog> _id;
                if (!l.TryGetValue(modid, out _id))
                {
                    _id = l[modid] = new Dictionary<DateTime, PWMinuteLog>(1000);
                }

                // Truncates to the hour, so 14:37:12 becomes 14:00:00 and every minute within an
                // hour shares one cached object.
                dt = dt.Date.AddHours(dt.Hour);
                PWMinuteLog _dt;
                if (!(_id.TryGetValue(dt, out _dt)))
                {
                    _dt = _id[dt] = new PWMinuteLog(modid, dt, interval);
                    _dt.Load(modid, dt);
                }
                // A loaded row may already have set Interval from its own column. The argument is
                // used only when that left it at 0.
                if (_dt.Interval == 0) _dt.Interval = interval;
                return _dt;

            }
        }


        public static DateTime MakeDate(DateTime date, int interval)
        {
            DateTime d = date.Date;
            // Rounds down to the interval start and drops seconds. With 14:37:45 and interval 15
            // the result is 14:30.
            date = d.AddHours(date.Hour).AddMinutes(date.Minute - (date.Minute % interval));
            return date;
        }

        public DateTime LogDate
        {
            get;
            protected set;
        }

        public int Hour
        {
            get;
            protected set;
        }

        public int ModuleId
        {
            get;
            protected set;
        }

        public int ApplianceId
        {
            get;
            protected set;
        }

        #region PWObject implementation

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(this.GetType());
            _instance = new PWMinuteLog();
        }
        /// <summary>
        /// Cast errors are swallowed, so properties assigned before the failing column keep their
        /// new values and the rest keep their old ones.
        /// </summary>
        public void _init(Hashtable row)
        {
            if (row != null)
            {
                try
                {
                    ModuleId = (int)row["ModuleID"];
                    ApplianceId = (int)row["ApplianceID"];
                    DateTime d = (DateTime)row["LogDate"];
                    Hour = d.Hour;
                    LogDate = d.Date.AddHours(Hour);
                    Interval = (int)row["Interval"];
                }
                catch (Exception)
                {

                }
            }
        }

        public override string TableName
        {
            get
            {
                // Depends on Interval, so Interval must be set before Load or Store picks the
                // table.
                return string.Format("{0}_{1}", _tablename, Interval);
            }
        }
        #region constructors
        public PWMinuteLog() { }
        public PWMinuteLog(Hashtable row)
            : base(row)
        {
            _init(row);
        }
        public PWMinuteLog(int modid, DateTime date, int interval)
        {
            ModuleId = modid;
            Set("ModuleID", modid);
            // Looks the module up to copy its appliance id. A non-positive appliance id is written
            // to the column as 0.
            ApplianceId = PWModule.Get(modid).ApplianceId;
            Set("ApplianceID", ApplianceId > 0 ? ApplianceId : 0);
            Hour = date.Hour;
            LogDate = date.Date.AddHours(Hour);
            Set("LogDate", LogDate);
            Set("Interval", Interval = interval);
        }
        #endregion

        /// <summary>
        /// Matches on module and hour only. Each interval has its own table, so no Interval filter
        /// is needed.
        /// </summary>
        public Hashtable Load(int modid, DateTime date)
        {
            string sql_date = PWDBObject.ToSQLDateTime(date.Date.AddHours(date.Hour));
            Hashtable r = PWDBObject.FetchRow(
              string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}",
              TableName, modid, sql_date)
            );
            _newRow = (r == null);
            if (!_newRow)
            {
                data = r;
                _init(data);
            }
            else data = new Hashtable();
            // Starts an empty change set, so values Set by the constructor are no longer pending.
            // Store sets those columns again before writing.
            updatedData = new Hashtable();
            return data;
        }


        /// <summary>
        /// Set usage for a specific minute
        /// </summary>
        /// <param name="minute">the minute</param>
        /// <param name="usage">KWh or KWh/h or m3 or m3/h </param>
        /// <returns></returns>
        public bool Set(int minute, double usage)
        {
            // Rejects minutes that are not interval starts. With Interval 15, minute 20 returns
            // false. An Interval of 0 throws here.
            if (minute % Interval != 0) return false;
            Set(string.Format("Usage_{0:00}", minute), usage);
            return true;
        }

        public int Interval { get; set; }


        public bool Store()
        {
            // A new row is written even without changes, but an existing unchanged row is not.
            if (!HasPendingUpdate && !_newRow) return true;
            if (Interval == 0) throw new PWException("Interval is not set");
            double total = 0;
            int minute;
            // Sums only the columns present in data. With interval 30, Usage_00 = 1.2 and Usage_30
            // = 0.8 give a TotalUsage of 2.0.
            for (minute = 0; minute < 60; minute += Interval)
            {
                String strVal = string.Format("Usage_{0:00}", minute);
                if (data.ContainsKey(strVal))
                {
                    total += (double)data[strVal];
                }
            }
            Set("ModuleID", ModuleId);
            Set("ApplianceID", ApplianceId > 0 ? ApplianceId : 0);
            Set("Interval", Interval);
            Set("LogDate", LogDate);
            Set("TotalUsage", total);
            Set("ChangedDate", DateTime.Now);
            string q;
            if (_newRow)
            {
                q = PWDBObject.BuildInsert(TableName, updatedData, null);
                // Later Store calls on this object update the inserted row.
                _newRow = false;
            }
            else
            {
                q = PWDBObject.BuildUpdate(TableName, updatedData,
                  string.Format("[ModuleID]={0} AND [LogDate]={1}", ModuleId, PWDBObject.ToSQLDateTime(LogDate))
                );
            }
            PWDBObject.ExecuteQuery(q);
            return true;
        }

        #endregion



        /// <summary>
        /// Returns an empty list for no appliances or a start after the end. A single appliance is
        /// always queried.
        /// </summary>
        public static List<Hashtable> GetData(IList<PWAppliance> appls, DateTime startdate, DateTime enddate, int tarifftype, int interval)
        {
            List<Hashtable> result = new List<Hashtable>(0);
            if (appls == null || appls.Count == 0 || startdate.CompareTo(enddate) > 0) return result;
            StringBuilder sb = new StringBuilder(appls.Count * 2);
            if (appls.Count == 1)
            {
                sb.Append(appls[0].Id);
            }
            else
            {
                // With several appliances, "pwcentral" appliances and SkipInTotals appliances are
                // left out unless every appliance is of that kind. For example, a normal appliance
                // plus a pwcentral one queries only the normal one, while three pwcentral
                // appliances are all queried.
                bool allSkipInTotals = true;
                bool allCentral = true;
                foreach (PWAppliance a in appls)
                {
                    // allSkipInTotals stays true only when every appliance is SkipInTotals, and
                    // allCentral only when every one is "pwcentral".
                    if (allSkipInTotals && !a.SkipInTotals) allSkipInTotals = false;
                    if (allCentral && a.Type != "pwcentral") allCentral = false;
                    // Stops early once neither flag can still be true.
                    if (!(allSkipInTotals || allCentral)) break;
                }
                foreach (PWAppliance a in appls)
                {
                    if ((!allCentral) && a.Type == "pwcentral") continue;
                    if ((!allSkipInTotals) && a.SkipInTotals) continue;
                    sb.Append(',').Append(a.Id);
                }
                // Each id was written with a leading comma. If nothing was written, nothing
                // qualified and an empty list is returned.
                if (sb.Length > 1)
                {
                    sb.Remove(0, 1);
                }
                else
                {
                    return result;
                }
            }
            string filter = string.Format("{0} AND [ApplianceID] IN ({1})", PWDBObject.SQLBetweenDates("LogDate", startdate, enddate), sb.ToString());
            if (tarifftype > 0)
                filter += (string.Format(" AND [TariffType]={0}", tarifftype));
            sb = new StringBuilder();
            // Produces one rounded sum per interval start, named m0, m15, … for interval 15.
            // FormatDataPerInterval reads these names back.
            for (int i = 0; i < 60; i += interval)
                sb.Append(',').Append("SUM(ROUND([").AppendFormat("Usage_{0:00}", i).Append("],6)) AS m").Append(i);
            string q;
            // Grouping by hour and tariff index adds together the usage of all selected
            // appliances.
            q = string.Format(
              "SELECT [LogDate] AS ld, [TariffIndex] AS ti {0} FROM [{1}_{2}] WHERE {3} GROUP BY [LogDate],[TariffIndex] ORDER BY [LogDate], [TariffIndex]",
              sb.ToString(), _tablename, interval, filter
            );
            return PWDBObject.FetchList(q);
        }

        /// <summary>
        /// Expects rows from GetData, with "ld", "ti" and "m{minute}" columns, sorted by date.
        /// </summary>
        public static PWFormattedLogDataList FormatDataPerInterval(List<Hashtable> list, LogViewType vtype, LogDataType dtype, int interval)
        {
            PWFormattedLogDataList l = new PWFormattedLogDataList(dtype, list.Count);
            l.viewtype = vtype;

            DateTime minDate = DateTime.MaxValue;
            Dictionary<LogDataType, DateTime> lastDates = new Dictionary<LogDataType, DateTime>();

            List<LogDataType> dts = new List<LogDataType>(5);
            LogDataType dt;
            DateTime t;
            foreach (Hashtable row in list)
            {
                dt = (LogDataType)(int)row["ti"];
                if (!dts.Contains(dt)) dts.Add(dt);
                t = (DateTime)row["ld"];
                if (t < minDate)
                {
                    // Ends as midnight of the earliest row's day.
                    minDate = t.Date;
                }
            }
            foreach (LogDataType d in dts)
            {
                // Starting one hour before that midnight makes padding begin at 00:00. Example:
                // ELECTRICITY rows at 00:00 and 03:00 with interval 30 add empty entries for
                // 01:00, 01:30, 02:00 and 02:30 between them.
                lastDates[d] = minDate.AddHours(-1);
            }

            PWFormattedLogData item;
            DateTime date, basedate;
            foreach (Hashtable row in list)
            {
                date = (DateTime)row["ld"];
                dt = (LogDataType)(int)row["ti"];
                // find a previous date and fill in missed intervals
                basedate = lastDates[dt];
                while (basedate.AddHours(1) < date)
                {
                    basedate = basedate.AddHours(1);
                    for (int i = 0; i < 60; i += interval)
                    {
                        item = new PWFormattedLogData(dt);
                        item.date = basedate.AddMinutes(i);
                        item.index = i;
                        PWApplianceLog.AddToList(l, item);
                    }
                }
                lastDates[dt] = date;
                // The base tariff is looked up by the masked data group, and the peak tariff by
                // the full type with __TARIFF1 added.
                LogDataType logtype = dt & LogDataType.DATAGROUPMASK;
                PWTariff t_base = PWTariff.GetByDate(date, logtype);
                PWTariff t_peak = PWTariff.GetByDate(date, dt | LogDataType.__TARIFF1); // peak tarrif

                int trapHour, trapHourMax;
                // The peak window applies only when the tariff defines one and the date is a peak
                // date. Both bounds are inclusive: with hours 7 and 22, 07:00–22:59 is peak. With
                // -1, every hour fails Hour < -1 but passes Hour > -1, so all hours are base.
                if (t_base.LastPeakHour >= 0 && t_base.IsPeakDate(date))
                {
                    trapHour = t_base.FirstPeakHour;
                    trapHourMax = t_base.LastPeakHour;
                }
                else
                {
                    trapHour = trapHourMax = -1;
                }

                bool isBase = date.Hour < trapHour || date.Hour > trapHourMax;
                for (int i = 0; i < 60; i += interval)
                {
                    item = new PWFormattedLogData(dt);
                    item.date = date.AddMinutes(i);
                    item.index = i;
                    if (isBase)
                    {

                        // For base hours the value goes in the last argument, and for peak hours
                        // in the one before it.
                        PWApplianceLog.AddToData(l, t_base, t_peak, item, 0, (double)row["m" + i]);
                    }
                    else
                    {
                        PWApplianceLog.AddToData(l, t_base, t_peak, item, (double)row["m" + i], 0);
                    }
                    PWApplianceLog.AddToList(l, item);
                }
            }
            // Only ELECTRICITY gets tail padding. If the last row is at 21:00 with interval 30,
            // entries follow for 22:00, 22:30, 23:00 and 23:30.
            if (lastDates.ContainsKey(LogDataType.ELECTRICITY))
            {
                // fill in missing minutes at the end of day
                DateTime dmin = lastDates[LogDataType.ELECTRICITY];
                DateTime dmax = dmin.Date.AddDays(1);

                basedate = lastDates[LogDataType.ELECTRICITY].AddHours(1);
                while (basedate.Date < dmax.Date)
                {
                    item = new PWFormattedLogData(LogDataType.ELECTRICITY);
                    item.date = basedate;
                    item.index = basedate.Minute;
                    PWApplianceLog.AddToList(l, item);
                    basedate = basedate.AddMinutes(interval);
                }
            }
            return l;
        }

    }
}
