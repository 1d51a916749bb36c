using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Valnelix.Dal
{
    /// <summary>
    /// A row of a table: the values read (data) and the values changed since (updatedData). The
    /// table of a class is its name without "PW", with an underscore between words
    /// (PWSenseLog -> Sense_Log).
    /// </summary>
    public class PWDataObject
    {
        public delegate void ProgressCallback(int count, int total);

        /// <summary>Told the progress of long runs over many rows.</summary>
        public static ProgressCallback _propgressCallback;

        protected Hashtable data = new Hashtable();
        /// <summary>
        /// Holds only the columns given to `Set`, so `HasPendingUpdate` is true once any column has
        /// been set.
        /// </summary>
        protected Hashtable updatedData = new Hashtable();

        private static Dictionary<string, List<string>> _columnNames = new Dictionary<string, List<string>>();

        public PWDataObject()
        {
        }

        public PWDataObject(Hashtable row)
        {
            // A null row keeps the empty table created by the field initializer.
            if (row != null) data = row;
        }

        public virtual string TableName
        {
            get { return GetTableName(GetType()); }
        }

        /// <summary>Sets the table name of the class; the shared instance calls it once.</summary>
        public virtual void Init()
        {
        }

        public Hashtable Row
        {
            get { return data; }
        }

        public bool HasPendingUpdate
        {
            get { return updatedData.Count > 0; }
        }

        public void Set(string column, object value)
        {
            // Writing both tables lets `Row` show the new value at once while it also stays marked
            // as changed.
            data[column] = value;
            updatedData[column] = value;
        }

        public void AssertTableName()
        {
            // `Init` runs only when the name is missing; if it is still missing afterwards, the
            // second check throws.
            if (TableName == null) Init();
            if (TableName == null) throw new PWDBException("No table for " + GetType().Name);
        }

        public static string GetTableName(Type t)
        {
            // `PWSenseLog` becomes `SenseLog`, and then `Sense_Log`, because an underscore goes
            // only where an upper-case letter follows a lower-case one. `PWDBObject` becomes
            // `DBObject`, with no underscore.
            string n = t.Name.StartsWith("PW") ? t.Name.Substring(2) : t.Name;
            StringBuilder sb = new StringBuilder(n.Length + 4);
            for (int i = 0; i < n.Length; i++)
            {
                if (i > 0 && char.IsUpper(n[i]) && char.IsLower(n[i - 1])) sb.Append('_');
                sb.Append(n[i]);
            }
            return sb.ToString();
        }

        /// <summary>The columns of a table as the database has them (cached).</summary>
        public static List<string> GetColumnNames(string table)
        {
            lock (_columnNames)
            {
                List<string> l;
                if (_columnNames.TryGetValue(table, out l)) return l;
                l = new List<string>();
                foreach (Hashtable row in PWDBObject.FetchList(string.Format("PRAGMA table_info([{0}])", table)))
                {
                    l.Add(row["name"].ToString());
                }
                // An empty result, as for a table that does not exist, is not cached, so the next
                // call queries again.
                if (l.Count > 0) _columnNames[table] = l;
                return l;
            }
        }

        internal static void ClearColumnNames()
        {
            lock (_columnNames)
            {
                // After this, each table's columns are read from the database again on their next
                // use.
                _columnNames.Clear();
            }
        }

        public static int Count(Type t, string where)
        {
            // `where` is inserted as given, and the `WHERE` keyword is left out when it is null or
            // empty.
            Hashtable r = PWDBObject.FetchRow(string.Format("SELECT COUNT(*) AS [cnt] FROM [{0}]{1}", GetTableName(t),
                string.IsNullOrEmpty(where) ? "" : " WHERE " + where));
            // No row gives 0.
            return r == null ? 0 : (int)r["cnt"];
        }

        public static List<int> FetchInts(Type t, string column, string where, string order)
        {
            // `column` and `order` are inserted into the SQL unchanged, like `where`.
            return PWDBObject.FetchIntList(string.Format("SELECT {0} FROM [{1}]{2}{3}", column, GetTableName(t),
                string.IsNullOrEmpty(where) ? "" : " WHERE " + where,
                string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order));
        }
    }
}
