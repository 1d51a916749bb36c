using System;
using System.Collections;
using System.Collections.Generic;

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
            return a.Id > 0 ? a : null;
        }

        /// <summary>Type key, e.g. "pwcentral" for the central meter.</summary>
        public string Type
        {
            get { return this["Type"] == null ? "" : this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        public PWModule Module
        {
            get { return PWModule.Find(ModuleId); }
        }

        public int ModuleId
        {
            get { return GetParentId(typeof(PWModule)); }
        }

        public DateTime LastSeenDate
        {
            get { return this["LastSeenDate"] is DateTime ? (DateTime)this["LastSeenDate"] : Valnelix.Util.Constant.VALNELIX_MINDATE; }
            set { this["LastSeenDate"] = value; }
        }

        private bool Flag(string column)
        {
            object o = this[column];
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
                return ids.Count > 0 ? PWScheduleItem.Get(ids[ids.Count - 1]) : new PWScheduleItem();
            }
        }

        public PWScheduleItem ActiveSchedule
        {
            get { return ScheduleItem; }
        }
    }
}
