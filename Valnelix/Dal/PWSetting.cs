using System;
using System.Globalization;

namespace Valnelix.Dal
{
    /// <summary>
    /// A named setting stored in the database (table Setting, Name and Value). A name not stored
    /// yet gives a new setting that answers the caller's default.
    /// </summary>
    public class PWSetting : PWClassObject
    {
        internal static PWSetting _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWSetting(0);
        }

        public static PWClassObject Root
        {
            get { return _instance; }
        }

        public PWSetting()
        {
        }

        public PWSetting(int id)
            : base(id)
        {
        }

        public static PWSetting GetByName(string name)
        {
            PWSetting s = (PWSetting)PWClassObject.GetByName(typeof(PWSetting), name);
            if (s.Id == 0) s.Name = name;
            return s;
        }

        /// <summary>The stored text; setting it stores the setting.</summary>
        public string String
        {
            get
            {
                object o = this["Value"];
                return o == null || o is DBNull ? "" : o.ToString();
            }
            set
            {
                this["Value"] = value;
                Store();
            }
        }

        public bool Bool
        {
            get { return String == "1" || String.Equals("true", StringComparison.OrdinalIgnoreCase); }
            set { String = value ? "1" : "0"; }
        }

        public int Int
        {
            get { return GetInt(0); }
            set { String = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>The stored text, null when the setting is not stored; setting it stores the
        /// value as text.</summary>
        public object Value
        {
            get { return Id > 0 ? String : null; }
            set { String = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>The stored date; setting it stores the setting.</summary>
        public DateTime Date
        {
            get
            {
                DateTime d;
                return DateTime.TryParse(String, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
            }
            set { String = value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        public string GetString(string def)
        {
            return Id > 0 ? String : def;
        }

        public int GetInt(int def)
        {
            int i;
            return Id > 0 && int.TryParse(String, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
        }
    }
}
