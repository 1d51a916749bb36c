using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// The whole of the stored objects: their lists, and the export of the database to a file
    /// (every table with its rows, as XML) that can be imported whole into an empty database or
    /// merged into another one.
    /// </summary>
    public class PWValnelix
    {
        /// <summary>Progress of an export or import; returning false stops it.</summary>
        public delegate bool ProgressHandler(int length, int progress, int pct);

        public delegate void MessageHandler(string msg, params object[] args);

        /// <summary>How a merge treats objects that the database has already.</summary>
        public struct ImportSettings
        {
            /// <summary>A network with the same coordinator is not added again.</summary>
            public bool NetworksIgnoreDuplicates;
            /// <summary>With NetworksIgnoreDuplicates: its new modules still join the existing network.</summary>
            public bool NetworksMergeModules;
            /// <summary>A module with the same MAC address is not added again.</summary>
            public bool ModulesIgnoreDuplicates;
            /// <summary>Imported objects get new UUIDs instead of being matched by theirs.</summary>
            public bool IgnoreUuid;
            /// <summary>Appliances without a module are left out.</summary>
            public bool IgnoreAppliancelessModules;
            /// <summary>A room with the same name is taken for the imported one.</summary>
            public bool MergeDuplicateRooms;
            /// <summary>A group with the same name is taken for the imported one.</summary>
            public bool MergeDuplicateGroups;
            /// <summary>Put around the name of an added object whose name is in use.</summary>
            public string DuplicateNamePostfix;
            public string DuplicateNamePrefix;
        }

        #region lists
        public static Dictionary<string, PWType> ModuleTypes
        {
            get { return PWModule.TypeList; }
        }

        /// <summary>The appliance type of the key; the "unknown" type if there is none.</summary>
        public static PWType GetApplianceType(string key)
        {
            PWType t;
            if (key != null && PWAppliance.TypeList.TryGetValue(key, out t)) return t;
            // The fallback order is the key's type, then the stored "unknown" type, then a new one
            // that is not in TypeList.
            if (PWAppliance.TypeList.TryGetValue("unknown", out t)) return t;
            return new PWType("unknown", "{Unknown}", "unknown");
        }

        public static IList<PWAppliance> Appliances
        {
            get { return PWAppliance.List; }
        }

        public static IList<PWGroup> Groups
        {
            get { return PWGroup.List; }
        }

        public static IList<PWModule> Modules
        {
            get { return PWModule.List; }
        }

        public static IList<PWNetwork> Networks
        {
            get { return PWNetwork.List; }
        }

        public static IList<PWRoom> Rooms
        {
            get { return PWRoom.List; }
        }

        public static IList<PWSchedule> Schedules
        {
            get { return PWSchedule.List; }
        }

        public static IList<PWTariff> Tariffs
        {
            get { return PWTariff.List; }
        }

        public static IList<PWTrigger> Triggers
        {
            get { return PWTrigger.List; }
        }
        #endregion

        #region export
        private class Table
        {
            public string Name;
            public string Create;
            public List<Hashtable> Rows = new List<Hashtable>();
        }

        private static List<Table> ReadTables()
        {
            List<Table> tables = new List<Table>();
            // sqlite_master lists the tables, leaving out SQLite's own "sqlite…" tables. The
            // create statement is kept so an import can make a missing table.
            foreach (Hashtable r in PWDBObject.FetchList("SELECT [name],[sql] FROM [sqlite_master] WHERE [type]='table' AND [name] NOT LIKE 'sqlite%' ORDER BY [name]"))
            {
                Table t = new Table();
                t.Name = r["name"].ToString();
                t.Create = r["sql"].ToString();
                tables.Add(t);
            }
            return tables;
        }

        private static bool Progress(ProgressHandler progress, int length, int done)
        {
            // Without a handler, the work always goes on.
            if (progress == null) return true;
            // A percentage of the total. Example: 250 of 1000 gives 25. With no rows, it is 100.
            return progress(length, done, length > 0 ? done * 100 / length : 100);
        }

        /// <summary>Writes every table of the open database with its rows to the file.</summary>
        public static void FullExport(string file, ProgressHandler progress)
        {
            PWClassObject.FlushStorageCache("PWValnelix.FullExport");
            List<Table> tables = ReadTables();
            int length = 0, done = 0;
            // Rows are counted before writing, so progress can show a percentage.
            foreach (Table t in tables) length += CountRows(t.Name);
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            using (XmlWriter w = XmlWriter.Create(file, ws))
            {
                w.WriteStartElement("ValnelixExport");
                w.WriteAttributeString("Version", "1");
                w.WriteAttributeString("Date", PWDBObject.DateText(DateTime.Now));
                foreach (Table t in tables)
                {
                    w.WriteStartElement("Table");
                    w.WriteAttributeString("Name", t.Name);
                    w.WriteAttributeString("Create", t.Create);
                    ForEachRow(t.Name, row =>
                    {
                        w.WriteStartElement("Row");
                        foreach (DictionaryEntry e in row)
                        {
                            // Null columns are not written, so they are missing from the rows read
                            // back.
                            if (e.Value is DBNull || e.Value == null) continue;
                            w.WriteStartElement("C");
                            w.WriteAttributeString("n", (string)e.Key);
                            // The type code lets FromText restore the value's type instead of a
                            // string.
                            w.WriteAttributeString("t", TypeCode(e.Value));
                            w.WriteString(ToText(e.Value));
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                        // Progress is reported every 100 rows. A false answer throws, which ends
                        // the export inside the using, so the writer is closed.
                        if (++done % 100 == 0 && !Progress(progress, length, done)) throw new PWException("{Export cancelled}");
                    });
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            Progress(progress, length, length);
        }

        /// <summary>The export that a merge (Import) reads.</summary>
        public static void Export(string file, ProgressHandler progress)
        {
            FullExport(file, progress);
        }

        private static int CountRows(string table)
        {
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT COUNT(*) AS [cnt] FROM [{0}]", table));
            return r == null ? 0 : (int)r["cnt"];
        }

        private static void ForEachRow(string table, Action<Hashtable> action)
        {
            System.Data.IDataReader r = PWDBObject.ReadQuery(string.Format("SELECT * FROM [{0}]", table));
            // The reader is closed even when the action throws, as it does on cancel.
            try
            {
                Hashtable row;
                while ((row = PWDBObject.FetchRow(r)) != null) action(row);
            }
            finally
            {
                r.Close();
            }
        }

        private static string TypeCode(object v)
        {
            if (v is int) return "i";
            if (v is long) return "l";
            if (v is double) return "d";
            if (v is DateTime) return "t";
            if (v is bool) return "b";
            // Types not listed, strings among them, come back as strings.
            return "s";
        }

        private static string ToText(object v)
        {
            if (v is DateTime) return PWDBObject.DateText((DateTime)v);
            // "R" round-trips the double exactly. The invariant culture keeps the decimal point
            // the same on every locale.
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return v.ToString();
        }

        private static object FromText(string type, string text)
        {
            // The reverse of TypeCode and ToText. An unknown code gives the text.
            switch (type)
            {
                case "i": return int.Parse(text, CultureInfo.InvariantCulture);
                case "l": return long.Parse(text, CultureInfo.InvariantCulture);
                case "d": return double.Parse(text, CultureInfo.InvariantCulture);
                case "t": return PWDBObject.ParseDate(text);
                case "b": return bool.Parse(text);
                default: return text;
            }
        }

        private static List<Table> ReadFile(string file)
        {
            List<Table> tables = new List<Table>();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement te in doc.DocumentElement.SelectNodes("Table"))
            {
                Table t = new Table();
                t.Name = te.GetAttribute("Name");
                t.Create = te.GetAttribute("Create");
                foreach (XmlElement re in te.SelectNodes("Row"))
                {
                    Hashtable row = new Hashtable();
                    foreach (XmlElement ce in re.SelectNodes("C"))
                    {
                        row[ce.GetAttribute("n")] = FromText(ce.GetAttribute("t"), ce.InnerText);
                    }
                    t.Rows.Add(row);
                }
                tables.Add(t);
            }
            return tables;
        }
        #endregion

        #region import
        private static void CreateIfMissing(Table t)
        {
            // A table with no columns counts as missing and is made from the stored create
            // statement.
            if (PWDataObject.GetColumnNames(t.Name).Count == 0) PWDBObject.ExecuteQuery(t.Create);
        }

        /// <summary>Only the columns the table has.</summary>
        private static Hashtable Columns(string table, Hashtable row)
        {
            List<string> columns = PWDataObject.GetColumnNames(table);
            Hashtable v = new Hashtable();
            foreach (DictionaryEntry e in row)
            {
                // Columns the target table lacks are dropped, so a file with extra columns still
                // imports.
                if (columns.Contains((string)e.Key)) v[e.Key] = e.Value;
            }
            return v;
        }

        /// <summary>Replaces the contents of every table of the file (a database made from the
        /// template) with the rows of the file, ids kept.</summary>
        public static void FullImport(string file, ProgressHandler progress)
        {
            List<Table> tables = ReadFile(file);
            int length = 0, done = 0;
            foreach (Table t in tables) length += t.Rows.Count;
            // One transaction covers the deletes and inserts: a failure or cancel rolls all of
            // them back.
            PWDBObject.ExecuteQuery("BEGIN");
            try
            {
                foreach (Table t in tables)
                {
                    CreateIfMissing(t);
                    // Existing rows go first, then the file's rows are inserted with their own
                    // ids.
                    PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}]", t.Name));
                    foreach (Hashtable row in t.Rows)
                    {
                        PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(t.Name, Columns(t.Name, row)));
                        if (++done % 100 == 0 && !Progress(progress, length, done)) throw new PWException("{Import cancelled}");
                    }
                }
                PWDBObject.ExecuteQuery("COMMIT");
            }
            catch (Exception)
            {
                PWDBObject.ForceQuery("ROLLBACK");
                // The transaction is rolled back, and the exception is rethrown to the caller.
                throw;
            }
            // Caches are cleared only after a commit.
            PWClassObject.ClearCaches();
            Progress(progress, length, length);
        }

        // Object tables in the order a merge adds them, and the log tables with their id columns.
        private static readonly Type[] _mergeTypes = { typeof(PWNetwork), typeof(PWModule), typeof(PWGateway), typeof(PWRoom), typeof(PWGroup),
            typeof(PWAppliance), typeof(PWSchedule), typeof(PWScheduleItem), typeof(PWTrigger), typeof(PWTariff) };
        /// <summary>
        /// Parallel to _idTables: _idColumns[i] is mapped through map[_idTables[i]]. ImportLog
        /// relies on Module and Appliance being the first two.
        /// </summary>
        private static readonly string[] _idColumns = { "ModuleID", "ApplianceID", "RoomID" };
        private static readonly string[] _idTables = { "Module", "Appliance", "Room" };

        private static bool Alive(Hashtable row)
        {
            // The same rule as the SQL filter: alive when not deleted, or deleted before it was
            // created again. A row lacking either date counts as alive.
            return !(row["DeletedDate"] is DateTime) || !(row["CreatedDate"] is DateTime) || (DateTime)row["DeletedDate"] < (DateTime)row["CreatedDate"];
        }

        private static int FindAlive(string table, string column, object value)
        {
            if (value == null) return 0;
            // When several rows match, the lowest id wins. A null value finds nothing (0).
            List<int> ids = PWDBObject.FetchIntList(string.Format("SELECT [ID] FROM [{0}] WHERE [{1}]={2} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) ORDER BY [ID]",
                table, column, PWDBObject.ToSQLValue(value)));
            return ids.Count > 0 ? ids[0] : 0;
        }

        /// <summary>Adds the objects, links and logs of an export to the open database, following
        /// the settings for objects it has already. Ids are given anew; settings, types and texts of
        /// the database stay as they are.</summary>
        public static void Import(string file, ImportSettings settings, ProgressHandler progress, MessageHandler message)
        {
            List<Table> tables = ReadFile(file);
            Dictionary<string, Table> byName = new Dictionary<string, Table>();
            int length = 0, done = 0;
            foreach (Table t in tables)
            {
                byName[t.Name] = t;
                length += t.Rows.Count;
            }
            List<Hashtable> relations = byName.ContainsKey(Relation.TABLE) ? byName[Relation.TABLE].Rows : new List<Hashtable>();
            // old id -> new id per table; "added" holds the objects that were added, not matched
            Dictionary<string, Dictionary<int, int>> map = new Dictionary<string, Dictionary<int, int>>();
            Dictionary<string, HashSet<int>> added = new Dictionary<string, HashSet<int>>();
            HashSet<int> skippedNetworks = new HashSet<int>();

            PWDBObject.ExecuteQuery("BEGIN");
            try
            {
                // The order matters: networks come before modules and modules before appliances,
                // because later types read what earlier ones left in map and skippedNetworks.
                foreach (Type type in _mergeTypes)
                {
                    string name = PWDataObject.GetTableName(type);
                    // map and added get an entry for every type, even one the file lacks, so later
                    // lookups find an empty map.
                    Dictionary<int, int> m = map[name] = new Dictionary<int, int>();
                    HashSet<int> a = added[name] = new HashSet<int>();
                    Table t;
                    if (!byName.TryGetValue(name, out t)) continue;
                    int merged = 0;
                    foreach (Hashtable row in t.Rows)
                    {
                        // Every row counts toward progress, skipped ones too.
                        done++;
                        // Deleted rows are not imported and get no map entry, so their links and
                        // log rows are dropped.
                        if (!Alive(row)) continue;
                        int oldId = (int)row["ID"];
                        int existing = 0;
                        if (!settings.IgnoreUuid) existing = FindAlive(name, "UUID", row["UUID"]);
                        if (existing == 0 && type == typeof(PWNetwork))
                        {
                            string mc = CoordinatorMac(byName, relations, oldId);
                            PWNetwork n = mc == null ? null : PWNetwork.GetByAddress(mc);
                            // A network with the same coordinator MAC is reused only with
                            // NetworksIgnoreDuplicates. Without NetworksMergeModules, its modules
                            // are skipped below.
                            if (n != null && n.Id > 0 && settings.NetworksIgnoreDuplicates)
                            {
                                existing = n.Id;
                                if (!settings.NetworksMergeModules) skippedNetworks.Add(oldId);
                            }
                        }
                        if (existing == 0 && type == typeof(PWModule))
                        {
                            int network = Parent(relations, "Network", "Module", oldId);
                            if (network > 0 && skippedNetworks.Contains(network)) continue;
                            if (settings.ModulesIgnoreDuplicates) existing = FindAlive(name, "MACAddress", row["MACAddress"]);
                        }
                        if (existing == 0 && type == typeof(PWRoom) && settings.MergeDuplicateRooms) existing = FindAlive(name, "Name", row["Name"]);
                        if (existing == 0 && type == typeof(PWGroup) && settings.MergeDuplicateGroups) existing = FindAlive(name, "Name", row["Name"]);
                        // An appliance whose module has no map entry is left out: it has no
                        // module, the module was deleted, or the module was skipped.
                        if (existing == 0 && type == typeof(PWAppliance) && settings.IgnoreAppliancelessModules
                            && !map["Module"].ContainsKey(Parent(relations, "Module", "Appliance", oldId))) continue;
                        if (existing > 0)
                        {
                            // A matched object maps to the existing id but is not in `added`. Its
                            // links and logs come in only through an added partner.
                            m[oldId] = existing;
                            merged++;
                            continue;
                        }
                        Hashtable v = Columns(name, row);
                        // The database gives a new id, which is read back with last_insert_rowid
                        // on the same connection.
                        v.Remove("ID");
                        // 32 upper-case hex digits with no dashes.
                        if (settings.IgnoreUuid) v["UUID"] = Guid.NewGuid().ToString("N").ToUpper();
                        if (v.ContainsKey("ScheduleID") && v["ScheduleID"] is int)
                        {
                            int sid;
                            // A schedule id points to the new schedule. A schedule not imported
                            // gives 0.
                            v["ScheduleID"] = map["Schedule"].TryGetValue((int)v["ScheduleID"], out sid) ? sid : 0;
                        }
                        // An added object whose name belongs to a live object gets the prefix and
                        // postfix. An empty name is kept as it is.
                        if (v["Name"] is string && ((string)v["Name"]).Length > 0 && FindAlive(name, "Name", v["Name"]) > 0)
                        {
                            v["Name"] = (settings.DuplicateNamePrefix ?? "") + v["Name"] + (settings.DuplicateNamePostfix ?? "");
                        }
                        PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(name, v));
                        int id = (int)PWDBObject.FetchRow("SELECT last_insert_rowid() AS [id]")["id"];
                        m[oldId] = id;
                        a.Add(id);
                        if (done % 100 == 0 && !Progress(progress, length, done)) throw new PWException("{Import cancelled}");
                    }
                    if (message != null) message("{0}: {1} added, {2} already there", name, a.Count, merged);
                }
                // Links are added after all objects, so both ends can be mapped.
                ImportRelations(relations, map, added);
                foreach (Table t in tables)
                {
                    // Log tables are known by a LogDate or SwitchOnDate column together with a
                    // ModuleID or ApplianceID. Only the first row is looked at, and a column that
                    // was null there was not exported.
                    if (t.Rows.Count == 0 || !t.Rows[0].ContainsKey("LogDate") && !t.Rows[0].ContainsKey("SwitchOnDate")) continue;
                    if (!t.Rows[0].ContainsKey("ModuleID") && !t.Rows[0].ContainsKey("ApplianceID")) continue;
                    CreateIfMissing(t);
                    ImportLog(t, map, added);
                    done += t.Rows.Count;
                    // Progress is reported after each log table, so a cancel can come between
                    // tables.
                    if (!Progress(progress, length, done)) throw new PWException("{Import cancelled}");
                }
                PWDBObject.ExecuteQuery("COMMIT");
            }
            catch (Exception)
            {
                PWDBObject.ForceQuery("ROLLBACK");
                throw;
            }
            PWClassObject.ClearCaches();
            Progress(progress, length, length);
        }

        private static int Parent(List<Hashtable> relations, string parentType, string childType, int childId)
        {
            foreach (Hashtable r in relations)
            {
                // The first alive link wins. With none, the result is 0.
                if (Alive(r) && (string)r["ParentType"] == parentType && (string)r["ChildType"] == childType && (int)r["ChildID"] == childId) return (int)r["ParentID"];
            }
            return 0;
        }

        /// <summary>MAC address of the coordinator (module of type MC) of a network in the file.</summary>
        private static string CoordinatorMac(Dictionary<string, Table> tables, List<Hashtable> relations, int networkId)
        {
            Table modules;
            if (!tables.TryGetValue("Module", out modules)) return null;
            foreach (Hashtable r in relations)
            {
                if (!Alive(r) || (string)r["ParentType"] != "Network" || (string)r["ChildType"] != "Module" || (int)r["ParentID"] != networkId) continue;
                foreach (Hashtable m in modules.Rows)
                {
                    // The coordinator is the module of type PWModule.TYPE_MC. A Type that is not
                    // an int never matches.
                    if ((int)m["ID"] == (int)r["ChildID"] && m["Type"] is int && (int)m["Type"] == PWModule.TYPE_MC) return (string)m["MACAddress"];
                }
            }
            return null;
        }

        /// <summary>Links whose two ends are known, when one end was added and the link is new.</summary>
        private static void ImportRelations(List<Hashtable> relations, Dictionary<string, Dictionary<int, int>> map, Dictionary<string, HashSet<int>> added)
        {
            foreach (Hashtable r in relations)
            {
                string pt = (string)r["ParentType"], ct = (string)r["ChildType"];
                int parent, child;
                // A link is copied only when both of its types were merged.
                if (!map.ContainsKey(pt) || !map.ContainsKey(ct)) continue;
                if (!map[pt].TryGetValue((int)r["ParentID"], out parent) || !map[ct].TryGetValue((int)r["ChildID"], out child)) continue;
                // A link is copied only when at least one end was added. Links between two matched
                // objects are left as they are.
                if (!added[pt].Contains(parent) && !added[ct].Contains(child)) continue;
                // An alive link that the database has already is skipped. A deleted link is copied
                // as it is, without this check.
                if (Alive(r) && PWDBObject.FetchRow(string.Format("SELECT [ID] FROM [{0}] WHERE [ParentType]='{1}' AND [ParentID]={2} AND [ChildType]='{3}' AND [ChildID]={4} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])",
                    Relation.TABLE, pt, parent, ct, child)) != null) continue;
                Hashtable v = Columns(Relation.TABLE, r);
                v.Remove("ID");
                v["ParentID"] = parent;
                v["ChildID"] = child;
                PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(Relation.TABLE, v));
            }
        }

        /// <summary>Log rows of added objects, with their ids changed.</summary>
        private static void ImportLog(Table t, Dictionary<string, Dictionary<int, int>> map, Dictionary<string, HashSet<int>> added)
        {
            foreach (Hashtable row in t.Rows)
            {
                Hashtable v = Columns(t.Name, row);
                bool keep = false;
                for (int i = 0; i < _idColumns.Length; i++)
                {
                    // Ids that are missing, 0 or negative are left as they are.
                    if (!(v[_idColumns[i]] is int) || (int)v[_idColumns[i]] <= 0) continue;
                    int id;
                    if (map[_idTables[i]].TryGetValue((int)v[_idColumns[i]], out id))
                    {
                        v[_idColumns[i]] = id;
                        // Only an added module or appliance keeps the row, so logs of matched
                        // objects are not doubled. RoomID is mapped but does not keep a row by
                        // itself.
                        if (i < 2 && added[_idTables[i]].Contains(id)) keep = true;
                    }
                    else v[_idColumns[i]] = 0;
                }
                if (keep) PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(t.Name, v));
            }
        }
        #endregion
    }
}
