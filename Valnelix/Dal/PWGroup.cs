using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// A group of appliances (the group is their parent), switched and scheduled together, by a
    /// broadcast when UseBroadcast is set.
    /// </summary>
    public class PWGroup : PWClassObject
    {
        /// <summary>
        /// Set once by Init, the root is the instance (Id 0) that runs the table-wide queries such
        /// as FetchIds and GetTypeList.
        /// </summary>
        internal static PWGroup _instance;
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
            _instance = new PWGroup(0);
        }

        public PWGroup()
        {
        }

        public PWGroup(int id)
            : base(id)
        {
        }

        public PWGroup(Hashtable row)
            : base(row)
        {
        }

        public static PWGroup Get(int id)
        {
            return (PWGroup)PWClassObject.Get(typeof(PWGroup), id);
        }

        public static PWGroup GetByName(string name)
        {
            return (PWGroup)PWClassObject.GetByName(typeof(PWGroup), name);
        }

        public static PWGroup GetByUuid(string uuid)
        {
            return (PWGroup)PWClassObject.GetByUuid(typeof(PWGroup), uuid);
        }

        public static List<PWGroup> ToList(List<int> ids)
        {
            List<PWGroup> l = new List<PWGroup>(ids.Count);
            foreach (int id in ids)
            {
                PWGroup g = Get(id);
                // Objects with an Id that is not above 0 are left out, so the result can be
                // shorter than ids.
                if (g.Id > 0) l.Add(g);
            }
            return l;
        }

        private static List<PWGroup> _groups;

        public static IList<PWGroup> List
        {
            get
            {
                // Built once and kept until ClearList. It holds rows never deleted or deleted
                // before they were created again, with Status not negative, sorted by name.
                if (_groups == null) _groups = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _groups;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _groups = null;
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

        private bool Flag(string column)
        {
            object o = this[column];
            // An int column counts as true when non-zero. Null, DBNull or any other type reads as
            // false.
            return o is bool ? (bool)o : (o is int && (int)o != 0);
        }

        public bool IsHidden
        {
            get { return Flag("Hidden"); }
            set { this["Hidden"] = value; }
        }

        public bool UseBroadcast
        {
            get { return Flag("UseBroadcast"); }
            set { this["UseBroadcast"] = value; }
        }

        public string BroadcastMac
        {
            get { return this["BroadcastMac"] == null ? "" : this["BroadcastMac"].ToString(); }
            set { this["BroadcastMac"] = value; }
        }

        public IList<PWAppliance> Appliances
        {
            get { return PWAppliance.ToList(GetChildIds(typeof(PWAppliance))); }
        }

        public void AddAppliance(PWAppliance appl)
        {
            AddChild(appl);
        }

        public void RemoveAppliance(PWAppliance appl)
        {
            RemoveChild(appl);
        }

        public IList<PWTrigger> Triggers
        {
            get { return PWTrigger.ToList(GetChildIds(typeof(PWTrigger))); }
        }

        public PWScheduleItem ScheduleItem
        {
            get
            {
                List<int> ids = GetChildIds(typeof(PWScheduleItem));
                // Of several schedule items, the last child id wins. With none, a new
                // PWScheduleItem() is returned, never null.
                return ids.Count > 0 ? PWScheduleItem.Get(ids[ids.Count - 1]) : new PWScheduleItem();
            }
        }

        public PWScheduleItem ActiveSchedule
        {
            get { return ScheduleItem; }
        }

        /// <summary>Power now (W) of its appliances.</summary>
        public double CurrentPowerUsage
        {
            get
            {
                double d = 0;
                // Appliances builds a new list on every read, so each of these sums fetches the
                // children again.
                foreach (PWAppliance a in Appliances) d += a.CurrentUsage;
                return d;
            }
        }

        public double TotalUsageToday
        {
            get
            {
                double d = 0;
                foreach (PWAppliance a in Appliances) d += a.TotalUsageToday;
                return d;
            }
        }

        public double TotalUsage
        {
            get
            {
                double d = 0;
                foreach (PWAppliance a in Appliances) d += a.TotalUsage;
                return d;
            }
        }

        /// <summary>On when any appliance is on; the state of the first otherwise.</summary>
        public PWEnum.SwitchState SwitchStatus
        {
            get
            {
                PWEnum.SwitchState s = PWEnum.SwitchState.Unknown;
                // Skips Unknown states: s takes the first state that is not Unknown. With no
                // appliances, the result stays Unknown.
                foreach (PWAppliance a in Appliances)
                {
                    // The first On ends the loop, so any later appliances are not read.
                    if (a.SwitchStatus == PWEnum.SwitchState.On) return PWEnum.SwitchState.On;
                    if (s == PWEnum.SwitchState.Unknown) s = a.SwitchStatus;
                }
                return s;
            }
        }
    }
}
