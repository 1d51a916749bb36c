using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// A switch input of a module (PortMask), which switches appliances or groups; child of its module.
    /// </summary>
    public class PWTrigger : PWClassObject
    {
        internal static PWTrigger _instance;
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
            _instance = new PWTrigger(0);
        }

        public PWTrigger()
        {
        }

        public PWTrigger(int id)
            : base(id)
        {
        }

        public PWTrigger(Hashtable row)
            : base(row)
        {
        }

        public static PWTrigger Get(int id)
        {
            return (PWTrigger)PWClassObject.Get(typeof(PWTrigger), id);
        }

        public static List<PWTrigger> ToList(List<int> ids)
        {
            List<PWTrigger> l = new List<PWTrigger>(ids.Count);
            foreach (int id in ids)
            {
                PWTrigger t = Get(id);
                if (t.Id > 0) l.Add(t);
            }
            return l;
        }

        public PWEnum.PortMask PortMask
        {
            get { return this["PortMask"] is int ? (PWEnum.PortMask)(int)this["PortMask"] : 0; }
            set { this["PortMask"] = (int)value; }
        }
    }
}
