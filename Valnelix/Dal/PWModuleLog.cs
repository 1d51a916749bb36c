using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Log entries read from a module's flash. Processed entries are kept in the module's buffer
    /// table (LogAddress = index / 4), which PWModule.ClearLog and CleanupOldLogEntries empty.
    /// </summary>
    public abstract class PWModuleLog : IDisposable
    {
        /// <summary>Entries stored since the start.</summary>
        public static int ProcessedEntryCount;

        /// <summary>One entry: index = log address * 4 + position.</summary>
        public class LogEntry
        {
            public int index;
            public DateTime logDate;
            public bool valid;
            public bool nonexisting;
            public bool ignore;

            /// <summary>The address is not written yet by the module.</summary>
            public void SetNonexisting()
            {
                valid = false;
                nonexisting = true;
            }

            /// <summary>The entry is bad and stays out.</summary>
            public void SetIgnore()
            {
                valid = false;
                ignore = true;
            }
        }

        public PWModule Module;
        public List<LogEntry> LogData;
        public DateTime Processed;

        protected abstract string BufferTable { get; }

        protected abstract void AddValues(Hashtable values, LogEntry e);

        /// <summary>Writes the entries to the buffer table, replacing those of the same index.</summary>
        public void StoreProcessed()
        {
            foreach (LogEntry e in LogData)
            {
                if (e.nonexisting) continue;
                PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [LogIndex]={2}", BufferTable, Module.Id, e.index));
                Hashtable v = new Hashtable();
                v["ModuleID"] = Module.Id;
                v["LogAddress"] = e.index >> 2;
                v["LogIndex"] = e.index;
                v["LogDate"] = e.logDate;
                v["Valid"] = e.valid;
                v["ProcessedDate"] = Processed;
                AddValues(v, e);
                PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(BufferTable, v));
            }
        }

        private static string Buffer(PWModule mod)
        {
            return mod.Type == PWModule.TYPE_SENSE || mod.Type == PWModule.TYPE_SCAN ? "Sensor_Data_Buffer" : "Module_Data_Buffer";
        }

        /// <summary>Log intervals since the date (from the module's first sighting, up to the last
        /// whole one) that have no valid entry in the buffer.</summary>
        public static int GetMissingHistoryEntries(PWModule mod, DateTime date)
        {
            int interval = mod.GetLogInterval();
            if (interval <= 0) return 0;
            if (mod.FirstSeenDate > date) date = mod.FirstSeenDate;
            int expected = (int)(DateTime.Now.Subtract(date).TotalMinutes / interval) - 1;
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT COUNT(DISTINCT [LogDate]) AS [cnt] FROM [{0}] WHERE [ModuleID]={1} AND [Valid]=1 AND [LogDate]>={2}",
                Buffer(mod), mod.Id, PWDBObject.ToSQLDateTime(date)));
            int found = r == null ? 0 : (int)r["cnt"];
            return Math.Max(0, expected - found);
        }

        /// <summary>Processes the valid buffered entries since the date again (into the appliance
        /// log or the sense log).</summary>
        public static void ReprocessModule(PWModule mod, DateTime date)
        {
            List<LogEntry> entries = new List<LogEntry>();
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [Valid]=1 AND [LogDate]>={2} ORDER BY [LogIndex]",
                Buffer(mod), mod.Id, PWDBObject.ToSQLDateTime(date))))
            {
                LogEntry e = mod.CreateLogEntry();
                if (e == null) return;
                e.index = (int)r["LogIndex"];
                e.logDate = (DateTime)r["LogDate"];
                e.valid = true;
                PWPowerModuleLog.PowerLogEntry p = e as PWPowerModuleLog.PowerLogEntry;
                if (p != null)
                {
                    p.usagekWh = (double)r["Usage"];
                    p.isProduction = (bool)r["IsProduction"];
                }
                PWSensorModuleLog.SensorLogEntry s = e as PWSensorModuleLog.SensorLogEntry;
                if (s != null)
                {
                    s.valueA = (double)r["ValueA"];
                    s.valueB = (double)r["ValueB"];
                }
                entries.Add(e);
            }
            if (entries.Count == 0) return;
            if (entries[0] is PWPowerModuleLog.PowerLogEntry) PWPowerModuleLog.ProcessEntries(mod, entries, false);
            else PWSensorModuleLog.ProcessEntries(mod, entries, true, 0);
        }

        public void Dispose()
        {
            LogData = null;
            Module = null;
        }
    }
}
