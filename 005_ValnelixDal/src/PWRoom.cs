using System;
using System.Collections;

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
            return r.Id > 0 ? r : null;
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
