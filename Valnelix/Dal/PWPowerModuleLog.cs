using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Energy entries of power modules and meters (buffer table Module_Data_Buffer).
    /// </summary>
    public class PWPowerModuleLog : PWModuleLog
    {
        public class PowerLogEntry : LogEntry
        {
            public double usagekWh;
            public bool isProduction;
        }

        protected override string BufferTable
        {
            get { return "Module_Data_Buffer"; }
        }

        protected override void AddValues(Hashtable values, LogEntry e)
        {
            PowerLogEntry p = (PowerLogEntry)e;
            values["Usage"] = p.usagekWh;
            values["IsProduction"] = p.isProduction;
        }

        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> entries, bool store)
        {
            return ProcessEntries(mod, entries, store, 0);
        }

        /// <summary>Puts the energy of the valid entries into the appliance log of the module's
        /// appliance: an hour's kWh, or for shorter intervals the slot's kWh in the minute log and
        /// the hour's sum. Entries read again give the same result. The caller stores the entries.</summary>
        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> entries, bool store, UInt16 logaddress)
        {
            PWPowerModuleLog log = new PWPowerModuleLog();
            log.Module = mod;
            log.LogData = entries;
            PWAppliance appl = mod.Appliance;
            int interval = mod.LogInterval;
            if (interval <= 0) interval = 60;
            foreach (LogEntry e in entries)
            {
                PowerLogEntry p = e as PowerLogEntry;
                if (p == null || !p.valid) continue;
                mod.ProcessedEntriesCount++;
                if (appl == null) continue;
                double kwh = p.usagekWh;
                if (interval < 60)
                {
                    if (PWDataObject.GetColumnNames(string.Format("{0}_{1}", PWDataObject.GetTableName(typeof(PWMinuteLog)), interval)).Count == 0) PWMinuteLog.AlterTable(interval);
                    PWMinuteLog m = PWMinuteLog.Get(mod.Id, p.logDate, interval);
                    m.Set(p.logDate.Minute - p.logDate.Minute % interval, kwh);
                    m.Store();
                    kwh = (double)m.Row["TotalUsage"];
                }
                PWApplianceLog.SetHourUsage(appl, p.logDate, kwh, p.isProduction);
            }
            return log;
        }

        /// <summary>Entries of a member of a combined meter: the parent's slot gets the sum once
        /// every member has reported it.</summary>
        public static PWModuleLog ProcessCombinedEntries(PWModule mod, List<LogEntry> entries, bool store, UInt16 logaddress)
        {
            double total;
            foreach (LogEntry e in entries)
            {
                PowerLogEntry p = e as PowerLogEntry;
                if (p == null || !p.valid) continue;
                if (mod.ParentModule.SetComboLogEntry(p.logDate, mod, p.usagekWh, out total)) mod.ParentModule.TotalUsage += total;
            }
            return ProcessEntries(mod, entries, store, logaddress);
        }
    }
}
