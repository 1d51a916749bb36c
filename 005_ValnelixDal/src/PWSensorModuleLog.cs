using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Entries of sensor modules (buffer table Sensor_Data_Buffer): for sense modules temperature
    /// and humidity, which go into the sense log; for scan modules action and light level.
    /// </summary>
    public class PWSensorModuleLog : PWModuleLog
    {
        public class SensorLogEntry : LogEntry
        {
            public double valueA;
            public double valueB;
        }

        protected override string BufferTable
        {
            get { return "Sensor_Data_Buffer"; }
        }

        protected override void AddValues(Hashtable values, LogEntry e)
        {
            SensorLogEntry s = (SensorLogEntry)e;
            values["ValueA"] = s.valueA;
            values["ValueB"] = s.valueB;
        }

        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> entries, bool store, UInt16 logaddress)
        {
            PWSensorModuleLog log = new PWSensorModuleLog();
            log.Module = mod;
            log.LogData = entries;
            foreach (LogEntry e in entries)
            {
                SensorLogEntry s = e as SensorLogEntry;
                if (s == null || !s.valid) continue;
                mod.ProcessedEntriesCount++;
                if (mod.Type == PWModule.TYPE_SENSE && store)
                {
                    PWSenseLog.Get(mod, s.logDate, s.valueA, s.valueB).Store(mod);
                }
            }
            return log;
        }

        /// <summary>Scan periods (Scan_Log) are not made from the entries here: scan entries stay in
        /// the buffer table only.</summary>
        public static void ProcessIncompleteEntries(PWModule mod)
        {
        }
    }
}
