using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// Occupation seen by scan (motion) modules (table Scan_Log): one row per period from switch-on
    /// to switch-off, with its minutes; a period without SwitchOffDate is still on (presumed).
    /// </summary>
    public class PWScanLog : PWDataObject
    {
        internal static PWScanLog _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            // Only the first call sets the table name and the instance.
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWScanLog();
        }

        public PWScanLog()
        {
        }

        #region storing
        /// <summary>A switch-on of the module at the date starts a period (once per date).</summary>
        public static void SwitchOn(PWModule mod, DateTime date)
        {
            // ModuleID with SwitchOnDate keys a period: a second switch-on at the same date is
            // ignored, and SwitchOff uses the same pair to find its row.
            if (PWDBObject.FetchRow(string.Format("SELECT [ModuleID] FROM [{0}] WHERE [ModuleID]={1} AND [SwitchOnDate]={2}",
                _tablename, mod.Id, PWDBObject.ToSQLDateTime(date))) != null) return;
            Hashtable v = new Hashtable();
            v["ModuleID"] = mod.Id;
            // The room is stored with the period, so reports by room use the room the module had
            // at switch-on.
            v["RoomID"] = mod.RoomId;
            v["SwitchOnDate"] = date;
            // Stays 0 while the period is open. SwitchOff fills it.
            v["Minutes"] = 0;
            v["ChangedDate"] = DateTime.Now;
            PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(_tablename, v));
        }

        /// <summary>A switch-off ends the module's last open period that started before it.</summary>
        public static bool SwitchOff(PWModule mod, DateTime date)
        {
            // Newest first, so the first row is the latest open period that started at or before
            // the switch-off. With none, nothing is written and the result is false.
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT [SwitchOnDate] FROM [{0}] WHERE [ModuleID]={1} AND [SwitchOffDate] IS NULL AND [SwitchOnDate]<={2} ORDER BY [SwitchOnDate] DESC",
                _tablename, mod.Id, PWDBObject.ToSQLDateTime(date)));
            if (r == null) return false;
            DateTime on = (DateTime)r["SwitchOnDate"];
            Hashtable v = new Hashtable();
            v["SwitchOffDate"] = date;
            // Example: on 10:00:00, off 11:29:40 gives 89.67, stored as 90. Math.Round rounds
            // halves to even.
            v["Minutes"] = (int)Math.Round(date.Subtract(on).TotalMinutes);
            v["ChangedDate"] = DateTime.Now;
            PWDBObject.ExecuteQuery(PWDBObject.BuildUpdate(_tablename, v, string.Format("[ModuleID]={0} AND [SwitchOnDate]={1}", mod.Id, PWDBObject.ToSQLDateTime(on))));
            return true;
        }
        #endregion

        #region reading
        private static string Ids<T>(IList<T> objs) where T : PWClassObject
        {
            StringBuilder sb = new StringBuilder();
            foreach (T o in objs) sb.Append(',').Append(o.Id);
            // An empty list gives "0", so the IN clause stays valid.
            return sb.Length > 0 ? sb.ToString(1, sb.Length - 1) : "0";
        }

        private static List<Hashtable> GetOnOffData(string column, string ids, DateTime from, DateTime to, bool byRoom)
        {
            // Overlap test: a period counts when it starts before midnight after `to` and is still
            // open or ends at or after `from`. For from = to = one day, that means starting before
            // the next midnight and ending at or after `from`.
            string q = string.Format("SELECT [ModuleID],[RoomID],[SwitchOnDate] AS [on],[SwitchOffDate] AS [off],[Minutes] AS [min] FROM [{0}] WHERE [{1}] IN ({2}) AND [SwitchOnDate]<{3} AND ([SwitchOffDate] IS NULL OR [SwitchOffDate]>={4}) ORDER BY [SwitchOnDate]",
                _tablename, column, ids, PWDBObject.ToSQLDate(to.Date.AddDays(1)), PWDBObject.ToSQLDate(from));
            List<Hashtable> l = PWDBObject.FetchList(q);
            foreach (Hashtable r in l)
            {
                PWClassObject o = byRoom ? (PWClassObject)PWRoom.Get((int)r["RoomID"]) : PWModule.Get((int)r["ModuleID"]);
                // Each row gets a "name": the room's when byRoom is set, otherwise the module's.
                // FormatOnOffData groups by it.
                r["name"] = o.Name;
            }
            return l;
        }

        /// <summary>The periods of the scan modules that overlap the days: name (of the module),
        /// on, off (DBNull while on), min.</summary>
        public static List<Hashtable> GetOnOffData(IList<PWModule> scans, DateTime from, DateTime to)
        {
            return GetOnOffData("ModuleID", Ids(scans), from, to, false);
        }

        /// <summary>As for modules, by room (name of the room).</summary>
        public static List<Hashtable> GetOnOffData(IList<PWRoom> rooms, DateTime from, DateTime to)
        {
            return GetOnOffData("RoomID", Ids(rooms), from, to, true);
        }

        /// <summary>The periods by name; a period still on runs until now (special 1, presumed on).</summary>
        public static PWFormattedOnOffDataList FormatOnOffData(List<Hashtable> list, DateTime from, DateTime to, PWEnum.LogPeriodType interval, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            PWFormattedOnOffDataList l = new PWFormattedOnOffDataList(interval, vtype, dtype);
            foreach (Hashtable r in list)
            {
                PWFormattedOnOffData d = new PWFormattedOnOffData(dtype);
                d.ondate = (DateTime)r["on"];
                if (r["off"] is DateTime)
                {
                    d.offdate = (DateTime)r["off"];
                }
                else
                {
                    // An open period is shown as running until now. special 1 marks it as presumed
                    // on.
                    d.offdate = DateTime.Now;
                    d.special = 1;
                }
                d.minutes = (int)Math.Round(d.offdate.Subtract(d.ondate).TotalMinutes);
                string name = r["name"].ToString();
                List<PWFormattedOnOffData> items;
                if (!l.list.TryGetValue(name, out items)) items = l.list[name] = new List<PWFormattedOnOffData>();
                // The position of the period within the list of its name.
                d.index = items.Count;
                items.Add(d);
                l.datacount++;
                l.totalminutes += d.minutes;
                if (d.ondate < l.firstdate) l.firstdate = d.ondate;
                if (d.offdate > l.lastdate) l.lastdate = d.offdate;
            }
            return l;
        }

        private static List<Hashtable> MinutesPerInterval(List<Hashtable> periods, DateTime from, DateTime to, int interval)
        {
            // Slots run from midnight of `from` to midnight after `to`, cut at now so no future
            // slots are made. The last slot can start before now and end after it.
            DateTime start = from.Date, end = to.Date.AddDays(1);
            if (end > DateTime.Now) end = DateTime.Now;
            List<Hashtable> l = new List<Hashtable>();
            // interval must be above 0. With 0 the slot never advances.
            for (DateTime slot = start; slot < end; slot = slot.AddMinutes(interval))
            {
                DateTime slotend = slot.AddMinutes(interval);
                double minutes = 0;
                foreach (Hashtable r in periods)
                {
                    DateTime on = (DateTime)r["on"];
                    // An open period counts up to now.
                    DateTime off = r["off"] is DateTime ? (DateTime)r["off"] : DateTime.Now;
                    // The period is clipped to the slot. Example: slot 10:00–10:15 and period
                    // 10:05–10:40 give 10 minutes.
                    DateTime a = on > slot ? on : slot, b = off < slotend ? off : slotend;
                    if (b > a) minutes += b.Subtract(a).TotalMinutes;
                }
                Hashtable h = new Hashtable();
                h["ld"] = slot;
                // Periods can overlap, for example two modules in one room, so the sum is capped
                // at the slot length. Two modules on for a whole 15-minute slot give 30, stored as
                // 15.
                h["min"] = (int)Math.Round(Math.Min(minutes, interval));
                l.Add(h);
            }
            return l;
        }

        /// <summary>Minutes with occupation per slot of interval minutes: ld, min.</summary>
        public static List<Hashtable> GetMinutesData(IList<PWModule> scans, DateTime from, DateTime to, int interval)
        {
            return MinutesPerInterval(GetOnOffData(scans, from, to), from, to, interval);
        }

        public static List<Hashtable> GetMinutesData(IList<PWRoom> rooms, DateTime from, DateTime to, int interval)
        {
            return MinutesPerInterval(GetOnOffData(rooms, from, to), from, to, interval);
        }

        private static void Add(PWFormattedMinutesDataList l, PWFormattedMinutesData d, double length)
        {
            // The percentage of the period's length. Example: 45 minutes in an hour gives 75. A
            // length of 0 gives 0.
            d.occupation = length > 0 ? d.minutes * 100.0 / length : 0;
            if (l.list.Count == 0 || d.occupation < l.minvalue) l.minvalue = d.occupation;
            if (l.list.Count == 0 || d.occupation > l.maxvalue) l.maxvalue = d.occupation;
            if (l.list.Count == 0) l.firstdate = d.logdate;
            l.lastdate = d.logdate;
            l.list.Add(d);
            // Running mean over the entries so far. Example: 50, then 100, gives 50 + (100 − 50) /
            // 2 = 75.
            l.avgvalue += (d.occupation - l.avgvalue) / l.list.Count;
        }

        /// <summary>The slots of GetMinutesData summed per period (hour, day, week from Monday,
        /// month or year), with the occupation in percent of the period.</summary>
        public static PWFormattedMinutesDataList FormatMinutesData(List<Hashtable> list, DateTime from, DateTime to, PWEnum.LogPeriodType period, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
        {
            PWFormattedMinutesDataList l = new PWFormattedMinutesDataList(dtype, list.Count);
            l.viewtype = vtype;
            l.resolution = period;
            PWFormattedMinutesData d = null;
            DateTime end = DateTime.MinValue;
            foreach (Hashtable r in list)
            {
                DateTime ld = (DateTime)r["ld"];
                // The slots must come in time order, as MinutesPerInterval makes them. A slot at
                // or past the current end starts a new period.
                if (d == null || ld >= end)
                {
                    // The length is the whole period, not just its slots. A day seen only up to
                    // now therefore shows a lower percentage.
                    if (d != null) Add(l, d, end.Subtract(d.logdate).TotalMinutes);
                    d = new PWFormattedMinutesData(dtype);
                    d.logdate = Start(ld, period);
                    // For weeks, the index is year × 100 + week number, e.g. week 5 of year Y
                    // gives Y × 100 + 5. For any other period, it is the hour of the start.
                    d.index = period == PWEnum.LogPeriodType.Week ? d.logdate.Year * 100 + PWFormat.WeekNumber(d.logdate) : d.logdate.Hour;
                    // Any period other than Month or Year is read as its number of minutes.
                    end = period == PWEnum.LogPeriodType.Month ? d.logdate.AddMonths(1)
                        : period == PWEnum.LogPeriodType.Year ? d.logdate.AddYears(1) : d.logdate.AddMinutes((int)period);
                }
                d.minutes += (int)r["min"];
            }
            if (d != null) Add(l, d, end.Subtract(d.logdate).TotalMinutes);
            return l;
        }

        /// <summary>As FormatMinutesData for periods of interval minutes.</summary>
        public static PWFormattedMinutesDataList FormatPercentageDataPerInterval(List<Hashtable> list, DateTime from, DateTime to, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
        {
            // The interval is cast to a period, so Start and the end step treat it as a length in
            // minutes.
            return FormatMinutesData(list, from, to, (PWEnum.LogPeriodType)interval, vtype, dtype);
        }

        private static DateTime Start(DateTime d, PWEnum.LogPeriodType period)
        {
            switch (period)
            {
                case PWEnum.LogPeriodType.Week:
                    // Weeks start on Monday. Sunday (0) steps back (0 + 6) % 7 = 6 days, and
                    // Monday (1) steps back 0.
                    return d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));
                case PWEnum.LogPeriodType.Month:
                    return new DateTime(d.Year, d.Month, 1);
                case PWEnum.LogPeriodType.Year:
                    return new DateTime(d.Year, 1, 1);
                default:
                    // A length that is 0 or below is taken as 60. Times round down to a multiple:
                    // 10:47 with 15 gives 10:45.
                    int minutes = (int)period <= 0 ? 60 : (int)period;
                    return d.Date.AddMinutes((int)d.TimeOfDay.TotalMinutes / minutes * minutes);
            }
        }
        #endregion
    }
}
