using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// A room; parent of the modules (sensors) in it.
    /// </summary>
    public class PWRoom : PWClassObject
    {
        internal static PWRoom _instance;
        internal static string _tablename;

        public static PWClassObject Root
        {
            get { return _instance; }
        }

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            // Only the first call sets the table name and the root, so calling Init again does
            // nothing.
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWRoom(0);
        }

        public PWRoom()
        {
        }

        public PWRoom(int id)
            : base(id)
        {
        }

        public PWRoom(Hashtable row)
            : base(row)
        {
        }

        public static PWRoom Get(int id)
        {
            return (PWRoom)PWClassObject.Get(typeof(PWRoom), id);
        }

        public static PWRoom Find(int id)
        {
            PWRoom r = Get(id);
            // Unlike Get, this returns null instead of an object with Id 0.
            return r.Id > 0 ? r : null;
        }

        public static PWRoom GetByName(string name)
        {
            return (PWRoom)PWClassObject.GetByName(typeof(PWRoom), name);
        }

        public static PWRoom GetByUuid(string uuid)
        {
            return (PWRoom)PWClassObject.GetByUuid(typeof(PWRoom), uuid);
        }

        public static List<PWRoom> ToList(List<int> ids)
        {
            List<PWRoom> l = new List<PWRoom>(ids.Count);
            foreach (int id in ids)
            {
                PWRoom r = Get(id);
                // Objects with an Id that is not above 0 are left out, so the result can be
                // shorter than ids.
                if (r.Id > 0) l.Add(r);
            }
            return l;
        }

        private static List<PWRoom> _rooms;

        public static IList<PWRoom> List
        {
            get
            {
                // Built once and kept until ClearList. It holds rows alive by the same rule as the
                // other class lists, sorted by name.
                if (_rooms == null) _rooms = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _rooms;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _rooms = null;
            return true;
        }

        private static Dictionary<string, PWType> _typeList;

        public static Dictionary<string, PWType> TypeList
        {
            get
            {
                if (_typeList == null) _typeList = _instance.GetTypeList();
                return _typeList;
            }
        }

        public string Type
        {
            get { return this["Type"] == null ? "" : this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        public IList<PWAppliance> Appliances
        {
            get { return PWAppliance.ToList(GetChildIds(typeof(PWAppliance))); }
        }

        public IList<PWModule> Modules
        {
            get { return PWModule.ToList(GetChildIds(typeof(PWModule))); }
        }

        public void AddAppliance(PWAppliance appl)
        {
            // An appliance has one room: it is taken out of the old room before it is added here.
            // Adding it to its own room again does nothing.
            PWRoom old = appl.Room;
            if (old == this) return;
            if (old != null) old.RemoveChild(appl);
            AddChild(appl);
        }

        public void AddModule(PWModule mod)
        {
            AddChild(mod);
        }

        public void RemoveModule(PWModule mod)
        {
            RemoveChild(mod);
        }
    }
}
