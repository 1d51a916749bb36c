using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Pulses counted by a pulse logger channel (table Pulse_Log), per module and log time; they
    /// are summed per interval into kWh (module parameter "pupk": pulses per kWh, 1000 when not set)
    /// and then no longer needed.
    /// </summary>
    public class PWPulseLog : PWDataObject
    {
        internal static PWPulseLog _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWPulseLog();
        }

        public int ModuleId;
        public DateTime LogDate;
        private bool _newRow;

        public PWPulseLog()
        {
        }

        private string Key
        {
            get { return string.Format("[ModuleID]={0} AND [LogDate]={1}", ModuleId, PWDBObject.ToSQLDateTime(LogDate)); }
        }

        /// <summary>The count of the module at the time; a new one when not stored yet.</summary>
        public static PWPulseLog Get(PWModule mod, DateTime date)
        {
            PWPulseLog l = new PWPulseLog();
            l.ModuleId = mod.Id;
            l.LogDate = date;
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE {1}", _tablename, l.Key));
            l._newRow = r == null;
            l.data = r ?? new Hashtable();
            l.updatedData = new Hashtable();
            return l;
        }

        public double PulseCount
        {
            get { return data["PulseCount"] is double ? (double)data["PulseCount"] : 0.0; }
            set { Set("PulseCount", value); }
        }

        public void Store()
        {
            Set("ModuleID", ModuleId);
            Set("LogDate", LogDate);
            Set("ChangedDate", DateTime.Now);
            PWDBObject.ExecuteQuery(_newRow ? PWDBObject.BuildInsert(_tablename, updatedData) : PWDBObject.BuildUpdate(_tablename, updatedData, Key));
            _newRow = false;
            updatedData = new Hashtable();
        }

        /// <summary>kWh per slot of interval minutes from the start of the first hour to the end of
        /// the last: ld (slot start), pl (kWh).</summary>
        public static List<Hashtable> GetData(PWModule mod, DateTime from, DateTime to, int interval)
        {
            double perkwh = mod.GetParameter("pupk", 1000);
            SortedDictionary<DateTime, double> slots = new SortedDictionary<DateTime, double>();
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT [LogDate],[PulseCount] FROM [{0}] WHERE [ModuleID]={1} AND {2}",
                _tablename, mod.Id, PWDBObject.SQLBetweenDateTimes("LogDate", from, to.AddMinutes(interval).AddSeconds(-1)))))
            {
                DateTime d = (DateTime)r["LogDate"];
                DateTime slot = d.Date.AddMinutes((int)d.TimeOfDay.TotalMinutes / interval * interval);
                double v;
                slots.TryGetValue(slot, out v);
                slots[slot] = v + (double)r["PulseCount"] / perkwh;
            }
            List<Hashtable> l = new List<Hashtable>(slots.Count);
            foreach (KeyValuePair<DateTime, double> p in slots)
            {
                Hashtable h = new Hashtable();
                h["ld"] = p.Key;
                h["pl"] = p.Value;
                l.Add(h);
            }
            return l;
        }

        /// <summary>Removes the counts of the module before the date.</summary>
        public static void CleanUp(PWModule mod, DateTime date)
        {
            PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]<{2}", _tablename, mod.Id, PWDBObject.ToSQLDateTime(date)));
        }
    }
}
