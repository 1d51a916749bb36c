using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// An item of the user's personal information by name (Type "I" hidden, "B" yes/no, else text),
    /// sent with a registration in XmlOrder.
    /// </summary>
    public class PWPersonalInfo : PWClassObject
    {
        internal static PWPersonalInfo _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWPersonalInfo(0);
        }

        public PWPersonalInfo()
        {
        }

        public PWPersonalInfo(int id)
            : base(id)
        {
        }

        public static PWPersonalInfo Get(int id)
        {
            return (PWPersonalInfo)PWClassObject.Get(typeof(PWPersonalInfo), id);
        }

        /// <summary>The item of the name; a new item with that name if there is none.</summary>
        public static PWPersonalInfo GetByName(string name)
        {
            PWPersonalInfo p = (PWPersonalInfo)PWClassObject.GetByName(typeof(PWPersonalInfo), name);
            if (p.Id == 0) p.Name = name;
            return p;
        }

        public static List<PWPersonalInfo> List
        {
            get
            {
                List<PWPersonalInfo> l = new List<PWPersonalInfo>();
                foreach (int id in _instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])", "[XmlOrder],[Name]", 0)) l.Add(Get(id));
                return l;
            }
        }

        public string Type
        {
            get { return this["Type"] == null || this["Type"] is DBNull ? "" : this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        /// <summary>Position in the registration; 0 or less: not sent.</summary>
        public int XmlOrder
        {
            get { return this["XmlOrder"] is int ? (int)this["XmlOrder"] : 0; }
            set { this["XmlOrder"] = value; }
        }

        /// <summary>Sent also when the user chose not to send personal information.</summary>
        public bool Required
        {
            get
            {
                object o = this["Required"];
                return o is bool ? (bool)o : (o is int && (int)o != 0);
            }
            set { this["Required"] = value; }
        }

        /// <summary>The value of a yes/no item (Type "B").</summary>
        public bool Bool
        {
            get { return Value == "1" || Value.Equals("true", StringComparison.OrdinalIgnoreCase); }
            set { Value = value ? "True" : "False"; }
        }

        /// <summary>The stored text; setting it stores the item.</summary>
        public string Value
        {
            get { return this["Value"] == null || this["Value"] is DBNull ? "" : this["Value"].ToString(); }
            set
            {
                this["Value"] = value;
                Store();
            }
        }
    }
}
