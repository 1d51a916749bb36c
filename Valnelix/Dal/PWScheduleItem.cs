/*
 * Links an appliance or group to a schedule through a stored record, with a priority, that is a
 * child of both. Set removes the object's current items, then stores a new item and adds it as a
 * child of the object and, when the schedule is found, of the schedule. Init must run first,
 * because Root and Count use the shared _instance.
 */
using System;
using System.Collections;

namespace Valnelix.Dal
{
    /// <summary>
    /// The link of an appliance or group to a schedule, with its priority; child of the appliance
    /// or group, and of the schedule.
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

        /// <summary>
        /// Only the first call sets _tablename and the root instance; later calls return early and
        /// keep them.
        /// </summary>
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

        public static int Count
        {
            // Queries the database on every read, with no cached list, counting rows never deleted
            // or whose DeletedDate is before CreatedDate.
            get { return _instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate])", null, 0).Count; }
        }

        public int ScheduleId
        {
            get { return this["ScheduleID"] is int ? (int)this["ScheduleID"] : 0; }
            set { this["ScheduleID"] = value; }
        }

        public int Priority
        {
            get { return this["Priority"] is int ? (int)this["Priority"] : 0; }
            set { this["Priority"] = value; }
        }

        public PWSchedule Schedule
        {
            get { return PWSchedule.Find(ScheduleId); }
        }

        /// <summary>Removes the schedule of an appliance or group.</summary>
        public static void Clear(PWClassObject obj)
        {
            obj.DeleteChilds(typeof(PWScheduleItem));
        }

        /// <summary>Gives an appliance or group the schedule, replacing the one it had.</summary>
        public static PWScheduleItem Set(PWClassObject obj, int scheduleId, int priority)
        {
            // Clearing first leaves the object with a single item; without it each call would add
            // one more.
            Clear(obj);
            // Id 0 gives a new item, which is stored before it is linked.
            PWScheduleItem item = Get(0);
            item.ScheduleId = scheduleId;
            item.Priority = priority;
            item.Store();
            obj.AddChild(item);
            PWSchedule s = PWSchedule.Find(scheduleId);
            // An unknown schedule id still gives a stored item linked to obj; only the schedule's
            // link is left out.
            if (s != null) s.AddChild(item);
            return item;
        }
    }
}
