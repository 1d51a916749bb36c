using System;
using System.Collections;

namespace Valnelix.Dal
{
    /// <summary>
    /// The link of an appliance or group to a schedule, with its priority; child of the appliance
    /// or group.
    /// </summary>
    public class PWScheduleItem : PWClassObject
    {
        internal static PWScheduleItem _instance;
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
            _instance = new PWScheduleItem(0);
        }

        public PWScheduleItem()
        {
        }

        public PWScheduleItem(int id)
            : base(id)
        {
        }

        public PWScheduleItem(Hashtable row)
            : base(row)
        {
        }

        public static PWScheduleItem Get(int id)
        {
            return (PWScheduleItem)PWClassObject.Get(typeof(PWScheduleItem), id);
        }

        /// <summary>Removes the schedule of an appliance or group.</summary>
        public static void Clear(PWClassObject obj)
        {
            obj.DeleteChilds(typeof(PWScheduleItem));
        }
    }
}
