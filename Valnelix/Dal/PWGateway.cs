/*
 * Represents gateway records from a database table and keeps a process-wide list of them. Init
 * must run first: it records the table name, creates the id-0 root object and resets every
 * positive Status in the table to 0. The List property loads non-deleted gateways with
 * non-negative Status, sorted by name, once and reuses that list until ClearList drops it.
 * ActiveList, ListByType and the serial and MC-MAC lookups all filter that cached list. Online
 * state is recomputed from LastSeenDate each time it is read, and an "onln" event is raised when
 * it changes. Modules is built lazily from PWModule.List and reset by Refresh.
 */
using System;
using System.Collections;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.Util.PWEnum;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    public class PWGateway : PWClassObject
    {
        /// <summary>
        /// Shared by all instances and set only once, by Init.
        /// </summary>
        internal static PWGateway _instance;
        internal static string _tablename;

        /// <summary>
        /// Mirror of the LastSeenDate column, refreshed whenever the property is read or written.
        /// </summary>
        private DateTime _lastSeenDate;
        /// <summary>
        /// Result of the previous Online read, used to detect a change.
        /// </summary>
        private bool _online;

        public object RuntimeInfo; // holds the class that handles the connection


        /// <summary>
        /// Keeps only the objects that come back with a positive Id, so ids that do not resolve are
        /// silently dropped.
        /// </summary>
        public static List<PWGateway> ToList(List<int> ids)
        {
            List<PWGateway> l = new List<PWGateway>(ids.Count);
            PWGateway n;
            foreach (int id in ids)
            {
                n = Get(id);
                if (n.Id > 0) l.Add(n);
            }
            return l;
        }

        public static void ClearAllStatus()
        {
            // Only rows with positive Status are reset. Negative statuses stay, and List excludes
            // those rows.
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [Status]=0 WHERE [Status]>0", _tablename));
        }

        /// <summary>
        /// Null means not loaded. It is reset by ClearList.
        /// </summary>
        private static List<PWGateway> _gateways = null;

        public static IList<PWGateway> List
        {
            get
            {
                if (_gateways == null)
                {
                    // A deleted gateway still shows up when its DeletedDate is earlier than its
                    // CreatedDate.
                    return _gateways = ToList(
                      _instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0)
                    );
                }
                else return _gateways;
            }
        }

        public static int Count
        {
            get
            {
                return List.Count;
            }
        }

        public static List<PWGateway> ActiveList
        {
            get
            {
                List<PWGateway> l = new List<PWGateway>(10);
                foreach (PWGateway g in List)
                {
                    // Any positive Status counts as active here, whereas the Active property
                    // accepts only Status 1.
                    if (g.Status > 0) l.Add(g);
                }
                return l;
            }
        }
        public static List<PWGateway> ListByType(string type)
        {
            // The query is lowercased but compared exactly, so only gateways whose stored Type is
            // lowercase can match.
            type = type.ToLower();
            List<PWGateway> l = new List<PWGateway>(List.Count);
            lock (List)
            {
                foreach (PWGateway m in List)
                {
                    if (m.Type == type) l.Add(m);
                }
            }
            return l;
        }

        public static PWClassObject Root
        {
            get
            {
                return _instance;
            }
        }

        public override string TableName
        {
            get
            {
                return _tablename;
            }
        }
        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(this.GetType());
            _instance = new PWGateway(0);
            ClearAllStatus();
        }

        public override bool ClearList()
        {
            _gateways = null;
            return true;
        }
        #region constructors

        public static PWGateway Get(int id)
        {
            return (PWGateway)PWClassObject.Get(typeof(PWGateway), id);
        }
        /// <summary>
        /// Unlike Get, converts a result with a non-positive Id into null.
        /// </summary>
        public static PWGateway Find(int id)
        {
            PWClassObject o = Get(id);
            if (o.Id <= 0) return null;
            return (PWGateway)o;
        }
        public static PWGateway GetByName(string name)
        {
            return (PWGateway)PWClassObject.GetByName(typeof(PWGateway), name);
        }
        /// <summary>
        /// When no gateway of that type has the serial in parameter "serl", returns the object
        /// obtained for id 0 with the serial and the given Type set. Nothing here stores it. The
        /// Type is set as passed, without the lowercasing ListByType applies.
        /// </summary>
        public static PWGateway GetBySerial(string type, string serial)
        {
            foreach (PWGateway u in ListByType(type))
            {
                if (u.GetParameter("serl", "") == serial) return u;
            }
            PWGateway p = PWGateway.Get(0);
            p.SetParameter("serl", serial);
            p.Type = type;
            return p;
        }
        /// <summary>
        /// Same scheme as GetBySerial, but matches parameter "mcmc" among "slp" gateways. This
        /// parameter is distinct from "lnmc", which MacAddress uses.
        /// </summary>
        public static PWGateway GetByMCMac(string mcmac)
        {
            foreach (PWGateway u in ListByType("slp"))
            {
                if (u.GetParameter("mcmc", "") == mcmac) return u;
            }
            PWGateway p = PWGateway.Get(0);
            p.SetParameter("mcmc", mcmac);
            p.Type = "slp";
            return p;
        }
        /// <summary>
        /// Each constructor backdates LastConnectionAttempt by one hour, so
        /// LastConnectionAttemptSeconds starts near 3600.
        /// </summary>
        public PWGateway()
        {
            LastConnectionAttempt = DateTime.Now.AddHours(-1);
        }
        public PWGateway(int id)
            : base(id)
        {
            LastConnectionAttempt = DateTime.Now.AddHours(-1);
        }
        public PWGateway(Hashtable row)
            : base(row)
        {
            LastConnectionAttempt = DateTime.Now.AddHours(-1);
        }
        public override bool Refresh()
        {
            // Drops the module cache so the next Modules read rebuilds it from PWModule.List.
            _modules = null;
            return base.Refresh();
        }
        public override void Delete()
        {
            base.Delete();
        }
        public override void Delete(bool deleteChilds)
        {
            base.Delete(deleteChilds);
        }
        public override void HardDelete(bool deleteChilds)
        {
            base.HardDelete(deleteChilds);
        }

        public override int Store()
        {
            return base.Store();
        }


        #endregion


        public string Type
        {
            get
            {
                return this["Type"].ToString();
            }
            set
            {
                this["Type"] = value;
            }
        }

        public override string ImageName
        {
            get
            {
                return "stretch";
            }
        }

        public DateTime LastSeenDate
        {
            get
            {
                return _lastSeenDate = (DateTime)this["LastSeenDate"];
            }
            set
            {
                this["LastSeenDate"] = _lastSeenDate = value;
            }
        }

        public int LastSeenSeconds
        {
            get
            {
                // Gateways without a positive ID report Int32.MaxValue, which keeps Online false.
                if (ID > 0)
                {
                    // Reads LastSeenDate, which also refreshes the cached value.
                    return (int)DateTime.Now.Subtract(LastSeenDate).TotalSeconds;
                }
                else return Int32.MaxValue;
            }
        }

        public bool Online
        {
            get
            {
                bool was = _online;
                // Uses strict less-than, so a gateway last seen exactly the timeout ago is
                // offline. Because _online starts false, the first read of an online gateway
                // raises the event.
                _online = LastSeenSeconds < PWModule.DefaultOffLineTimeoutSeconds;
                if (_online != was) DoEvent("onln", new object[0]);
                return _online;
            }
        }

        public DateTime FirstSeenDate
        {
            set
            {
                this["FirstSeenDate"] = value;
            }
            get
            {
                return (DateTime)this["FirstSeenDate"];
            }
        }
        public string Model
        {
            get
            {
                if (ID > 0)
                {
                    return this["Model"].ToString();
                }
                return "";
            }
            set
            {
                this["Model"] = value;
            }
        }


        public bool Ignore
        {
            get
            {
                return GetParameter("ignr", false);
            }
            set
            {
                SetParameter("ignr", value);
            }
        }

        public string MacAddress
        {
            get
            {
                return GetParameter("lnmc", "");
            }
            set
            {
                SetParameter("lnmc", value);
            }
        }

        public string Serial
        {
            get
            {
                return GetParameter("serl", "");
            }
        }

        public string Host
        {
            get
            {
                if (ID > 0)
                {
                    return this["Host"].ToString();
                }
                return "";
            }
            set
            {
                this["Host"] = value;
            }
        }
        public int Port
        {
            get
            {
                if (ID > 0)
                {
                    // The stored value is unboxed directly, so it must be an int. Unsaved gateways
                    // report 0.
                    return (int)this["Port"];
                }
                return 0;
            }
            set
            {
                this["Port"] = value;
            }
        }
        /// <summary>
        /// StatusMessage, ErrorCount and LastConnectionAttempt live only in memory and are not read
        /// from or written to the row.
        /// </summary>
        public string StatusMessage
        {
            get;
            set;
        }

        public bool Active
        {
            get
            {
                // Only Status 1 is true, and setting false writes 0.
                return Status == 1;
            }
            set
            {
                Status = (value ? 1 : 0);
            }
        }
        public int ErrorCount
        {
            get;
            set;
        }
        public DateTime LastConnectionAttempt
        {
            get;
            set;
        }
        public int LastConnectionAttemptSeconds
        {
            get
            {
                // Example: an attempt at 09:00:00 read at 09:02:30 gives 150.
                return (int)DateTime.Now.Subtract(LastConnectionAttempt).TotalSeconds;
            }
        }


        /// <summary>
        /// A module already on this gateway is left alone. Otherwise it is first removed from its
        /// old gateway, which also clears its online state, and then attached here.
        /// </summary>
        public void AddModule(PWModule mod)
        {
            if (mod == null) return;
            if (mod.Gateway != this)
            {
                if (mod.Gateway != null)
                {
                    mod.Gateway.RemoveModule(mod);
                }
                AddChild(mod);
            }
        }

        public void RemoveModule(PWModule mod)
        {
            if (mod == null) return;
            RemoveChild(mod);
            mod.ClearOnline();
        }

        /// <summary>
        /// Null until first read of Modules; Refresh sets it back to null.
        /// </summary>
        private List<PWModule> _modules;

        public IList<PWModule> Modules
        {
            get
            {
                if (_modules == null)
                {
                    _modules = new List<PWModule>(5);
                    lock (PWModule.List)
                    {
                        foreach (PWModule m in PWModule.List)
                        {
                            // Keeps modules whose Type equals ModuleType.Gateway and whose Gateway
                            // is this object.
                            if (m.Type != ((int)ModuleType.Gateway)) continue;
                            if (m.Gateway != this) continue;
                            _modules.Add(m);
                        }
                    }
                    // Runs only when the list has just been built, not on cached reads.
                    CallUpdateHandler(false);
                }
                return _modules;
            }
        }
    }
}
