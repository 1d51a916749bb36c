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

        /// <summary>Takes the valid entries of a module; the caller stores them.</summary>
        public static PWModuleLog ProcessEntries(PWModule mod, List<LogEntry> entries, bool store, UInt16 logaddress)
        {
            PWPowerModuleLog log = new PWPowerModuleLog();
            log.Module = mod;
            log.LogData = entries;
            foreach (LogEntry e in entries)
            {
                if (e.valid) mod.ProcessedEntriesCount++;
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
