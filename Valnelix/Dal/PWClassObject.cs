using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// An object stored as one row of its class's table, with the columns ID, UUID, Name,
    /// CreatedDate, DeletedDate, ChangedDate, Status and Parameters. Objects are cached per type and
    /// id, so one id is one instance. Deleting sets DeletedDate (the row stays for the history);
    /// links to other objects are kept by Relation. Parameters are 4-character keys stored in the
    /// Parameters column.
    /// </summary>
    public class PWClassObject : PWDataObject
    {
        private const string ALIVE = "([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])";

        /// <summary>The language column that translations read.</summary>
        public static string _language = "en";

        public static Dictionary<Type, Dictionary<int, PWClassObject>> _objectCacheLists = new Dictionary<Type, Dictionary<int, PWClassObject>>();

        /// <summary>Store writes at once in any case; kept for the programs that switch it.</summary>
        public static bool DisableLazyWrite;

        public delegate void ObjectUpdateHandler(PWClassObject obj);
        private static Dictionary<Type, ObjectUpdateHandler> _updateHandlers = new Dictionary<Type, ObjectUpdateHandler>();

        public delegate void CacheClearedHandler();
        public static event CacheClearedHandler OnCacheCleared;

        private static List<Type> _noAutoId = new List<Type>();

        /// <summary>Whatever a script keeps with the object while the program runs.</summary>
        public object RunTimeObject;

        /// <summary>Changed since the update thread last looked (set by CallUpdateHandler).</summary>
        public bool IsUpdated { get; set; }

        /// <summary>The last change was of the runtime status only.</summary>
        public bool IsStatusUpdate { get; private set; }

        /// <summary>No longer the object of its row (removed, or the database was closed).</summary>
        public bool Invalidated { get; private set; }

        #region constructors
        public PWClassObject()
        {
        }

        /// <summary>Loads the row; id 0 or an unknown id gives a new object with default values.</summary>
        public PWClassObject(int id)
        {
            if (id > 0) Load(id);
            if (ID == 0)
            {
                data = new Hashtable();
                updatedData = new Hashtable();
                data["ID"] = 0;
                Set("UUID", Guid.NewGuid().ToString("N").ToUpper());
                Set("Name", "");
                Set("CreatedDate", DateTime.Now);
                Set("Status", 0);
            }
        }

        public PWClassObject(Hashtable row)
            : base(row)
        {
        }

        private bool Load(int id)
        {
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ID]={1}", TableName, id));
            if (r == null) return false;
            data = r;
            updatedData = new Hashtable();
            return true;
        }
        #endregion

        #region columns
        public object this[string column]
        {
            get { return data[column]; }
            set { Set(column, value); }
        }

        public int ID
        {
            get
            {
                object o = data["ID"];
                return o is int ? (int)o : 0;
            }
            set { data["ID"] = value; }
        }

        public int Id
        {
            get { return ID; }
        }

        public string UUId
        {
            get { return Text("UUID"); }
        }

        public virtual string Name
        {
            get { return Text("Name"); }
            set { this["Name"] = value; }
        }

        public DateTime CreatedDate
        {
            get { return Date("CreatedDate"); }
            set { this["CreatedDate"] = value; }
        }

        /// <summary>NULLDATE when not deleted.</summary>
        public DateTime DeletedDate
        {
            get { return Date("DeletedDate"); }
        }

        public bool IsDeleted
        {
            get { return data["DeletedDate"] is DateTime && DeletedDate >= CreatedDate; }
        }

        public int Status
        {
            get
            {
                object o = data["Status"];
                return o is int ? (int)o : 0;
            }
            set { this["Status"] = value; }
        }

        public virtual string ImageName
        {
            get { return TableName.ToLower(); }
        }

        public virtual string TypeName
        {
            get { return Text("Type"); }
        }

        private string Text(string column)
        {
            object o = data[column];
            return o == null ? "" : o.ToString();
        }

        private DateTime Date(string column)
        {
            object o = data[column];
            return o is DateTime ? (DateTime)o : Constant.NULLDATE;
        }
        #endregion

        #region store and delete
        public virtual bool ClearList()
        {
            return false;
        }

        /// <summary>Reads the row again; changes not stored yet are kept.</summary>
        public virtual bool Refresh()
        {
            if (ID <= 0) return false;
            Hashtable pending = updatedData;
            if (!Load(ID)) return false;
            foreach (DictionaryEntry e in pending) Set((string)e.Key, e.Value);
            return true;
        }

        public virtual int Store()
        {
            return Store(null);
        }

        /// <summary>Writes the changes (and the values of row, when given); a new object gets its
        /// id here. Returns the id.</summary>
        public virtual int Store(Hashtable row)
        {
            if (row != null)
            {
                foreach (DictionaryEntry e in row)
                {
                    if ((string)e.Key != "ID") Set((string)e.Key, e.Value);
                }
            }
            List<string> columns = GetColumnNames(TableName);
            Hashtable values = new Hashtable();
            foreach (DictionaryEntry e in (ID > 0 ? updatedData : data))
            {
                if (columns.Contains((string)e.Key) && (string)e.Key != "ID") values[e.Key] = e.Value;
            }
            if (ID > 0)
            {
                if (values.Count == 0) return ID;
                values["ChangedDate"] = DateTime.Now;
                PWDBObject.ExecuteQuery(PWDBObject.BuildUpdate(TableName, values, "[ID]=" + ID));
                data["ChangedDate"] = values["ChangedDate"];
                updatedData = new Hashtable();
            }
            else
            {
                values["ChangedDate"] = DateTime.Now;
                if (_noAutoId.Contains(GetType()))
                {
                    Hashtable m = PWDBObject.FetchRow(string.Format("SELECT MAX([ID]) AS [m] FROM [{0}]", TableName));
                    values["ID"] = (m == null || !(m["m"] is int) ? 0 : (int)m["m"]) + 1;
                }
                int id;
                lock (_objectCacheLists)
                {
                    PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(TableName, values));
                    id = values.ContainsKey("ID") ? (int)values["ID"] : (int)PWDBObject.FetchRow("SELECT last_insert_rowid() AS [id]")["id"];
                }
                // Read back, so the object holds every column with the type the database gives.
                updatedData = new Hashtable();
                Load(id);
                Cache(GetType())[id] = this;
                ClearList();
            }
            CallUpdateHandler();
            return ID;
        }

        /// <summary>Writes the changes now.</summary>
        public void Flush()
        {
            Store();
        }

        public virtual void Delete()
        {
            Delete(false);
        }

        /// <summary>Marks the object deleted and ends its links; with deleteChilds its children
        /// are deleted too.</summary>
        public virtual void Delete(bool deleteChilds)
        {
            if (ID <= 0) return;
            if (deleteChilds) DeleteAllChilds();
            Relation.RemoveAll(GetType(), ID);
            this["DeletedDate"] = DateTime.Now;
            Store();
            ClearList();
        }

        /// <summary>Removes the row and its links from the database.</summary>
        public virtual void HardDelete(bool deleteChilds)
        {
            if (ID <= 0) return;
            if (deleteChilds) DeleteAllChilds();
            Relation.DeleteAll(GetType(), ID);
            PWDBObject.ExecuteQuery(string.Format("DELETE FROM [{0}] WHERE [ID]={1}", TableName, ID));
            Cache(GetType()).Remove(ID);
            Invalidated = true;
            ClearList();
            CallUpdateHandler();
        }

        private void DeleteAllChilds()
        {
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT DISTINCT [ChildType] FROM [{0}] WHERE [ParentType]='{1}' AND [ParentID]={2} AND {3}",
                Relation.TABLE, TableName, ID, ALIVE)))
            {
                Type t = TypeOfTable(r["ChildType"].ToString());
                if (t != null) DeleteChilds(t);
            }
        }

        public static void DoNotUsetAutoId(Type t)
        {
            if (!_noAutoId.Contains(t)) _noAutoId.Add(t);
        }
        #endregion

        #region lookup
        private static Dictionary<int, PWClassObject> Cache(Type t)
        {
            lock (_objectCacheLists)
            {
                Dictionary<int, PWClassObject> c;
                if (!_objectCacheLists.TryGetValue(t, out c)) c = _objectCacheLists[t] = new Dictionary<int, PWClassObject>();
                return c;
            }
        }

        private static Type TypeOfTable(string table)
        {
            foreach (Type t in typeof(PWClassObject).Assembly.GetTypes())
            {
                if (t.Namespace == "Valnelix.Dal" && t.IsSubclassOf(typeof(PWClassObject)) && GetTableName(t) == table) return t;
            }
            return null;
        }

        /// <summary>Never null: an unknown id gives a new object (Id 0).</summary>
        public static PWClassObject Get(Type t, int id)
        {
            if (id <= 0) return (PWClassObject)Activator.CreateInstance(t, new object[] { 0 });
            Dictionary<int, PWClassObject> c = Cache(t);
            lock (c)
            {
                PWClassObject o;
                if (c.TryGetValue(id, out o)) return o;
                o = (PWClassObject)Activator.CreateInstance(t, new object[] { id });
                if (o.ID > 0) c[id] = o;
                return o;
            }
        }

        /// <summary>The living object whose column has the value, or a new object (Id 0).</summary>
        public static PWClassObject Get(Type t, string column, string value)
        {
            List<int> ids = PWDBObject.FetchIntList(string.Format("SELECT [ID] FROM [{0}] WHERE [{1}]='{2}' AND {3} ORDER BY [ID]",
                GetTableName(t), column, PWDBObject.Escape(value ?? ""), ALIVE));
            return Get(t, ids.Count > 0 ? ids[0] : 0);
        }

        /// <summary>The living object with the UUID, or a new object (Id 0) that gets the UUID, so
        /// that storing it makes the object the UUID names (SmileP1Thread's meter modules).</summary>
        public static PWClassObject GetByUuid(Type t, string uuid)
        {
            PWClassObject o = Get(t, "UUID", uuid);
            if (o.Id <= 0 && !string.IsNullOrEmpty(uuid)) o["UUID"] = uuid;
            return o;
        }

        public static PWClassObject FindByUuid(Type t, string uuid)
        {
            PWClassObject o = GetByUuid(t, uuid);
            return o.Id > 0 ? o : null;
        }

        public static PWClassObject GetByName(Type t, string name)
        {
            return Get(t, "Name", name);
        }

        /// <summary>The object as it was at the date: the row holds no history, the links
        /// (GetRelatedIds with a date) do.</summary>
        public static PWClassObject GetFromHistory(Type t, int id, DateTime date)
        {
            return Get(t, id);
        }

        public static PWClassObject GetFromHistory(Type t, int id, DateTime firstdate, DateTime lastdate)
        {
            return Get(t, id);
        }

        /// <summary>The name, or when a living object of the type has it already, the name with
        /// the next free number: "Lamp", "Lamp 2", "Lamp 3"...</summary>
        public static string FindNextName(Type t, string name)
        {
            string table = GetTableName(t);
            string q = "SELECT [ID] FROM [{0}] WHERE [Name]='{1}' AND " + ALIVE;
            if (PWDBObject.FetchIntList(string.Format(q, table, PWDBObject.Escape(name))).Count == 0) return name;
            string basename = System.Text.RegularExpressions.Regex.Replace(name, @" \d+$", "");
            for (int i = 2; ; i++)
            {
                string n = basename + " " + i;
                if (PWDBObject.FetchIntList(string.Format(q, table, PWDBObject.Escape(n))).Count == 0) return n;
            }
        }

        public string FindNextName(string name)
        {
            return FindNextName(GetType(), name);
        }

        /// <summary>The parts of a name like "Floor 1/Kitchen", for names shown as a tree.</summary>
        public static IList<string> SplitName(string name)
        {
            List<string> l = new List<string>();
            foreach (string s in (name ?? "").Split('/', '\\'))
            {
                if (s.Trim().Length > 0) l.Add(s.Trim());
            }
            if (l.Count == 0) l.Add(name ?? "");
            return l;
        }

        public List<int> FetchIds(string where, string order, int limit)
        {
            return PWDBObject.FetchIntList(Select("[ID]", where, order, limit));
        }

        public List<Hashtable> FetchList(string where, string order, int limit)
        {
            return FetchList("*", where, order, limit);
        }

        public List<Hashtable> FetchList(string columns, string where, string order, int limit)
        {
            return PWDBObject.FetchList(Select(columns, where, order, limit));
        }

        public object FetchListOpen(string where, string order, int limit)
        {
            return PWDBObject.ReadQuery(Select("*", where, order, limit));
        }

        public Hashtable FetchListRow(object reader)
        {
            return PWDBObject.FetchRow((System.Data.IDataReader)reader);
        }

        public void FetchListClose(object reader)
        {
            ((System.Data.IDataReader)reader).Close();
        }

        private string Select(string columns, string where, string order, int limit)
        {
            return string.Format("SELECT {0} FROM [{1}]{2}{3}{4}", columns ?? "*", TableName,
                string.IsNullOrEmpty(where) ? "" : " WHERE " + where,
                string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order,
                limit > 0 ? " LIMIT " + limit : "");
        }

        /// <summary>The types of this class from the table Type (column Class = the class's table).</summary>
        public Dictionary<string, PWType> GetTypeList()
        {
            Dictionary<string, PWType> d = new Dictionary<string, PWType>();
            foreach (Hashtable r in PWDBObject.FetchList(string.Format("SELECT * FROM [{0}] WHERE [Class]='{1}' ORDER BY [ID]",
                GetTableName(typeof(PWType)), TableName)))
            {
                d[r["Code"].ToString()] = new PWType(r);
            }
            return d;
        }

        public static IList<PWItem> GetTypeIList(PWClassObject root, Dictionary<string, PWType> types)
        {
            List<PWItem> l = new List<PWItem>(types.Values);
            l.Sort();
            return l;
        }
        #endregion

        #region parameters
        private Dictionary<string, string> ReadParameters()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            string s = Text("Parameters");
            foreach (string p in s.Split('&'))
            {
                int i = p.IndexOf('=');
                if (i > 0) d[p.Substring(0, i)] = Uri.UnescapeDataString(p.Substring(i + 1));
            }
            return d;
        }

        private void WriteParameters(Dictionary<string, string> d)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> p in d)
            {
                sb.Append('&').Append(p.Key).Append('=').Append(Uri.EscapeDataString(p.Value));
            }
            this["Parameters"] = sb.Length > 0 ? sb.ToString(1, sb.Length - 1) : "";
        }

        private bool TryParameter(string key, out string value)
        {
            return ReadParameters().TryGetValue(key, out value);
        }

        public string GetParameter(string key, string def)
        {
            string v;
            return TryParameter(key, out v) ? v : def;
        }

        public bool GetParameter(string key, bool def)
        {
            string v;
            bool b;
            return TryParameter(key, out v) && bool.TryParse(v, out b) ? b : def;
        }

        public int GetParameter(string key, int def)
        {
            string v;
            int i;
            return TryParameter(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
        }

        public DateTime GetParameter(string key, DateTime def)
        {
            string v;
            DateTime d;
            return TryParameter(key, out v) && DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : def;
        }

        public void SetParameter(string key, object value)
        {
            Dictionary<string, string> d = ReadParameters();
            string s;
            if (value is DateTime) s = PWDBObject.DateText((DateTime)value);
            else if (value is IFormattable) s = ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            else s = value == null ? "" : value.ToString();
            string old;
            if (d.TryGetValue(key, out old) && old == s) return;
            d[key] = s;
            WriteParameters(d);
        }

        /// <summary>Sets the parameter only when the condition holds; otherwise nothing changes.</summary>
        public void SetParameterIf(string key, object value, bool condition)
        {
            if (condition) SetParameter(key, value);
        }

        public void ClearParameter(string key)
        {
            Dictionary<string, string> d = ReadParameters();
            if (d.Remove(key)) WriteParameters(d);
        }

        /// <summary>Free text about the object.</summary>
        public string CustomInfo
        {
            get { return GetParameter("rmks", ""); }
            set { SetParameter("rmks", value ?? ""); }
        }

        /// <summary>Script run on the object's events (path under the event scripts folder).</summary>
        public string EventScriptFile
        {
            get { return GetParameter("evsf", ""); }
            set { SetParameter("evsf", value ?? ""); }
        }

        /// <summary>The events that run the script, comma-separated (e.g. "onln,pwru").</summary>
        public string EventTypes
        {
            get { return GetParameter("evty", ""); }
            set { SetParameter("evty", value ?? ""); }
        }

        public bool EventEnabled
        {
            get { return GetParameter("even", false); }
            set { SetParameter("even", value); }
        }
        #endregion

        #region relations
        private void StoreIfNew()
        {
            if (ID <= 0) Store();
        }

        public void AddChild(PWClassObject child)
        {
            StoreIfNew();
            child.StoreIfNew();
            Relation.Add(GetType(), ID, child.GetType(), child.ID);
            child.Refresh();
            Refresh();
        }

        public void RemoveChild(PWClassObject child)
        {
            Relation.Remove(GetType(), ID, child.GetType(), child.ID);
            child.Refresh();
            Refresh();
        }

        /// <summary>The current parent of the type, 0 if none.</summary>
        public int GetParentId(Type parent)
        {
            if (ID <= 0) return 0;
            List<int> ids = Relation.Ids(parent, 0, GetType(), ID);
            return ids.Count > 0 ? ids[ids.Count - 1] : 0;
        }

        public List<int> GetChildIds(Type child)
        {
            if (ID <= 0) return new List<int>();
            return Relation.Ids(GetType(), ID, child, 0);
        }

        /// <summary>Current links to objects of the type, as parent or as child.</summary>
        public List<int> GetRelatedIds(Type t)
        {
            List<int> l = GetChildIds(t);
            if (ID > 0) l.AddRange(Relation.Ids(t, 0, GetType(), ID));
            return l;
        }

        /// <summary>Links to objects of the type that existed at the date, newest first.</summary>
        public List<int> GetRelatedIds(Type t, DateTime date)
        {
            List<int> l = new List<int>();
            if (ID <= 0) return l;
            l.AddRange(Relation.Ids(GetType(), ID, t, 0, date));
            l.AddRange(Relation.Ids(t, 0, GetType(), ID, date));
            return l;
        }

        public void DeleteChilds(Type child)
        {
            foreach (int id in GetChildIds(child))
            {
                Get(child, id).Delete();
            }
            if (ID > 0) Relation.Remove(GetType(), ID, child, 0);
        }

        /// <summary>The current link between two objects (either may be the parent); null if none.</summary>
        public static Relation.Link GetRelationLink(PWClassObject obj, PWClassObject related)
        {
            if (obj == null || related == null || obj.ID <= 0 || related.ID <= 0) return null;
            Relation.Link l = Relation.Find(obj.GetType(), obj.ID, related.GetType(), related.ID)
                ?? Relation.Find(related.GetType(), related.ID, obj.GetType(), obj.ID);
            if (l != null) l.RelatedId = related.ID;
            return l;
        }

        public static void Unrelate(Type parent, int parentId, Type child, int childId)
        {
            Relation.Remove(parent, parentId, child, childId);
        }

        public static List<Hashtable> GetAllRelationRows(Type parent, Type child, string where)
        {
            return Relation.Rows(parent, child, where);
        }

        public static int GetAllRelationRowCount(Type parent, Type child)
        {
            return Relation.Rows(parent, child, null).Count;
        }
        #endregion

        #region events
        public static void SetUpdatehandler(Type t, ObjectUpdateHandler handler)
        {
            lock (_updateHandlers)
            {
                ObjectUpdateHandler h;
                _updateHandlers.TryGetValue(t, out h);
                _updateHandlers[t] = h + handler;
            }
        }

        public static void UnsetUpdatehandler(Type t, ObjectUpdateHandler handler)
        {
            lock (_updateHandlers)
            {
                ObjectUpdateHandler h;
                if (_updateHandlers.TryGetValue(t, out h)) _updateHandlers[t] = h - handler;
            }
        }

        public void CallUpdateHandler()
        {
            CallUpdateHandler(false);
        }

        /// <summary>Tells the handler of the class that the object changed (isStatusUpdate: only
        /// its runtime status).</summary>
        public void CallUpdateHandler(bool isStatusUpdate)
        {
            IsStatusUpdate = isStatusUpdate;
            IsUpdated = true;
            ObjectUpdateHandler h = null;
            lock (_updateHandlers)
            {
                // A handler set for a base class (e.g. PWClassObject) hears its subclasses too.
                for (Type t = GetType(); t != null; t = t.BaseType)
                {
                    ObjectUpdateHandler th;
                    if (_updateHandlers.TryGetValue(t, out th)) h += th;
                }
            }
            if (h != null) h(this);
        }

        public delegate void ObjectEventHandler(PWClassObject obj, string name, object[] args);

        /// <summary>Runs the event scripts; PWCore sets it when the licence allows event scripting.</summary>
        public static ObjectEventHandler EventScriptHandler;

        /// <summary>An event of the object (e.g. "onln", "pwru") with its values; runs the
        /// object's event script when it is enabled for the event.</summary>
        public void DoEvent(string name, params object[] args)
        {
            PWDBObject.Trace(TableName, "{0} {1}: {2}", Name, name, args == null ? "" : string.Join(",", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture))));
            ObjectEventHandler h = EventScriptHandler;
            if (h != null && EventEnabled && Array.IndexOf(EventTypes.Split(','), name) >= 0) h(this, name, args);
        }
        #endregion

        #region data source
        /// <summary>Store writes at once, so this only makes sure the file holds everything.</summary>
        public static void FlushStorageCache(string reason)
        {
            PWDBObject.FlushDataSource();
        }

        /// <summary>Opens the database file and sets up the tables of every class.</summary>
        public static void OpenDataSource(string path)
        {
            CloseDataSource();
            PWDBObject.Open(path);
            foreach (PWDataObject o in DataClasses())
            {
                o.Init();
            }
        }

        /// <summary>One plain instance of every data class of Valnelix.Dal.</summary>
        private static List<PWDataObject> DataClasses()
        {
            List<PWDataObject> l = new List<PWDataObject>();
            foreach (Type t in typeof(PWClassObject).Assembly.GetTypes())
            {
                if (t.Namespace == "Valnelix.Dal" && t.IsSubclassOf(typeof(PWDataObject)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    l.Add((PWDataObject)Activator.CreateInstance(t));
                }
            }
            return l;
        }

        public static void CloseDataSource()
        {
            PWDBObject.Close();
            ClearCaches();
        }

        /// <summary>Forgets every object and list read so far (after the file changed underneath).</summary>
        internal static void ClearCaches()
        {
            ClearColumnNames();
            lock (_objectCacheLists)
            {
                foreach (Dictionary<int, PWClassObject> c in _objectCacheLists.Values)
                {
                    foreach (PWClassObject o in c.Values) o.Invalidated = true;
                }
                _objectCacheLists.Clear();
            }
            foreach (PWDataObject o in DataClasses())
            {
                if (o is PWClassObject) ((PWClassObject)o).ClearList();
            }
            // the indexes of modules by MAC address and of minute-log rows hold objects of the file too
            lock (PWModule._macToModule) PWModule._macToModule.Clear();
            lock (PWMinuteLog._cache) PWMinuteLog._cache.Clear();
            lock (PWCustomMeter._meters) PWCustomMeter._meters.Clear();
            if (OnCacheCleared != null) OnCacheCleared();
        }
        #endregion
    }
}
