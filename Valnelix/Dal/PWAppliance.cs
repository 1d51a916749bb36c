using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// A device plugged into a module (the module is its parent); its usage is what the logs and
    /// charts show.
    /// </summary>
    public class PWAppliance : PWClassObject
    {
        internal static PWAppliance _instance;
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
            // Init runs only once. Later calls change nothing.
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWAppliance(0);
        }

        public PWAppliance()
        {
        }

        public PWAppliance(int id)
            : base(id)
        {
            // An unstored appliance starts with an empty type and both seen dates set to now.
            if (Id == 0)
            {
                this["Type"] = "";
                this["FirstSeenDate"] = this["LastSeenDate"] = DateTime.Now;
            }
        }

        public PWAppliance(Hashtable row)
            : base(row)
        {
        }

        public static PWAppliance Get(int id)
        {
            return (PWAppliance)PWClassObject.Get(typeof(PWAppliance), id);
        }

        public static PWAppliance Find(int id)
        {
            PWAppliance a = Get(id);
            // Get hands back an object with Id 0 when there is no stored row; Find turns that into
            // null.
            return a.Id > 0 ? a : null;
        }

        public static PWAppliance GetByName(string name)
        {
            return (PWAppliance)PWClassObject.GetByName(typeof(PWAppliance), name);
        }

        public static PWAppliance GetByUuid(string uuid)
        {
            return (PWAppliance)PWClassObject.GetByUuid(typeof(PWAppliance), uuid);
        }

        public static PWAppliance GetFromHistory(int id, DateTime firstdate, DateTime lastdate)
        {
            return (PWAppliance)PWClassObject.GetFromHistory(typeof(PWAppliance), id, firstdate, lastdate);
        }

        /// <summary>The appliance on the module with the serial (parameter "serl"), or with a null
        /// serial on the module of the name; a new appliance (Id 0) if none.</summary>
        public static PWAppliance GetBySerial(string serial, string name)
        {
            foreach (PWAppliance a in List)
            {
                PWModule m = a.Module;
                // Appliances without a module are never matched.
                if (m == null) continue;
                // With a null serial the match is by module name. The first match in List order
                // (by name) wins.
                if (serial == null ? m.Name == name : m.GetParameter("serl", "") == serial) return a;
            }
            return Get(0);
        }

        /// <summary>The first appliance without a tariff of its type at the date; null if all have one.</summary>
        public static PWAppliance CheckForTariffs(DateTime date)
        {
            foreach (PWAppliance a in List)
            {
                // A tariff with Id 0 means none exists for that date and type.
                if (PWTariff.GetByDate(date, (PWEnum.LogDataType)a.TariffType).Id == 0) return a;
            }
            return null;
        }

        /// <summary>Power now (W) of the appliances: usage and production totals.</summary>
        public static PWFormattedLogDataList GetAccumulatedUsage(IList<PWAppliance> appls)
        {
            PWFormattedLogDataList l = new PWFormattedLogDataList(PWEnum.LogDataType.Electricity, 0);
            foreach (PWAppliance a in appls)
            {
                // A negative power is production with its sign flipped. Example: 500 W and −200 W
                // give usage 500 and production 200.
                if (a.CurrentUsage >= 0) l.totalusage += a.CurrentUsage;
                else l.totalproduction -= a.CurrentUsage;
            }
            // A tie counts as usage.
            l.isproduction = l.totalproduction > l.totalusage;
            return l;
        }

        public static List<PWAppliance> ToList(List<int> ids)
        {
            List<PWAppliance> l = new List<PWAppliance>(ids.Count);
            foreach (int id in ids)
            {
                PWAppliance a = Get(id);
                // Ids without a stored appliance are dropped, so the result can be shorter than
                // ids.
                if (a.Id > 0) l.Add(a);
            }
            return l;
        }

        private static List<PWAppliance> _appliances;

        /// <summary>Living appliances by name; cached until ClearList.</summary>
        public static IList<PWAppliance> List
        {
            get
            {
                // Keeps appliances that are not deleted, or whose deletion predates their
                // creation, and that have Status >= 0. Ordered by name.
                if (_appliances == null) _appliances = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _appliances;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _appliances = null;
            return true;
        }

        public static List<PWAppliance> ListByType(string type)
        {
            List<PWAppliance> l = new List<PWAppliance>();
            foreach (PWAppliance a in List)
            {
                if (a.Type == type) l.Add(a);
            }
            return l;
        }

        private static Dictionary<string, PWType> _typeList;

        public static Dictionary<string, PWType> TypeList
        {
            get
            {
                // Cached once. ClearList does not reset this cache.
                if (_typeList == null) _typeList = _instance.GetTypeList();
                return _typeList;
            }
        }

        public static IList<PWItem> TypeIList
        {
            get { return PWClassObject.GetTypeIList(_instance, TypeList); }
        }

        /// <summary>Type key, e.g. "pwcentral" for the central meter.</summary>
        public string Type
        {
            // A missing type reads as "", never null.
            get { return this["Type"] == null ? "" : this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        public PWModule Module
        {
            // Looked up on every access. Online, SwitchStatus and NotInAnyNetwork may look it up
            // twice.
            get { return PWModule.Find(ModuleId); }
        }

        public int ModuleId
        {
            get { return GetParentId(typeof(PWModule)); }
        }

        public DateTime FirstSeenDate
        {
            // An unset date reads as the minimum date, not as null.
            get { return this["FirstSeenDate"] is DateTime ? (DateTime)this["FirstSeenDate"] : Valnelix.Util.Constant.VALNELIX_MINDATE; }
            set { this["FirstSeenDate"] = value; }
        }

        public int LastSeenSeconds
        {
            // An unstored appliance reads int.MaxValue (never seen). Otherwise the seconds are
            // truncated, e.g. 90.7 s gives 90.
            get { return Id > 0 ? (int)DateTime.Now.Subtract(LastSeenDate).TotalSeconds : int.MaxValue; }
        }

        public bool Online
        {
            get { return Module != null && Module.Online; }
        }

        public bool NotInAnyNetwork
        {
            get { return Module == null || Module.Network == null; }
        }

        public PWEnum.SwitchState SwitchStatus
        {
            get { return Module == null ? PWEnum.SwitchState.Unknown : Module.SwitchStatus; }
        }

        public string SwitchStatusName
        {
            get { return SwitchStatus.ToString().ToLower(); }
        }

        /// <summary>Tariff type of its usage (LogDataType value, 1 = electricity).</summary>
        public int TariffType
        {
            // Falls back to 1 when the column is unset or not an int.
            get { return this["TariffType"] is int ? (int)this["TariffType"] : 1; }
            set { this["TariffType"] = value; }
        }

        /// <summary>kWh logged today.</summary>
        public double TotalUsageToday
        {
            get
            {
                // Computed from today's hourly values on every call, not read from the stored
                // total.
                PWApplianceLog l = PWApplianceLog.Get(DateTime.Today, Id, TariffType);
                l.CalcDayTotal();
                return l.TotalUsageThisDay;
            }
        }

        public double TotalUsage
        {
            get { return this["TotalUsage"] is double ? (double)this["TotalUsage"] : 0.0; }
            set { this["TotalUsage"] = value; }
        }

        public DateTime TotalResetDate
        {
            get { return this["TotalResetDate"] is DateTime ? (DateTime)this["TotalResetDate"] : Valnelix.Util.Constant.VALNELIX_MINDATE; }
            set { this["TotalResetDate"] = value; }
        }

        public PWRoom Room
        {
            get { return PWRoom.Find(GetParentId(typeof(PWRoom))); }
            set
            {
                // null (the "none" entry) takes the appliance out of its room
                if (value != null) value.AddAppliance(this);
                else if (Room != null) Room.RemoveChild(this);
            }
        }

        public IList<PWGroup> Groups
        {
            get { return PWGroup.ToList(Relation.Ids(typeof(PWGroup), 0, typeof(PWAppliance), Id)); }
        }

        public DateTime LastSeenDate
        {
            get { return this["LastSeenDate"] is DateTime ? (DateTime)this["LastSeenDate"] : Valnelix.Util.Constant.VALNELIX_MINDATE; }
            set { this["LastSeenDate"] = value; }
        }

        private bool Flag(string column)
        {
            object o = this[column];
            // Accepts bool or int column values (any nonzero int is true); anything else reads
            // false.
            return o is bool ? (bool)o : (o is int && (int)o != 0);
        }

        public bool DoNotSwitchOff
        {
            get { return Flag("DoNotSwitchOff"); }
            set { this["DoNotSwitchOff"] = value; }
        }

        public bool NotInNetwork
        {
            get { return Flag("NotInNetwork"); }
            set { this["NotInNetwork"] = value; }
        }

        public bool SkipInTotals
        {
            get { return Flag("SkipInTotals"); }
            set { this["SkipInTotals"] = value; }
        }

        public bool DoRespondToBroadcasts
        {
            get { return Flag("RespondToBroadcasts"); }
            set { this["RespondToBroadcasts"] = value; }
        }

        public bool IsProducer
        {
            get { return Flag("IsProducer"); }
            set { this["IsProducer"] = value; }
        }

        /// <summary>Power now (W), from the module.</summary>
        public double CurrentUsage { get; set; }

        /// <summary>Relay state, from the module.</summary>
        public bool PoweredOn { get; set; }

        /// <summary>The schedule item linked to the appliance; an empty item (Id 0) if none.</summary>
        public PWScheduleItem ScheduleItem
        {
            get
            {
                List<int> ids = GetChildIds(typeof(PWScheduleItem));
                // With several linked items, the one with the last id is used.
                return ids.Count > 0 ? PWScheduleItem.Get(ids[ids.Count - 1]) : new PWScheduleItem();
            }
        }

        /// <summary>Its own schedule, else the first schedule of its groups; an empty item if none.</summary>
        public PWScheduleItem ActiveSchedule
        {
            get
            {
                PWScheduleItem item = ScheduleItem;
                if (item.Id > 0) return item;
                foreach (PWGroup g in Groups)
                {
                    if (g.ScheduleItem.Id > 0) return g.ScheduleItem;
                }
                // Falls back to its own empty item (Id 0), so callers never get null.
                return item;
            }
        }
    }
}
