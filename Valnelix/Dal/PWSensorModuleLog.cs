using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Entries of sensor modules (buffer table Sensor_Data_Buffer): for sense modules temperature
    /// and humidity, which go into the sense log; for scan modules action and light level, which
    /// make the periods of the scan log.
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
                else if (mod.Type == PWModule.TYPE_SCAN && store)
                {
                    // the logged action: 0 switched off, else switched on
                    if (s.valueA != 0) PWScanLog.SwitchOn(mod, s.logDate);
                    else PWScanLog.SwitchOff(mod, s.logDate);
                }
            }
            return log;
        }

        /// <summary>Ends the module's periods still on with the first switch-off buffered after
        /// their start (an off entry read before its on entry).</summary>
        public static void ProcessIncompleteEntries(PWModule mod)
        {
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT [SwitchOnDate] FROM [Scan_Log] WHERE [ModuleID]={0} AND [SwitchOffDate] IS NULL ORDER BY [SwitchOnDate]", mod.Id)))
            {
                Hashtable off = PWDBObject.FetchRow(string.Format("SELECT [LogDate] FROM [Sensor_Data_Buffer] WHERE [ModuleID]={0} AND [Valid]=1 AND [ValueA]=0 AND [LogDate]>{1} ORDER BY [LogDate]",
                    mod.Id, PWDBObject.ToSQLDateTime((DateTime)r["SwitchOnDate"])));
                if (off != null) PWScanLog.SwitchOff(mod, (DateTime)off["LogDate"]);
            }
        }
    }
}
