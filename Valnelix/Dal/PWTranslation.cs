/*
 * Holds translation rows keyed by a namespace (the Form column) and a Code, with one column per
 * language. Init records the table name, creates the id-0 root and calls DoNotUsetAutoId for this
 * type. The (nspace, code) constructor filters in SQL and then keeps only a row whose Form and
 * Code match exactly in C#. GetListByForm reads a code-to-text dictionary for one language column,
 * and GetSupportedLanguages infers the language columns from their names. Value reads and writes
 * the column named by the shared PWClassObject._language and stores on every assignment.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Valnelix.Dal
{
    public class PWTranslation : PWClassObject
    {
        internal static PWTranslation _instance;
        internal static string _tablename;

        public static PWClassObject Root
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Builds each object from its id directly, not through a cached getter, and drops objects
        /// whose Id is not positive.
        /// </summary>
        public static IList<PWTranslation> ToList(List<int> ids)
        {
            List<PWTranslation> l = new List<PWTranslation>(ids.Count);
            PWTranslation n;
            foreach (int id in ids)
            {
                n = new PWTranslation(id);
                if (n.Id > 0) l.Add(n);
            }
            return l;
        }

        public override string TableName
        {
            get
            {
                return _tablename;
            }
        }
        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(this.GetType());
            _instance = new PWTranslation(0);
            DoNotUsetAutoId(GetType());
        }

        #region constructors

        protected string _nspace;
        protected string _code;

        public PWTranslation()
        {
            this._code = "";
        }

        public PWTranslation(Hashtable row)
            : base(row)
        {
        }
        public PWTranslation(int id)
            : base(id)
        {
        }
        public PWTranslation(string nspace, string code)
            : base(0)
        {
            // Discards pending updates left by the id-0 base constructor so the lookup starts with
            // no changes recorded.
            this.updatedData.Clear();
            this._nspace = (nspace == null ? "MainForm" : nspace);
            this._code = code;
            string q = String.Format("STRCOMP([Form],'{0}')=0 AND STRCOMP([Code],'{1}')=0",
              PWDBObject.Escape(this._nspace), PWDBObject.Escape(this._code));
            string tq = "SELECT * FROM [" + _tablename + "] WHERE " + q;
            List<Hashtable> r = PWDBObject.FetchList(tq);
            foreach (Hashtable row in r)
            {
                // Takes the first row that also matches in a case-sensitive C# comparison. With no
                // such row, data and ID stay as the base constructor left them.
                if (row != null
                    && row["Form"].ToString() == this._nspace
                    && row["Code"].ToString() == code)
                {
                    this.data = row;
                    this.ID = (int)row["ID"];
                    break;
                }
            }

        }
        #endregion

        public static IList<PWTranslation> List
        {
            get
            {
                return ToList(_instance.FetchIds(null, "[Form],[Code]", 0));
            }
        }
        public static Dictionary<string, string> GetListByForm(string form, string language)
        {
            string safeForm = form == null ? "" : PWDBObject.Escape(form);
            // The language is used as a column name inside brackets, so "]" is stripped from it. A
            // null language becomes an empty column name.
            string safeLanguage = language == null ? "" : language.Replace("]", "");
            string q =
              "SELECT [Code],[" + safeLanguage + "] AS [Word] FROM [" + _tablename + "] WHERE [Form]='" + safeForm + "' ORDER BY [" + safeLanguage + "], [Code]";

            System.Data.IDataReader r = PWDBObject.ReadQuery(q);
            Dictionary<string, string> d = new Dictionary<string, string>();
            Hashtable row;
            int i = 0;
            while ((row = PWDBObject.FetchRow(r)) != null)
            {
                // Stored literal "\n" sequences become real newlines. A Code that repeats keeps
                // the last row read.
                d[row["Code"].ToString()] = row["Word"].ToString().Replace("\\n", "\n");
                i++;
            }
            r.Close();
            r.Dispose();
            return d;
        }

        public static IList<string> GetSupportedLanguages()
        {
            List<string> list = PWDataObject.GetColumnNames(_tablename);
            List<string> trans = new List<string>();
            foreach (string s in list)
            {
                // Two-letter names other than "ID" (such as "nl") and five-character names with a
                // hyphen after the first character (such as "en-GB") count as languages. "Code"
                // and "Form" are excluded by length.
                if ((s.Length == 2 && s != "ID") || (s.Length == 5 && s.IndexOf('-') > 0))
                {
                    trans.Add(s);
                }
            }
            return trans;
        }
        public static IList<string> GetNameSpaces()
        {
            List<Hashtable> r = PWDBObject.FetchList("SELECT DISTINCT [Form] FROM [" + _tablename + "] ORDER BY FORM");
            List<string> list = new List<string>(r.Count);
            string s;
            foreach (Hashtable row in r)
            {
                // The trimmed form only decides whether to skip blanks; the untrimmed value is
                // what gets added.
                s = row["Form"].ToString().Trim();
                if (s.Length > 0) list.Add(row["Form"].ToString());
            }
            return list;
        }

        public string NameSpace
        {
            get { return this["Form"].ToString(); }
        }
        public string Code
        {
            get { return this["Code"].ToString(); }
        }
        public string Value
        {
            get
            {
                // Returns "" when the row has no column for the current language.
                if (!this.data.ContainsKey(PWClassObject._language)) return "";
                return this.data[PWClassObject._language].ToString();
            }
            set
            {
                // Every assignment writes to the database immediately through Store.
                this.Set(PWClassObject._language, value);
                this.Store();
            }
        }

        public string Export()
        {
            List<string> l = new List<string>();
            Type t;
            // Lists string and DateTime columns first and all other columns after them, and passes
            // that order to BuildInsert.
            foreach (DictionaryEntry p in Row)
            {
                t = p.Value.GetType();
                if (t == typeof(string) || t == typeof(DateTime))
                {
                    l.Add(p.Key.ToString());
                }
            }
            foreach (DictionaryEntry p in Row)
            {
                t = p.Value.GetType();
                if (t != typeof(string) && t != typeof(DateTime))
                {
                    l.Add(p.Key.ToString());
                }
            }
            return PWDBObject.BuildInsert(PWDataObject.GetTableName(this.GetType()), this.Row, null, l);
        }

    }
}
