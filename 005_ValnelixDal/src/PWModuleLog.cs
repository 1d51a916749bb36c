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

        public void Dispose()
        {
            LogData = null;
            Module = null;
        }
    }
}
