/*
 * Represents one device record as a row-backed object with typed accessors, together with static
 * lookups, cached lists and per-type behaviour for the whole module table. Instances come from the
 * shared object cache through Get. Get also files ZigBee-range modules in a MAC-address index,
 * which GetByAddress reads before it falls back to a database query. Static lists such as List,
 * SEDs and Scans are built lazily from the table, and ClearList drops them together, for example
 * after a type change. Init must run first, because List and ListAllIds query through the template
 * instance it creates, and combined-meter records aggregate relay, power and log values from the
 * child modules named in their cbmo parameter.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Dal
{
    /// <summary>
    /// Each instance wraps one table row that is read and written through the indexer. Many
    /// properties add lazily filled fields that Refresh resets, and Type decides which of the
    /// type-specific rules below apply.
    /// </summary>
    public class PWModule : PWClassObject
    {
        /// <summary>
        /// Type codes: values below 1000 count as ZigBee (IsZigBee) and values below TYPE_LGZED as
        /// IsValnelixZigBee. The meter codes from 1000 up drive the meter-specific branches, and
        /// TYPE_UNKNOWN is also what Type returns for unsaved records.
        /// </summary>
        public const int TYPE_UNKNOWN = -1;
        public const int TYPE_MC = 0;
        public const int TYPE_NC = 1;
        public const int TYPE_NR = 2;
        public const int TYPE_SWITCH = 3;
        public const int TYPE_SENSE = 5;
        public const int TYPE_SCAN = 6;
        public const int TYPE_LGZED = 100;
        public const int TYPE_EMETER = 1001;
        public const int TYPE_WMETER = 1002;
        public const int TYPE_GMETER = 1003;
        public const int TYPE_SUBMETER = 1004;
        public const int TYPE_PULSEMETER = 1005;
        public const int TYPE_MODBUSMETER = 1004;
        public const int TYPE_COMBIMETER = 1009;

        public const string METERING_DATE = "meda";
        public const string METERING_VALUE = "meva";

        //
        // Static
        //
        internal static PWModule _instance = null;
        /// <summary>
        /// Table name resolved once by Init and shared by every instance; TableName and the raw SQL
        /// in ClearAllStatus both use it.
        /// </summary>
        internal static string _tablename;

        /// <summary>
        /// Process-wide timeouts in seconds that can be changed at run time. New instances copy
        /// DefaultOffLineTimeoutSeconds into OffLineTimeoutSeconds, and GetOffLineTimeout derives
        /// the per-type values from it.
        /// </summary>
        public static int DefaultOffLineTimeoutSeconds = Constant.OFFLINE_TIMEOUT_SECONDS;
        public static int ExpirationTimeoutSeconds = Constant.INFO_EXPIRATION_SECONDS;
        public static int AliveSEDTimeoutSeconds = Constant.ALIVE_SED_TIMEOUT_SECONDS;

        /// <summary>
        /// Index from parsed MAC address to module. Get and Store(Hashtable) add ZigBee-range
        /// modules to it, Store() removes an entry once its module is marked deleted, and
        /// GetByAddress checks it before querying the database.
        /// </summary>
        internal static Dictionary<ulong, PWModule> _macToModule = new Dictionary<ulong, PWModule>();
        /// <summary>
        /// Loads each id through Get, so every hit is also indexed and has its timeout
        /// recalculated. Ids that load with Id 0 or less are dropped, so the result can be shorter
        /// than ids.
        /// </summary>
        public static List<PWModule> ToList(ICollection<int> ids)
        {
            List<PWModule> modlist = new List<PWModule>(ids.Count);
            PWModule mod;
            foreach (int id in ids)
            {
                mod = Get(id);
                if (mod.Id > 0) modlist.Add(mod);
            }
            return modlist;
        }

        // Types with title, image-size, etc.
        internal static Dictionary<string, PWType> _typeList = null;
        /// <summary>
        /// Loaded once from the template instance on first read, so Init must already have set
        /// Root.
        /// </summary>
        public static Dictionary<string, PWType> TypeList
        {
            get
            {
                if (_typeList == null) _typeList = Root.GetTypeList();
                return _typeList;
            }
        }
        public static IList<PWItem> TypeIList
        {
            get
            {
                return PWClassObject.GetTypeIList(Root, TypeList);
            }
        }
        /// <summary>
        /// Collects the distinct non-negative types in mods in first-seen order and maps each
        /// through PWValnelix.ModuleTypes, keyed by the type number as text; the result is then
        /// sorted. The loop runs over a copy of mods. Example: modules of types 1, 1 and 6 give two
        /// items, looked up under "1" and "6".
        /// </summary>
        public static List<PWItem> GetTypeList(IList<PWModule> mods)
        {
            List<int> foundtypes = new List<int>();
            List<PWItem> objlist = new List<PWItem>();
            foreach (PWModule mod in new List<PWModule>(mods))
            {
                if (mod.Type >= 0 && !foundtypes.Contains(mod.Type))
                {
                    foundtypes.Add(mod.Type);
                    objlist.Add((PWItem)PWValnelix.ModuleTypes[mod.Type.ToString()]);
                }
            }
            objlist.Sort();
            return objlist;
        }
        /// <summary>
        /// Returns each distinct ImageName among the listed modules once, in list order. The loop
        /// runs over a copy of List taken while holding the lock on List.
        /// </summary>
        public static List<string> GetUsedImageNames()
        {
            List<string> ilist = new List<string>();
            PWModule mod;
            string img;
            lock (List)
            {
                foreach (PWModule m in new List<PWModule>(List))
                {
                    mod = m;
                    img = mod.ImageName;
                    if (!ilist.Contains(img)) ilist.Add(img);
                }
            }
            return ilist;
        }
        /// <summary>
        /// Template instance that Init creates with id 0. Static helpers such as List and
        /// ListAllIds call instance methods on it, so it must exist before they are used.
        /// </summary>
        public static PWClassObject Root
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// 0 means not yet parsed. MACId parses MACAddress as hex on first use and caches the
        /// result, so an address that parses to 0 is parsed again on every read.
        /// </summary>
        internal ulong _macId = 0x0ul;
        public ulong MACId
        {
            get
            {
                if (_macId == 0x0ul) _macId = PWBin.HexStringToUInt64(MACAddress);
                return _macId;
            }
        }
        public override string TableName
        {
            get
            {
                return _tablename;
            }
        }
        /// <summary>
        /// Runs only once per process, because later calls return at the first check. It sets the
        /// table name before building the id-0 template, whose constructor fills the default column
        /// values.
        /// </summary>
        public override void Init()
        {
            if (_instance != null) return;
            _tablename = PWDataObject.GetTableName(this.GetType());
            _instance = new PWModule(0);
        }
        /// <summary>
        /// Loads through the shared object cache. A record that is found and lies in the ZigBee
        /// range is indexed by MACId, and the offline timeout is recalculated on every call,
        /// including for empty results.
        /// </summary>
        public static PWModule Get(int id)
        {
            PWModule mod = (PWModule)PWClassObject.Get(typeof(PWModule), id);
            if (mod.Id > 0 && mod.IsZigBee) _macToModule[mod.MACId] = mod;
            mod.GetOffLineTimeout();
            return mod;
        }
        public static PWModule GetByUuid(string uuid)
        {
            return (PWModule)PWClassObject.GetByUuid(typeof(PWModule), uuid);
        }
        public static PWModule GetFromHistory(int id, DateTime date)
        {
            return (PWModule)GetFromHistory(typeof(PWModule), id, date);
        }
        public static PWModule GetFromHistory(int id, DateTime firstdate, DateTime lastdate)
        {
            return (PWModule)GetFromHistory(typeof(PWModule), id, firstdate, lastdate);
        }
        /// <summary>
        /// Same lookup as Get, except that a missing record (Id 0 or less) becomes null instead of
        /// an empty instance.
        /// </summary>
        public static PWModule Find(int id)
        {
            PWClassObject pwobj = Get(id);
            if (pwobj.Id <= 0) return null;
            return (PWModule)pwobj;
        }
        /// <summary>
        /// Uses the MAC index unless the entry is missing or marked deleted. Otherwise it queries
        /// the MACAddress column with the id written as 16 upper-case hex digits, for example 0x1A
        /// becomes 000000000000001A. A result found by that query is not added to the index here.
        /// </summary>
        public static PWModule GetByAddress(ulong macid)
        {
            PWModule mod;
            if (!_macToModule.TryGetValue(macid, out mod) || mod.IsDeleted)
            {
                mod = (PWModule)PWClassObject.Get(typeof(PWModule), "MACAddress", macid.ToString("X16"));
            }
            return mod;
        }
        /// <summary>
        /// Text that parses as hexadecimal goes through the numeric overload, so "1a" and "001A"
        /// find the same module. Anything else is matched unchanged against the MACAddress column.
        /// </summary>
        public static PWModule GetByAddress(string address)
        {
            UInt64 macid;
            if (UInt64.TryParse(address, System.Globalization.NumberStyles.HexNumber, null, out macid))
            {
                return GetByAddress(macid);
            }
            return (PWModule)PWClassObject.Get(typeof(PWModule), "MACAddress", address);
        }
        /// <summary>
        /// Number of seconds without contact after which Online turns false. GetOffLineTimeout
        /// overwrites it on every Get and Store().
        /// </summary>
        public int OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds;

        public PWModule()
        {
        }
        /// <summary>
        /// For a new record (Id 0), gives each column that the typed getters unbox a starting
        /// value: an empty string, TYPE_UNKNOWN, the minimum date, zero or -1.
        /// </summary>
        public PWModule(int id)
            : base(id)
        {
            if (Id == 0)
            {
                this["HWVersion"] = "";
                this["MACAddress"] = this["ProtocolVersion"] = "";
                this["Type"] = TYPE_UNKNOWN;
                this["FirstSeenDate"] = this["LastSeenDate"] = this["LastInfoDate"] = this["LogDate"] = this["FWVersion"] = Constant.VALNELIX_MINDATE;
                this["Hz"] = this["OffNoise"] = this["OffTotal"] = this["GainA"] = this["GainB"] = 0;
                this["FirstSeenLogAddress"] = this["LogAddress"] = this["LastCompleteAddress"] = -1;
            }
            NotInNetWork = false;
        }
        public PWModule(Hashtable row)
            : base(row)
        {
            NotInNetWork = false;
        }

        /// <summary>
        /// When the base store returns a positive id, a ZigBee-range module with a non-zero parsed
        /// MAC is added to the index, so GetByAddress finds rows stored through this path.
        /// </summary>
        public override int Store(Hashtable row)
        {
            int id = base.Store(row);
            if (id > 0 && IsZigBee && MACId > 0) _macToModule[MACId] = this;
            return id;
        }
        /// <summary>
        /// Unsaved records show &lt;0&gt;. A saved name is replaced by ShortMACAddress, and written
        /// back to the row, when it is empty, or when the type is below 1000, the MAC has 16
        /// characters and the name is not exactly 6 characters long. For example, a ZigBee module
        /// named Kitchen with a 16-character MAC reads as its short MAC.
        /// </summary>
        public override string Name
        {
            get
            {
                if (ID <= 0) return "<0>";
                string n = (string)this["Name"];
                if (n.Length == 0 || (Type < 1000 && n.Length != 6 && MACAddress.Length == 16)) n = Name = ShortMACAddress;
                return n;
            }
            set
            {
                this["Name"] = value;
            }
        }

        /// <summary>
        /// Drops the lazily resolved appliance, network, gateway, room, trigger and image caches
        /// under the instance lock, so the next read resolves them again, and then calls the base
        /// Refresh.
        /// </summary>
        public override bool Refresh()
        {
            lock (this)
            {
                _applianceId = -1;
                _appliance = null;

                _networkId = -1;
                _network = null;

                _gatewayId = -1;
                _gateway = null;

                _roomId = -1;
                _room = null;

                _triggers = null;

                _imageName = null;
            }
            return base.Refresh();
        }
        /// <summary>
        /// Switch, sense and scan types get twice the default. Water and gas meters get their log
        /// interval in minutes converted to seconds plus 120, so a 60-minute interval gives
        /// 60*60+120 = 3720. Every other type gets the default, and the result is stored in
        /// OffLineTimeoutSeconds as well as returned.
        /// </summary>
        public int GetOffLineTimeout()
        {
            switch (Type)
            {
                case TYPE_SWITCH:
                case TYPE_SENSE:
                case TYPE_SCAN:
                    OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds * 2;
                    break;
                case TYPE_WMETER:
                case TYPE_GMETER:
                    OffLineTimeoutSeconds = LogInterval * 60 + 120;
                    break;
                default:
                    OffLineTimeoutSeconds = DefaultOffLineTimeoutSeconds;
                    break;
            }
            return OffLineTimeoutSeconds;
        }

        //
        // Lists
        //
        public static List<PWModule> ListByType(int tp)
        {
            // Reading List.Count for the capacity runs first and fills _modules when it is empty;
            // the locked loop then scans _modules. The method returns a new list, so callers may
            // change it.
            List<PWModule> modlist = new List<PWModule>(List.Count);
            lock (_modules)
            {
                foreach (PWModule m in _modules)
                {
                    if (m.Type == tp) modlist.Add(m);
                }
            }
            return modlist;
        }
        public static List<PWModule> MCs
        {
            get
            {
                return ListByType(TYPE_MC);
            }
        }
        public static List<PWModule> NCs
        {
            get
            {
                return ListByType(TYPE_NC);
            }
        }
        public static List<PWModule> Switches
        {
            get
            {
                return ListByType(TYPE_SWITCH);
            }
        }
        /// <summary>
        /// Drops every lazily built static list so that the next read rebuilds it from the table,
        /// and also drops this instance's combined-module cache. Always returns true.
        /// </summary>
        public override bool ClearList()
        {
            _modules = null;
            _unassignables = null;
            _seds = null;
            _scans = null;
            _senses = null;
            _combinedModules = null;
            return true;
        }
        /// <summary>
        /// Recomputes the offline timeout before saving, so a changed Type is reflected, and
        /// removes the module from the MAC index once it is marked deleted. Returns ID rather than
        /// the base result.
        /// </summary>
        public override int Store()
        {
            GetOffLineTimeout();
            base.Store();
            if (IsDeleted) _macToModule.Remove(MACId);
            return ID;
        }

        static List<PWModule> _modules = null;
        public static IList<PWModule> List
        {
            get
            {
                if (_modules == null)
                {
                    // Keeps rows that were never deleted or were deleted before their creation
                    // date, and whose Status is 0 or more, ordered by Name. Each id then goes
                    // through ToList and Get.
                    return _modules = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                }
                return _modules;
            }
        }
        /// <summary>
        /// Resets every positive Status to 0 directly in the table; cached instances are not
        /// refreshed here.
        /// </summary>
        public static void ClearAllStatus()
        {
            PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [Status]=0 WHERE [Status]>0", _tablename));
        }
        /// <summary>
        /// Queries every id above 0 straight from the table, including deleted rows, without using
        /// the List cache.
        /// </summary>
        public static List<int> ListAllIds
        {
            get
            {
                return _instance.FetchIds("[Id]>0", "[Name]", 0);
            }
        }
        public static int Count
        {
            get
            {
                return List.Count;
            }
        }
        /// <summary>
        /// Lists modules of type NC, NR or 1000 through 1010 that have neither an appliance nor a
        /// parent combined module. The lock on List is held while Appliance is read, and that read
        /// may load relations.
        /// </summary>
        public static List<PWModule> AppliancelessList
        {
            get
            {
                lock (List)
                {
                    List<PWModule> volist = new List<PWModule>();
                    foreach (PWModule mod in List)
                    {
                        if (mod.Type == TYPE_NC || mod.Type == TYPE_NR || (mod.Type >= 1000 && mod.Type <= 1010))
                            if (mod.Appliance == null && mod.ParentModule == null) volist.Add(mod);
                    }
                    return volist;
                }
            }
        }
        /// <summary>
        /// Covers types 3 through 6 and TYPE_LGZED that have no room; the range check also includes
        /// type 4.
        /// </summary>
        public static List<PWModule> RoomlessList
        {
            get
            {
                lock (List)
                {
                    List<PWModule> rlist = new List<PWModule>();
                    foreach (PWModule mod in List)
                    {
                        if (mod.Type >= TYPE_SWITCH && mod.Type <= TYPE_SCAN || mod.Type == TYPE_LGZED)
                            if (mod.Room == null) rlist.Add(mod);
                    }
                    return rlist;
                }
            }
        }
        /// <summary>
        /// Same rule as AppliancelessList, but limited to the NC and NR modules of one network,
        /// scanned under the lock of netw.Modules.
        /// </summary>
        public static List<PWModule> AppliancelessListFromNetwork(PWNetwork netw)
        {
            List<PWModule> snlist = new List<PWModule>(netw.Modules.Count);
            lock (netw.Modules)
            {
                foreach (PWModule mod in netw.Modules)
                {
                    switch (mod.Type)
                    {
                        case TYPE_NC:
                        case TYPE_NR:
                            if (mod.Appliance == null && mod.ParentModule == null) snlist.Add(mod);
                            break;
                    }
                }
                return snlist;
            }
        }

        /// <summary>
        /// Built once from _modules and keeps MC, switch, sense, scan and TYPE_LGZED modules. SEDs,
        /// Scans and Senses below follow the same pattern, and ClearList drops all four.
        /// </summary>
        static List<PWModule> _unassignables = null;
        public static IList<PWModule> Unassignables
        {
            get
            {
                if (_unassignables == null)
                {
                    // Reading List.Count here makes sure _modules is loaded before the nested lock
                    // below takes it.
                    _unassignables = new List<PWModule>(List.Count);
                    lock (_unassignables)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule m in _modules)
                            {
                                int mt = m.Type;
                                if (mt != TYPE_MC && mt != TYPE_SWITCH && mt != TYPE_SENSE && mt != TYPE_SCAN && mt != TYPE_LGZED)
                                    continue;
                                _unassignables.Add(m);
                            }
                        }
                    }
                }
                return _unassignables;
            }
        }

        /// <summary>
        /// Covers the same type set as IsSED: switch, sense, scan and TYPE_LGZED.
        /// </summary>
        static List<PWModule> _seds = null;
        public static IList<PWModule> SEDs
        {
            get
            {
                if (_seds == null)
                {
                    _seds = new List<PWModule>(List.Count);
                    lock (_seds)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule m in _modules)
                            {
                                int mt = m.Type;
                                if (mt != TYPE_SWITCH && mt != TYPE_SENSE && mt != TYPE_SCAN && mt != TYPE_LGZED)
                                    continue;
                                _seds.Add(m);
                            }
                        }
                    }
                }
                return _seds;
            }
        }
        static List<PWModule> _scans = null;
        public static IList<PWModule> Scans
        {
            get
            {
                if (_scans == null)
                {
                    _scans = new List<PWModule>(List.Count);
                    lock (_scans)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule m in _modules)
                            {
                                int mt = m.Type;
                                if (mt != TYPE_SCAN) continue;
                                _scans.Add(m);
                            }
                        }
                    }
                }
                return _scans;
            }
        }
        static List<PWModule> _senses = null;
        public static IList<PWModule> Senses
        {
            get
            {
                if (_senses == null)
                {
                    _senses = new List<PWModule>(List.Count);
                    lock (_senses)
                    {
                        lock (_modules)
                        {
                            foreach (PWModule m in _modules)
                            {
                                int mt = m.Type;
                                if (mt != TYPE_SENSE) continue;
                                _senses.Add(m);
                            }
                        }
                    }
                }
                return _senses;
            }
        }
        /// <summary>
        /// Scans every PWModule in the shared object cache rather than the filtered List. Keeps
        /// types above NC and below 1000 whose NetworkId resolves to 0.
        /// </summary>
        public static List<PWModule> NetworklessList
        {
            get
            {
                List<PWModule> volist = new List<PWModule>();
                Dictionary<int, PWClassObject> objs = PWClassObject._objectCacheLists[typeof(PWModule)];
                lock (objs)
                {
                    foreach (KeyValuePair<int, PWClassObject> objp in objs)
                    {
                        PWModule mod = objp.Value as PWModule;
                        if (mod != null && mod.NetworkId == 0 && mod.Type > TYPE_NC && mod.Type < 1000) volist.Add(mod);
                    }
                }
                return volist;
            }
        }
        /// <summary>
        /// Deletes the child triggers first and clears the pending leave, pending delete, leaving
        /// and log-clear flags. It then detaches every combined child by clearing its ParentModule,
        /// using a copy of the list, and removes this module from its own parent before the base
        /// delete.
        /// </summary>
        public override void Delete(bool deleteChilds)
        {
            DeleteChilds(typeof(PWTrigger));

            IsPendingLeave = IsPendingDelete = IsLeaving = LogNeedsCleared = false;

            foreach (PWModule mod in new List<PWModule>(CombinedModules))
            {
                mod.ParentModule = null;
            }
            if (ParentModule != null) ParentModule.RemoveCombinedModule(this);
            base.Delete(deleteChilds);
        }
        /// <summary>
        /// Records with a negative (unknown) type are hard-deleted at once; all others go through
        /// the soft delete without deleting children.
        /// </summary>
        public override void Delete()
        {
            if (Type < 0)
            {
                HardDelete(false);
                return;
            }
            Delete(false);
        }
        /// <summary>
        /// Repeats the trigger deletion and detaching steps of Delete(bool), without the flag
        /// reset, before the base hard delete.
        /// </summary>
        public override void HardDelete(bool deleteChilds)
        {
            DeleteChilds(typeof(PWTrigger));

            foreach (PWModule mod in new List<PWModule>(CombinedModules))
            {
                mod.ParentModule = null;
            }
            if (ParentModule != null) ParentModule.RemoveCombinedModule(this);
            base.HardDelete(deleteChilds);
        }
        /// <summary>
        /// Setting an address trims it and also replaces Name with the short MAC form, so set
        /// MACAddress before setting a custom Name.
        /// </summary>
        public string MACAddress
        {
            get
            {
                return this["MACAddress"].ToString();
            }
            set
            {
                this["MACAddress"] = value.Trim();
                Name = ShortMACAddress;
            }
        }
        public string ShortMACAddress
        {
            get
            {
                return Util.PWFormat.ToShortMac(this.MACAddress);
            }
        }
        //
        // Network, Gateway
        //
        internal int _networkId = -1;
        /// <summary>
        /// Network and gateway caches: -1 means unresolved and 0 means none. Refresh resets both,
        /// and combined-module changes also reset the network.
        /// </summary>
        internal int _gatewayId = -1;
        internal PWNetwork _network;
        internal PWGateway _gateway;
        /// <summary>
        /// A combined meter takes the network of its first combined module, because the loop
        /// returns on the first item, and gets 0 and null when it has none. Any other module uses
        /// its parent relation to a network.
        /// </summary>
        internal void _updateNetwork()
        {
            if (IsCombi)
            {
                foreach (PWModule mod in CombinedModules)
                {
                    _networkId = mod.NetworkId;
                    _network = mod.Network;
                    return;
                }
                _networkId = 0;
                _network = null;
                return;
            }
            _networkId = GetParentId(typeof(PWNetwork));
            _network = PWNetwork.Find(_networkId);
        }
        /// <summary>
        /// Follows the same rule as _updateNetwork, but for the gateway.
        /// </summary>
        internal void _updateGateway()
        {
            if (IsCombi)
            {
                foreach (PWModule mod in CombinedModules)
                {
                    _gatewayId = mod.GatewayId;
                    _gateway = mod.Gateway;
                    return;
                }
                _gatewayId = 0;
                _gateway = null;
                return;
            }
            _gatewayId = GetParentId(typeof(PWGateway));
            _gateway = PWGateway.Find(_gatewayId);
        }
        /// <summary>
        /// Resolved on first read and cached until Refresh, or a combined-module change, sets the
        /// id back to -1.
        /// </summary>
        public int NetworkId
        {
            get
            {
                if (_networkId < 0) _updateNetwork();
                return _networkId;
            }
        }
        public int GatewayId
        {
            get
            {
                if (_gatewayId < 0) _updateGateway();
                return _gatewayId;
            }
        }
        public PWNetwork Network
        {
            get
            {
                if (_networkId < 0) _updateNetwork();
                return _network;
            }
        }
        public PWGateway Gateway
        {
            get
            {
                if (_gatewayId < 0) _updateGateway();
                return _gateway;
            }
        }
        /// <summary>
        /// Covers type codes 0 to 999, so unsaved records (type -1) are excluded.
        /// </summary>
        public bool IsZigBee
        {
            get
            {
                return (Type >= 0 && Type < 1000);
            }
        }
        /// <summary>
        /// Covers types 0 to 99, below TYPE_LGZED. This decides whether LogsBidirectional reads the
        /// feature mask or a parameter.
        /// </summary>
        public bool IsValnelixZigBee
        {
            get
            {
                return (Type >= 0 && Type < TYPE_LGZED);
            }
        }
        public bool IsLogging
        {
            get
            {
                return (Type == TYPE_NC || Type == TYPE_NR || Type == TYPE_SENSE || Type == TYPE_SCAN || Type == TYPE_SUBMETER || Type == TYPE_MODBUSMETER || Type == TYPE_COMBIMETER || Type == TYPE_PULSEMETER);
            }
        }
        public bool HasPowerMeter
        {
            get
            {
                return (Type==TYPE_NC || Type==TYPE_NR || Type==TYPE_EMETER || Type==TYPE_SUBMETER || Type==TYPE_MODBUSMETER || Type == TYPE_COMBIMETER || Type == TYPE_PULSEMETER);
            }
        }
        public bool HasVolumeMeter
        {
            get
            {
                return (Type == TYPE_GMETER || Type == TYPE_WMETER);
            }
        }
        /// <summary>
        /// Covers NC, NR and any type above 1000; 1000 itself does not count.
        /// </summary>
        public bool HasMeter
        {
            get
            {
                return (Type == TYPE_NC || Type == TYPE_NR || Type > 1000);
            }
        }
        /// <summary>
        /// A combined meter has a relay when any of its combined modules has one. Otherwise only
        /// the NC, NR and combined-meter types count.
        /// </summary>
        public bool HasRelay
        {
            get
            {
                if (!IsCombi) return (Type == TYPE_NC || Type == TYPE_NR || Type == TYPE_COMBIMETER);
                foreach (PWModule mod in CombinedModules)
                    if (mod.HasRelay) return true;
                return false;
            }
        }
        /// <summary>
        /// For a combined meter, true when any combined module has a clock; otherwise only NC and
        /// NR.
        /// </summary>
        public bool HasClock
        {
            get
            {
                if (!IsCombi) return (Type == TYPE_NC || Type == TYPE_NR);
                foreach (PWModule mod in CombinedModules)
                    if (mod.HasClock) return true;
                return false;
            }
        }
        public bool HasRTClock
        {
            get
            {
                return (Type == TYPE_NC);
            }
        }
        /// <summary>
        /// Uses the same type set as IsSED.
        /// </summary>
        public bool SendsGroupBroadcast
        {
            get
            {
                return (Type >= TYPE_SWITCH && Type <= TYPE_SCAN || Type == TYPE_LGZED);
            }
        }
        public bool IsSED
        {
            get
            {
                return (Type >= TYPE_SWITCH && Type <= TYPE_SCAN || Type == TYPE_LGZED);
            }
        }
        public bool IsZed
        {
            get
            {
                return (Type == TYPE_LGZED);
            }
        }
        public bool IsSwitch
        {
            get
            {
                return (Type == TYPE_SWITCH);
            }
        }
        public bool IsSedSensor
        {
            get
            {
                return (Type == TYPE_SENSE || Type == TYPE_SCAN);
            }
        }
        public bool IsSense
        {
            get
            {
                return (Type == TYPE_SENSE);
            }
        }
        public bool IsScan
        {
            get
            {
                return (Type == TYPE_SCAN);
            }
        }
        //
        // Clock offset handling
        //
        public double OffsetNoise
        {
            // Clock offset and gain values are stored as double and read only for saved records;
            // unsaved ones report 0.
            get
            {
                if (ID>0) return (double)this["OffNoise"];
                return 0.0;
            }
            set
            {
                this["OffNoise"] = value;
            }
        }
        public double OffsetTotal
        {
            get
            {
                if (ID>0) return (double)this["OffTotal"];
                return 0.0;
            }
            set
            {
                this["OffTotal"] = value;
            }
        }
        //
        // Calibration data
        //
        public double GainA
        {
            get
            {
                if (ID>0) return (double)this["GainA"];
                return 0.0;
            }
            set
            {
                this["GainA"] = value;
            }
        }
        public double GainB
        {
            get
            {
                if (ID>0) return (double)this["GainB"];
                return 0.0;
            }
            set
            {
                this["GainB"] = value;
            }
        }
        /// <summary>
        /// Stored as int in the row and exposed as unsigned. Reads 0 for unsaved records and for
        /// rows without the column.
        /// </summary>
        public UInt32 AbsHour
        {
            get
            {
                if (ID>0 && Row.ContainsKey("AbsHour")) return (UInt32)(int)this["AbsHour"];
                return 0;
            }
            set
            {
                this["AbsHour"] = (int)value;
            }
        }
        public DateTime LogDate
        {
            get
            {
                if (ID>0) return (DateTime)this["LogDate"];
                return Constant.NULLDATE;
            }
            set
            {
                this["LogDate"] = value;
            }
        }
        public int LogAddress
        {
            get
            {
                if (ID > 0) return (int)this["LogAddress"];
                return 0;
            }
            set
            {
                this["LogAddress"] = value;
            }
        }
        public int FirstSeenLogAddress
        {
            get
            {
                if (ID > 0) return (int)this["FirstSeenLogAddress"];
                return 0;
            }
            set
            {
                this["FirstSeenLogAddress"] = value;
            }
        }
        //
        // HZ
        //
        public int Hz
        {
            get
            {
                if (ID>0) return (int)this["Hz"];
                return 0;
            }
            set
            {
                this["Hz"] = value;
            }
        }
        //
        // HardwareVersion
        //
        public string HardwareVersion
        {
            get
            {
                if (ID>0) return this["HWVersion"].ToString();
                return "";
            }
            set
            {
                this["HWVersion"] = value;
            }
        }
        //
        // Relay
        //
        bool _relayClosed = false;
        /// <summary>
        /// Modules without a relay always report closed, whatever the stored flag holds.
        /// </summary>
        public bool RelayClosed
        {
            get
            {
                if (!HasRelay) return true;
                return _relayClosed;
            }
            // Sets the flag and notifies listeners. The parent combined meter is then set to
            // closed only when every sibling's flag is closed, so one closed and one open sibling
            // give open. Finally the value is copied to PoweredOn of the already resolved
            // appliance; _appliance is read directly, so nothing is resolved here.
            set
            {
                _relayClosed = value;
                this.CallUpdateHandler(true);
                if (ParentModule != null)
                {
                    bool rc = true;
                    foreach (PWModule mod in ParentModule.CombinedModules)
                    {
                        rc &= mod._relayClosed;
                    }
                    ParentModule.RelayClosed = rc;
                }
                if (_appliance != null) _appliance.PoweredOn = value;
            }
        }
        /// <summary>
        /// ISO text of the firmware date. The setter refreshes it, and FirmwareDate rebuilds it
        /// whenever it is not exactly 10 characters long.
        /// </summary>
        string _fwdateiso = "";
        public DateTime FirmwareVersion
        {
            get
            {
                if (ID>0)
                {
                    return (DateTime)this["FWVersion"];
                }
                return Constant.VALNELIX_MINDATE;
            }
            set
            {
                this["FWVersion"] = value;
                _fwdateiso = Util.PWFormat.ISODateString(value);
            }
        }
        public string FirmwareDate
        {
            get
            {
                if (_fwdateiso.Length == 10) return _fwdateiso;
                return (_fwdateiso = Util.PWFormat.ISODateString(FirmwareVersion));
            }
        }
        /// <summary>
        /// Cached text of the ProtocolVersion column. The setter also zeroes _protocolVersionNumber
        /// so that the number is parsed again.
        /// </summary>
        string _protocolVersion;
        public string ProtocolVersion
        {
            get
            {
                if (ID > 0)
                {
                    if (_protocolVersion != null) return _protocolVersion;
                    return (_protocolVersion = this["ProtocolVersion"].ToString());
                }
                return "0.0";
            }
            set
            {
                _protocolVersionNumber = 0;
                this["ProtocolVersion"] = _protocolVersion = value;
            }
        }
        int _protocolVersionNumber;
        /// <summary>
        /// Parses major.minor into major*100+minor: "2.5" gives 205, "3" gives 300 and "2.5.1"
        /// gives 205. When parsing fails the value stays 0 and is retried on every read; unsaved
        /// records parse "0.0" to 0.
        /// </summary>
        public int ProtocolVersionNumber
        {
            get
            {
                if (_protocolVersionNumber <= 0)
                {
                    int pvmajor = 0, pvminor = 0;
                    string[] parts = ProtocolVersion.Split('.');
                    if (Int32.TryParse(parts[0], out pvmajor))
                    {
                        if (parts.Length == 1 || Int32.TryParse(parts[1], out pvminor))
                        {
                            _protocolVersionNumber = pvmajor * 100 + pvminor;
                        }
                    }
                }
                return _protocolVersionNumber;
            }
        }
        /// <summary>
        /// Integer division, so 205 gives 2.
        /// </summary>
        public int ProtocolMajorVersionNumber
        {
            get
            {
                return (ProtocolVersionNumber / 100);
            }
        }
        public string TraceFile { get; set; }
        public string SEDTraceFile { get; set; }
        public string ErrorTraceFile { get; set; }
        public DateTime? LastSwitchCommand { get; set; }
        /// <summary>
        /// Seconds since LastSwitchCommand, or 1000 when no command has been recorded.
        /// </summary>
        public int LastSwitchCommandAge
        {
            get
            {
                if (LastSwitchCommand == null) return 1000;
                return (int)DateTime.Now.Subtract(LastSwitchCommand.Value).TotalSeconds;
            }
        }
        //
        // Communication status
        //
        public int FailedCount { get; set; }
        public DateTime FirstSeenDate
        {
            get
            {
                if (ID>0) return (DateTime)this["FirstSeenDate"];
                return Constant.VALNELIX_MINDATE;
            }
            set
            {
                this["FirstSeenDate"] = value;
                this.CallUpdateHandler();
            }
        }
        /// <summary>
        /// Once set, overrides the stored FirstSeenDate. Until then CreationDate reads the row
        /// directly, even for unsaved records.
        /// </summary>
        DateTime _creationDate = Constant.VALNELIX_MINDATE;
        public DateTime CreationDate
        {
            get
            {
                if (_creationDate != Constant.VALNELIX_MINDATE) return _creationDate;
                return (DateTime)this["FirstSeenDate"];
            }
            set
            {
                this["FirstSeenDate"] = _creationDate = value;
                this.CallUpdateHandler();
            }
        }
        /// <summary>
        /// In-memory last-seen time. The getter prefers it once it is later than the minimum date,
        /// and LastSeenSeconds and Online read only this field. A module just loaded from the table
        /// therefore counts as offline until a date is set in this process.
        /// </summary>
        DateTime _lastSeenDate = Constant.VALNELIX_MINDATE;
        public DateTime LastSeenDate
        {
            get
            {
                if (_lastSeenDate > Constant.VALNELIX_MINDATE) return _lastSeenDate;
                return (DateTime)this["LastSeenDate"];
            }
            // Ignores values older than the current in-memory date, so the time only moves
            // forward. It stores the value in the row and in the session update time, then passes
            // it to the parent combined meter and the resolved appliance.
            set
            {
                if (value < _lastSeenDate) return;
                this["LastSeenDate"] = _lastSeenDate = _updateDate = value;
                this.CallUpdateHandler(true);
                if (ParentModule != null) ParentModule.LastSeenDate = value;
                if (_appliance != null) _appliance.LastSeenDate = value;
            }
        }
        /// <summary>
        /// Seconds since the in-memory last-seen time. Returns int.MaxValue for unsaved records, so
        /// they compare as long offline.
        /// </summary>
        public int LastSeenSeconds
        {
            get
            {
                if (ID>0) return (int)DateTime.Now.Subtract(_lastSeenDate).TotalSeconds;
                return int.MaxValue;
            }
        }
        /// <summary>
        /// Moves all in-memory contact times back to twice the offline timeout ago, so the next
        /// Online read sees an expired time; the row is not changed. The if condition reads Online,
        /// and that read may itself fire the online event.
        /// </summary>
        public void ClearOnline()
        {
            if (Online)
            {
                _lastInfoDate = _lastSessionInfoDate = _lastSeenDate = _updateDate = DateTime.Now.AddSeconds(-OffLineTimeoutSeconds * 2);
            }
            this.CallUpdateHandler(true);
        }
        /// <summary>
        /// Uses the stored LastInfoDate column rather than the in-memory field, and returns -1 for
        /// unsaved records.
        /// </summary>
        public int RealyLastSeenSeconds
        {
            get
            {
                if (this.ID>0) return (int)DateTime.Now.Subtract(this.LastInfoDate).TotalSeconds;
                return -1;
            }
        }
        DateTime _lastInfoDate = Constant.VALNELIX_MINDATE;
        public DateTime LastInfoDate
        {
            get
            {
                if (ID > 0) return (DateTime)this["LastInfoDate"];
                return Constant.VALNELIX_MINDATE;
            }
            // Moves forward only, like LastSeenDate. It writes both the LastSeenDate and
            // LastInfoDate columns and all four in-memory times, then passes the last-seen time to
            // the parent and the appliance.
            set
            {
                if (value < _lastInfoDate) return;
                this["LastSeenDate"] = this["LastInfoDate"] = _lastInfoDate = _lastSessionInfoDate = _lastSeenDate = _updateDate = value;
                this.CallUpdateHandler(true);
                if (ParentModule != null) ParentModule.LastSeenDate = value;
                if (_appliance != null) _appliance.LastSeenDate = value;
            }
        }
        /// <summary>
        /// Uses the in-memory info time, so it stays very large until LastInfoDate or
        /// LastSessionInfoDate is set in this process.
        /// </summary>
        public int LastInfoSeconds
        {
            get
            {
                if (ID>0) return (int)DateTime.Now.Subtract(_lastInfoDate).TotalSeconds;
                return int.MaxValue;
            }
        }
        DateTime _lastSessionInfoDate = Constant.VALNELIX_MINDATE;
        public DateTime LastSessionInfoDate
        {
            get
            {
                return _lastSessionInfoDate;
            }
            // Unlike LastInfoDate, accepts older values and changes only the in-memory times, not
            // the row.
            set
            {
                _lastSessionInfoDate = _lastInfoDate = _lastSeenDate = _updateDate = value;
                this.CallUpdateHandler(true);
            }
        }
        DateTime _updateDate = Constant.VALNELIX_MINDATE;
        public DateTime LastSessionUpdateDate
        {
            get
            {
                return _updateDate;
            }
            set
            {
                _updateDate = value;
                this.CallUpdateHandler(true);
            }
        }
        /// <summary>
        /// Seconds since the last session update, or -1 for unsaved records.
        /// </summary>
        public int LastUpdateSeconds
        {
            get
            {
                if (ID>0) return (int)DateTime.Now.Subtract(_updateDate).TotalSeconds;
                return -1;
            }
        }
        DateTime _lastAttemptDate = Constant.VALNELIX_MINDATE;
        public DateTime LastAttemptDate
        {
            get
            {
                return _lastAttemptDate;
            }
            set
            {
                _lastAttemptDate = value;
                this.CallUpdateHandler(true);
            }
        }
        public int LastAttemptSeconds
        {
            get
            {
                if (ID > 0) return (int)DateTime.Now.Subtract(_lastAttemptDate).TotalSeconds;
                return -1;
            }
        }
        /// <summary>
        /// Cached type code. -1 means not yet read, so the getter reads the column until a
        /// non-negative value is cached.
        /// </summary>
        int _type = TYPE_UNKNOWN;
        public int Type
        {
            get
            {
                if (ID>0)
                {
                    if (_type >= 0) return _type;
                    return _type = (int)this["Type"];
                }
                return TYPE_UNKNOWN;
            }
            // Refuses to change a set type below 1000 to a different non-negative type: 1 to 2
            // throws, while 1 to -1 and 1001 to 1002 pass. A real change drops all static lists,
            // and every call clears the cached image and type names. The update handler gets false
            // only when the type changed.
            set
            {
                if (value >= 0 && Type >= 0 && Type < 1000 && Type != value)
                    throw new PWException(string.Format("Module: Unallowed type change: {0}->{1}", Type, (int)value));
                bool c = (_type != value);
                this["Type"] = _type = value;
                if (c) ClearList();
                _imageName = _typeName = _typeNameTitle = null;
                this.CallUpdateHandler(!c);
            }
        }
        double _powerUsage = 0;
        public double PowerUsage
        {
            get
            {
                return _powerUsage;
            }
            // Keeps the sign only for bidirectional loggers. Otherwise producers are forced
            // negative and all others positive, rounded to whole numbers, so a producer given
            // 123.6 stores -124. An event fires only when the rounded value changes: pwr0 for
            // zero, and pwru with the new value otherwise.
            set
            {
                int writed = (int)Math.Round(_powerUsage);
                if (LogsBidirectional)
                {
                    _powerUsage = Math.Round(value);
                }
                else
                {
                    _powerUsage = Math.Round(IsProducer ? -Math.Abs(value) : Math.Abs(value));
                }
                this.CallUpdateHandler(true);
                if (writed != (int)Math.Round(_powerUsage))
                {
                    if ((int)Math.Round(_powerUsage) == 0)
                    {
                        DoEvent("pwr0");
                    }
                    else
                    {
                        DoEvent("pwru", _powerUsage);
                    }
                }
                // Passes the new value to the resolved appliance. The parent combined meter is
                // then set to the sum of all its combined modules' current values, and its own
                // setter repeats these steps.
                if (_appliance != null) _appliance.CurrentUsage = _powerUsage;

                if (ParentModule != null)
                {
                    double powuse = 0;
                    foreach (PWModule mod in ParentModule.CombinedModules)
                    {
                        powuse += mod.PowerUsage;
                    }
                    ParentModule.PowerUsage = powuse;
                }
            }
        }

        double _temperature = 0;
        public double Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                _temperature = value;
                this.CallUpdateHandler(true);
            }
        }

        double _humidity = 0;
        public double Humidity
        {
            get
            {
                return _humidity;
            }
            set
            {
                _humidity = value;
                this.CallUpdateHandler(true);
            }
        }

        public double IntervalUsage { get; set; }
        public double IntervalProduction { get; set; }

        bool _online = false;
        /// <summary>
        /// Reading this has side effects. It recomputes the flag from LastSeenSeconds and, on each
        /// change, fires onln, adds or subtracts one from the network's OnlineCount and fires the
        /// network's onln event with the new count. Example: a module last seen 30 s ago with a 600
        /// s timeout turns from false to true on the first read and adds 1.
        /// </summary>
        public bool Online
        {
            get
            {
                bool isonline = _online;
                _online = (LastSeenSeconds < (OffLineTimeoutSeconds));
                if (_online!=isonline)
                {
                    DoEvent("onln");
                    if (Network != null)
                    {
                        Network.OnlineCount += (_online ? 1 : -1);
                        Network.DoEvent("onln", Network.OnlineCount, this);
                    }
                }
                return _online;
            }
        }
        /// <summary>
        /// Non-SED modules use the offline timeout, while SED types use AliveSEDTimeoutSeconds
        /// instead. Unlike Online, this raises no events.
        /// </summary>
        public bool Alive
        {
            get
            {
                if (!IsSED) return (LastSeenSeconds < (OffLineTimeoutSeconds));
                return (LastSeenSeconds < AliveSEDTimeoutSeconds);
            }
        }
        /// <summary>
        /// Non-SED modules expire when the in-memory info time is older than
        /// ExpirationTimeoutSeconds. SED types expire exactly when they are not alive.
        /// </summary>
        public bool Expired
        {
            get
            {
                if (!IsSED) return (LastInfoSeconds > ExpirationTimeoutSeconds);
                return !Alive;
            }
        }
        /// <summary>
        /// True when the module's appliance is marked NotInNetwork or when no network resolves.
        /// </summary>
        public bool Ignore
        {
            get
            {
                return (Appliance != null && Appliance.NotInNetwork || Network == null);
            }
        }
        public bool NotInNetWork { get; set; }
        // Last log info
        public int LastCompleteAddress
        {
            // Returns -1 for unsaved records, matching the constructor's default.
            get
            {
                if (ID>0) return (int)this["LastCompleteAddress"];
                return -1;
            }
            set
            {
                this["LastCompleteAddress"] = value;
            }
        }

        /// <summary>
        /// Read from the parameter store with DateTime.MinValue as the default. The setter passes
        /// value &gt; VALNELIX_FW2EPOCH to SetParameterIf as its condition, and
        /// LastConsecutiveLogDate does the same.
        /// </summary>
        public DateTime LastRecievedLogDate
        {
            get
            {
                return GetParameter("lrld", DateTime.MinValue);
            }
            set
            {
                SetParameterIf("lrld", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }
        public DateTime LastConsecutiveLogDate
        {
            get
            {
                return GetParameter("lcld", DateTime.MinValue);
            }
            set
            {
                SetParameterIf("lcld", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }
        /// <summary>
        /// Log bookkeeping held only in memory, not in the row.
        /// </summary>
        public List<UInt16> MissingLogAddresses = new List<ushort>();
        public DateTime NextLogRequestDate = DateTime.MinValue;
        public DateTime LogRenewStartDate = DateTime.MinValue;
        public int InfoCount { get; set; }

        /// <summary>
        /// Checked in order: MC is Unknown, and SED types are Dead or DetectedSED depending on
        /// Alive. Other types are Offline when not Online (a read that may fire events), and
        /// otherwise Off or On depending on RelayClosed.
        /// </summary>
        public PWEnum.SwitchState SwitchStatus
        {
            get
            {
                if (Type == TYPE_MC) return PWEnum.SwitchState.Unknown;
                if (IsSED)
                {
                    if (!Alive) return PWEnum.SwitchState.Dead;
                    return PWEnum.SwitchState.DetectedSED;
                }
                if (!Online) return PWEnum.SwitchState.Offline;
                if (!RelayClosed) return PWEnum.SwitchState.Off;
                return PWEnum.SwitchState.On;
            }
        }
        //
        // Appliance
        //
        internal int _applianceId = -1;
        /// <summary>
        /// Appliance cache: -1 means unresolved and 0 means none. _applianceLink holds the relation
        /// that ApplianceLinkDate reads.
        /// </summary>
        internal PWAppliance _appliance;
        internal Relation.Link _applianceLink = null;
        /// <summary>
        /// Takes the first child appliance id. If that appliance no longer loads, the stale
        /// relation is removed and the lookup runs again, dropping dead links one per pass until an
        /// appliance loads or none remain.
        /// </summary>
        internal void _updateAppliance()
        {
            List<int> ids = GetChildIds(typeof(PWAppliance));
            if (ids.Count > 0)
            {
                _applianceId = ids[0];
                _appliance = PWAppliance.Find(_applianceId);
                if (_appliance == null)
                {
                    Unrelate(this.GetType(), ID, typeof(PWAppliance), _applianceId);
                    _updateAppliance();
                    return;
                }
                _applianceLink = GetRelationLink(this, _appliance);
            }
            else
            {
                _applianceId = 0;
                _appliance = null;
                _applianceLink = null;
            }
        }
        /// <summary>
        /// Combined children report their parent meter's appliance instead of their own.
        /// </summary>
        public int ApplianceId
        {
            get
            {
                if (ParentModule != null) return ParentModule.ApplianceId;
                if (_applianceId < 0) _updateAppliance();
                return _applianceId;
            }
        }
        public PWAppliance Appliance
        {
            get
            {
                if (ParentModule != null) return ParentModule.Appliance;
                if (_applianceId < 0) _updateAppliance();

                return _appliance;
            }
        }
        /// <summary>
        /// MaxValue means there is no link, or the link points at a different appliance than the
        /// cached id. Combined children defer to their parent.
        /// </summary>
        public DateTime ApplianceLinkDate
        {
            get
            {
                if (ParentModule != null) return ParentModule.ApplianceLinkDate;
                if (_applianceLink == null || _applianceLink.RelatedId != _applianceId)
                    return DateTime.MaxValue;
                return _applianceLink.CreatedDate;
            }
        }
        //
        // Room
        //
        internal int _roomId = -1;
        internal PWRoom _room;
        internal Relation.Link _roomLink = null;
        /// <summary>
        /// Uses the parent relation to a room. Any id of 0 or below is stored as 0, with no room
        /// and no link.
        /// </summary>
        internal void _updateRoom()
        {
            _roomId = GetParentId(typeof(PWRoom));
            if (_roomId > 0)
            {
                _room = PWRoom.Find(_roomId);
                _roomLink = GetRelationLink(this, _room);
            }
            else
            {
                _roomId = 0;
                _room = null;
                _roomLink = null;
            }
        }
        public int RoomId
        {
            get
            {
                if (_roomId < 0) _updateRoom();
                return _roomId;
            }
        }
        public PWRoom Room
        {
            get
            {
                if (_roomId < 0) _updateRoom();
                return _room;
            }
            // Compares by reference. Moving detaches the module from its current room first, then
            // attaches it through the new room's AddModule.
            set
            {
                if (Room != value)
                {
                    if (Room != null) Room.RemoveModule(this);
                    if (value != null) value.AddModule(this);
                }
            }
        }
        public DateTime RoomLinkDate
        {
            get
            {
                if (_roomLink == null || _roomLink.RelatedId != _roomId)
                    return DateTime.MaxValue;
                return _roomLink.CreatedDate;
            }
        }
        //
        static List<string> _moduleHardwareTypes = new List<string> {
			"0701-40", "0700-73", "0900-88", "0900-87", "0900-93", "0900-48", "0900-79", "0900-00", "0800-07", "0700-30",
			"0800-29", "0700-85", "0901-88" , "0900-11"
		};
        /// <summary>
        /// Type codes matched by position to _moduleHardwareTypes, so the two lists must keep the
        /// same order and length.
        /// </summary>
        static List<int> _moduleTypes = new List<int> {
			2, 1, 2, 1, 2, 1, 2, 1, 6, 5, 3, 0, 1 , 2
		};
        //
        public static int GetModuleType(string hwtype)
        {
            // Removes dashes and puts one back after the fourth character, so "ABCD-12", "ABCD12"
            // and "AB-CD-12" all become "ABCD-12" before the lookup. Codes not in the list give
            // TYPE_UNKNOWN. The input needs at least six characters after dash removal for the
            // Substring calls.
            hwtype = hwtype.Replace("-", "");
            hwtype = hwtype.Substring(0, 4) + "-" + hwtype.Substring(4, 2);
            int p = _moduleHardwareTypes.IndexOf(hwtype);
            if (p >= 0) return _moduleTypes[p];
            return PWModule.TYPE_UNKNOWN;
        }
        //
        public static string GetModuleTypeName(int type, string hwtype)
        {
            // Uses the same normalisation as GetModuleType. Returns the normalised code when
            // TypeList contains it; otherwise returns the type number as text, with anything below
            // -1 raised to -1, so -5 becomes "-1".
            hwtype = hwtype.Replace("-", "");
            hwtype = hwtype.Substring(0, 4) + "-" + hwtype.Substring(4, 2);
            if (!TypeList.ContainsKey(hwtype)) return (type < PWModule.TYPE_UNKNOWN ? PWModule.TYPE_UNKNOWN : type).ToString();
            return hwtype;
        }

        /// <summary>
        /// A hardware version that equals one of these names, or contains one once dashes are
        /// removed, uses that name as its image name.
        /// </summary>
        static List<string> _specializedHardwareNames = new List<string> { "jnz-umg604", "jnz-umg103", "jnz-rmu301", "jnz-umg96rm" };
        /// <summary>
        /// Matches four digits, a dash, four digits, a dash and four digits anywhere in the
        /// hardware version text.
        /// </summary>
        static Regex _amehwid = new Regex(@"\d\d\d\d-\d\d\d\d\-\d\d\d\d", RegexOptions.Compiled);

        string _imageName = null;
        /// <summary>
        /// Cached until Refresh or a Type change. A version matching _amehwid uses the seven
        /// characters from index 5: "1234-5678-9012" gives "5678-90", and the image name is "type_"
        /// plus the resulting type name. An exact specialized name is used unchanged, a version
        /// containing one once dashes are removed returns that name, and anything else gives
        /// "type_" plus the type number.
        /// </summary>
        public override string ImageName
        {
            get
            {
                if (_imageName == null)
                {
                    if (_amehwid.IsMatch(HardwareVersion))
                    {
                        _imageName = "type_" + GetModuleTypeName(Type, HardwareVersion.Substring(5, 7));
                    }
                    else if (_specializedHardwareNames.Contains(HardwareVersion))
                    {
                        _imageName = HardwareVersion;
                    }
                    else
                    {
                        foreach (string sn in _specializedHardwareNames)
                        {
                            if (HardwareVersion.Replace("-","").Contains(sn.Replace("-","")))
                            {
                                _imageName = sn;
                                return _imageName;
                            }
                        }
                        _imageName = "type_" + (Type < PWModule.TYPE_UNKNOWN ? PWModule.TYPE_UNKNOWN : Type).ToString();
                    }
                }
                return _imageName;
            }
        }

        string _typeName = null;
        /// <summary>
        /// Applies the same hardware-pattern rule as ImageName, without the specialized-name cases.
        /// Cached until Type is set.
        /// </summary>
        public override string TypeName
        {
            get
            {
                if (_typeName == null)
                {
                    if (_amehwid.IsMatch(HardwareVersion))
                    {
                        _typeName = GetModuleTypeName(Type, HardwareVersion.Substring(5, 7));
                    }
                    else
                    {
                        _typeName = (Type < PWModule.TYPE_UNKNOWN ? PWModule.TYPE_UNKNOWN : Type).ToString();
                    }
                }
                return _typeName;
            }
        }
        string _typeNameTitle = null;
        /// <summary>
        /// Looks TypeName up in TypeList and falls back to the entry under "unknown", which must
        /// exist. Cached until Type is set.
        /// </summary>
        public string TypeNameTitle
        {
            get
            {
                if (_typeNameTitle == null)
                {
                    PWType pwt;
                    _typeNameTitle = TypeList.TryGetValue(TypeName, out pwt) ? pwt.Title : TypeList["unknown"].Title;
                }
                return _typeNameTitle;
            }
        }

        public string ModuleTypeName
        {
            get
            {
                switch (Type)
                {
                    case TYPE_MC: return "mc";
                    case TYPE_NC: return "nc";
                    case TYPE_NR: return "nr";
                    case TYPE_SWITCH: return "sw";
                    case TYPE_SENSE: return "sns";
                    case TYPE_SCAN: return "scn";
                    case TYPE_LGZED: return "zed";
                    case TYPE_EMETER: return "emtr";
                    case TYPE_WMETER: return "wmtr";
                    case TYPE_GMETER: return "gmtr";
                    case TYPE_SUBMETER: return "mbus";
                    case TYPE_PULSEMETER: return "plse";
                    case TYPE_COMBIMETER: return "comb";
                    default: return "unknown";
                }
            }
        }

        //
        // Settings
        //
        public void AddAppliance(PWAppliance appl)
        {
            // Copies the appliance's producer flag and saves both records first. If the appliance
            // already belongs to this module nothing else happens. Otherwise it is detached from
            // its old module and linked as a child; it loses its schedule if this module has no
            // clock and is set never to switch off if there is no relay, and group broadcasts are
            // flagged for resend.
            this.IsProducer = appl.IsProducer;
            Store();
            appl.Store();
            if (appl.Module != null)
            {
                if (appl.ModuleId == Id) return;
                appl.Module.RemoveAppliance(appl);
            }
            AddChild(appl);
            if (!HasClock && appl.ScheduleItem.Id > 0) PWScheduleItem.Clear(appl);
            if (!HasRelay) appl.DoNotSwitchOff = true;
            SendBroadcastGroups = true;
        }
        /// <summary>
        /// Saves both records before unlinking them, then flags the group broadcasts for resend.
        /// </summary>
        public void RemoveAppliance(PWAppliance appl)
        {
            Store();
            appl.Store();
            RemoveChild(appl);
            SendBroadcastGroups = true;
        }
        //
        // Log
        //
        public void ClearLog()
        {
            // Deletes all buffered log rows for this module from the table that matches its type.
            // Switch, MC and all other types have nothing to clear.
            string table;
            switch (Type)
            {
                case TYPE_NC: case TYPE_NR:
                    table = "Module_Data_Buffer";
                    break;
                case TYPE_SENSE: case TYPE_SCAN:
                    table = "Sensor_Data_Buffer";
                    break;
                case TYPE_SWITCH: case TYPE_MC:
                default:
                    return;
            }
            PWDBObject.ForceQuery(string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1}", table, Id));
        }
        //
        // Triggers
        //
        internal List<PWTrigger> _triggers = null;
        /// <summary>
        /// Loaded once under the instance lock from the child trigger ids; Refresh clears it.
        /// </summary>
        public IList<PWTrigger> Triggers
        {
            get
            {
                lock (this)
                {
                    if (_triggers == null)
                    {
                        _triggers = PWTrigger.ToList(GetChildIds(typeof(PWTrigger)));
                    }
                    return _triggers;
                }
            }
        }
        /// <summary>
        /// Returns the first trigger whose port mask equals the given bits, or null when none
        /// matches.
        /// </summary>
        public PWTrigger GetTrigger(int portmask)
        {
            foreach (PWTrigger trg in Triggers)
            {
                if (trg.PortMask == (PWEnum.PortMask)portmask) return trg;
            }
            return null;
        }
        //
        // Schedule
        //
        public PWScheduleItem ActiveSchedule
        {
            // Without an appliance, returns a new empty schedule item rather than null.
            get
            {
                PWAppliance appl = this.Appliance;
                if (appl == null) return new PWScheduleItem();
                return appl.ActiveSchedule;
            }
        }
        ushort _onboardschedulecrc = 1;
        public ushort OnboardScheduleCRC
        {
            get
            {
                return _onboardschedulecrc;
            }
            set
            {
                _onboardschedulecrc = value;
            }
        }
        ushort _schedulecrc = 1;
        public ushort ScheduleCRC
        {
            get
            {
                return _schedulecrc;
            }
            set
            {
                _schedulecrc = value;
            }
        }
        public bool ScheduleDisabledSent { get; set; }
        public bool ScheduleIsChanged { get; set; }
        public DateTime? ImageTimestamp { get; set; }
        /// <summary>
        /// Starts one minute in the past, so LogNeedsCleared is not held back on new instances.
        /// </summary>
        DateTime _logNeedsClearedDelay = DateTime.Now.AddMinutes(-1);
        public bool DelayedLogNeedsCleared
        {
            get
            {
                return LogNeedsCleared;
            }
            // Sets the flag but hides it from LogNeedsCleared for one minute from now.
            set
            {
                _logNeedsClearedDelay = DateTime.Now.AddMinutes(1);
                LogNeedsCleared = value;
            }
        }
        /// <summary>
        /// True only for saved records whose ResetLog column is positive, and only once any delay
        /// set by DelayedLogNeedsCleared has passed.
        /// </summary>
        public bool LogNeedsCleared
        {
            get
            {
                if (ID > 0 && _logNeedsClearedDelay < DateTime.Now) return ((int)this["ResetLog"]) > 0;
                return false;
            }
            set
            {
                this["ResetLog"] = value ? 1 : 0;
            }
        }
        public string FeatureSet
        {
            get
            {
                if (ID <= 0) return "";
                return this["FeatureSet"].ToString();
            }
        }
        /// <summary>
        /// FeatureSet is parsed as a decimal number, and empty or non-numeric text gives 0. Bit 0
        /// drives LogsBidirectional.
        /// </summary>
        public UInt64 FeatureSetMask
        {
            get
            {
                UInt64 u = 0;
                if (!UInt64.TryParse(FeatureSet, out u)) return 0;
                return u;
            }
            set
            {
                this["FeatureSet"] = value.ToString();
            }
        }
        /// <summary>
        /// Valnelix ZigBee types read bit 0 of the feature mask, so mask 5 gives true and 4 gives
        /// false. All other types read the bipm parameter, which defaults to false.
        /// </summary>
        public bool LogsBidirectional
        {
            get
            {
                if (!IsValnelixZigBee) return GetParameter("bipm", false);
                return ((FeatureSetMask & 1ul) != 0);
            }
        }
        DateTime _lastWakeUpDate = Constant.VALNELIX_MINDATE;
        public DateTime LastWakeUpDate
        {
            get
            {
                return _lastWakeUpDate;
            }
            set
            {
                _lastWakeUpDate = value;
            }
        }
        public int LastWakeUpAge { get { return (int)DateTime.Now.Subtract(LastWakeUpDate).TotalSeconds; } }
        public int WakeUpInterval { get; set; }
        public bool WakingUp { get; set; }
        DateTime _joinAllowedDate = Constant.VALNELIX_MINDATE;
        public DateTime JoinAllowedDate
        {
            get
            {
                return _joinAllowedDate;
            }
            set
            {
                _joinAllowedDate = value;
                this.CallUpdateHandler();
            }
        }
        public int JoinAllowedAge { get { return (int)DateTime.Now.Subtract(JoinAllowedDate).TotalSeconds; } }
        DateTime _pendingLeave = DateTime.MinValue;
        /// <summary>
        /// The flag is stored as a timestamp: true stores the current time, false stores
        /// DateTime.MinValue, and the getter compares it with VALNELIX_MINDATE. IsPendingLeaveAge
        /// counts whole minutes from that stamp.
        /// </summary>
        public bool IsPendingLeave
        { 
            get
            {
                return _pendingLeave > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value) _pendingLeave = DateTime.Now; else _pendingLeave = DateTime.MinValue;
                this.CallUpdateHandler();
            }
        }
        DateTime _pendingReset = DateTime.MinValue;
        /// <summary>
        /// Uses the same timestamp scheme as IsPendingLeave.
        /// </summary>
        public bool IsPendingReset
        { 
            get
            {
                return _pendingReset > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value) _pendingReset = DateTime.Now; else _pendingReset = DateTime.MinValue;
                this.CallUpdateHandler();
            }
        }
        public bool IsLeaving { get; set; }
        public bool HasLeft { get; set; }
        public bool IsReset { get; set; }
        public int IsPendingLeaveAge { get { return (int)DateTime.Now.Subtract(_pendingLeave).TotalMinutes; } }
        DateTime _pendingDelete = DateTime.MinValue;
        /// <summary>
        /// Uses the same timestamp scheme; IsPendingDeleteAge gives the minutes since it was set.
        /// </summary>
        public bool IsPendingDelete
        {
            get
            {
                return _pendingDelete > Constant.VALNELIX_MINDATE;
            }
            set
            {
                if (value) _pendingDelete = DateTime.Now; else _pendingDelete = DateTime.MinValue;
                this.CallUpdateHandler();
            }
        }
        public int IsPendingDeleteAge { get { return (int)DateTime.Now.Subtract(_pendingDelete).TotalMinutes; } }

        //
        // Logging
        //
        public PWFirmwareUpdate FirmwareUpdate;
        public int ProcessedEntriesCount;
        public double TotalUsage;

        /// <summary>
        /// Returns power-log entries for NC and NR and sensor entries for sense and scan; every
        /// other type gets null.
        /// </summary>
        public PWModuleLog.LogEntry CreateLogEntry()
        {
            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                    return new PWPowerModuleLog.PowerLogEntry();
                case TYPE_SENSE:
                case TYPE_SCAN:
                    return new PWSensorModuleLog.SensorLogEntry();
                case TYPE_SWITCH:
                case TYPE_SUBMETER:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Combined NC and NR children use the combined processor. Pulse meters, sense and scan
        /// have their own processors, and scan also processes incomplete entries; other types
        /// return without doing anything.
        /// </summary>
        public void ProcessEntries(List<PWModuleLog.LogEntry> ldata, UInt16 logaddress, bool store)
        {
            PWModuleLog log;
            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                    if (ParentModule != null) log = PWPowerModuleLog.ProcessCombinedEntries(this, ldata, store, logaddress);
                    else log = PWPowerModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    break;
                case TYPE_PULSEMETER:
                    log = PWPowerModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    break;
                case TYPE_SENSE:
                    log = PWSensorModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    break;
                case TYPE_SCAN:
                    log = PWSensorModuleLog.ProcessEntries(this, ldata, store, logaddress);
                    PWSensorModuleLog.ProcessIncompleteEntries(this);
                    break;
                case TYPE_SWITCH:
                case TYPE_SUBMETER:
                default:
                    return;
            }
            // When store is true, the processed log is filled, saved, disposed and counted.
            // Otherwise the log object is left as the processor returned it.
            if (store)
            {
                log.Module = this;
                log.LogData = ldata;
                log.Processed = DateTime.Now;
                log.StoreProcessed();
                log.Dispose();
                PWModuleLog.ProcessedEntryCount++;
            }
        }

        public bool DoSendParameters
        {
            get
            {
                return GetParameter("sepa", false);
            }
            set
            {
                SetParameter("sepa", value);
            }
        }
        // Moved to setting
        public static int SedDefaultMaintenanceInterval
        {
            // Read from settings on every access, with 8*60 = 480 passed as the GetInt argument.
            get
            {
                return PWSetting.GetByName("SedDefaultMaintenanceInterval").GetInt(8 * 60);
            }
        }
        /// <summary>
        /// -1 means no per-module value. The setter passes value &gt;= 0 as the SetParameterIf
        /// condition, and GetSedMaintenanceInterval falls back to the setting.
        /// </summary>
        public int SedMaintenanceInterval
        {
            get
            {
                return GetParameter("main", -1);
            }
            set
            {
                SetParameterIf("main", value, (value >= 0));
            }
        }
        public int GetSedMaintenanceInterval()
        {
            return GetParameter("main", SedDefaultMaintenanceInterval);
        }
        // Moved to setting
        public static int SedDefaultMaintenanceDuration
        {
            get
            {
                return PWSetting.GetByName("SedDefaultMaintenanceDuration").GetInt(10);
            }
        }
        /// <summary>
        /// Same scheme as the maintenance interval, under key madu, with 10 as the setting's GetInt
        /// argument.
        /// </summary>
        public int SedMaintenanceDuration
        {
            get
            {
                return GetParameter("madu", -1);
            }
            set
            {
                SetParameterIf("madu", value, (value >= 0));
            }
        }
        public int GetSedMaintenanceDuration()
        {
            return GetParameter("madu", SedDefaultMaintenanceDuration);
        }
        //
        // Sense
        //
        public bool SenseUseAdvancedBoundary
        {
            get
            {
                return GetParameter("adbo", false);
            }
            set
            {
                SetParameter("adbo", value);
            }
        }
        // Moved to setting
        public static string SenseDefaultBoundaryType
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultBoundaryType").GetString("none");
            }
        }
        /// <summary>
        /// Empty when unset. GetSenseBoundaryType falls back to the setting, whose GetString
        /// argument is none.
        /// </summary>
        public string SenseBoundaryType
        {
            get
            {
                return GetParameter("boty", "");
            }
            set
            {
                SetParameter("boty", value);
            }
        }
        public string GetSenseBoundaryType()
        {
            return GetParameter("boty", SenseDefaultBoundaryType);
        }
        /// <summary>
        /// Prefix checks on the boundary type in effect. Values starting with hum select the
        /// humidity keys below; anything else, including none, selects the temperature keys.
        /// </summary>
        public bool SenseBoundaryIsHumidity { get { return GetSenseBoundaryType().StartsWith("hum"); } }
        public bool SenseBoundaryIsTemperature { get { return GetSenseBoundaryType().StartsWith("tem"); } }
        // Moved to setting
        public static string SenseDefaultBoundaryAction
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultBoundaryAction").GetString("on");
            }
        }
        public string SenseBoundaryAction
        {
            get
            {
                return GetParameter("boac", "");
            }
            set
            {
                SetParameter("boac", value);
            }
        }
        public string GetSenseBoundaryAction()
        {
            return GetParameter("boac", SenseDefaultBoundaryAction);
        }
        //
        // Sense1
        //
        // Moved to setting
        public static int SenseDefaultHumidityBoundaryMax
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultHumidityBoundaryMax").GetInt(95);
            }
        }
        // Moved to setting
        public static int SenseDefaultTemperatureBoundaryMax
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultTemperatureBoundaryMax").GetInt(60);
            }
        }
        // Moved to setting
        public static int SenseDefaultHumidityBoundaryMin
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultHumidityBoundaryMin").GetInt(5);
            }
        }
        // Moved to setting
        public static int SenseDefaultTemperatureBoundaryMin
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultTemperatureBoundaryMin").GetInt(0);
            }
        }
        /// <summary>
        /// int.MinValue means unset, and the setter passes value != int.MinValue as its condition.
        /// The key follows the boundary type: a humidity type reads huma, while a temperature or
        /// none type reads tema.
        /// </summary>
        public int SenseBoundaryMax
        {
            get
            {
                return GetParameter(SenseBoundaryIsHumidity ? "huma" : "tema", int.MinValue);
            }
            set
            {
                SetParameterIf(SenseBoundaryIsHumidity ? "huma" : "tema", value, (value != int.MinValue));
            }
        }
        public int SenseBoundaryMin
        {
            get
            {
                return GetParameter(SenseBoundaryIsHumidity ? "humi" : "temi", int.MinValue);
            }
            set
            {
                SetParameterIf(SenseBoundaryIsHumidity ? "humi" : "temi", value, (value != int.MinValue));
            }
        }
        /// <summary>
        /// Falls back to the humidity or temperature setting depending on the boundary type, with
        /// 95 or 60 as the setting lookup argument.
        /// </summary>
        public int GetSenseBoundaryMax()
        {
            return GetParameter(SenseBoundaryIsHumidity ? "huma" : "tema", SenseBoundaryIsHumidity ? SenseDefaultHumidityBoundaryMax : SenseDefaultTemperatureBoundaryMax);
        }
        /// <summary>
        /// Minimum counterpart of GetSenseBoundaryMax, with 5 or 0 as the setting lookup argument.
        /// </summary>
        public int GetSenseBoundaryMin()
        {
            return GetParameter(SenseBoundaryIsHumidity ? "humi" : "temi", SenseBoundaryIsHumidity ? SenseDefaultHumidityBoundaryMin : SenseDefaultTemperatureBoundaryMin);
        }
        //
        // Scan
        //
        // Moved to setting
        public static string ScanDefaultSensitivity
        {
            get
            {
                return PWSetting.GetByName("ScanDefaultSensitivity").GetString("off");
            }
        }
        /// <summary>
        /// Empty means unset. GetScanSensitivity falls back to the setting, with off as its
        /// argument.
        /// </summary>
        public string ScanSensitivity
        {
            get
            {
                return GetParameter("mose", "");
            }
            set
            {
                SetParameter("mose", value);
            }
        }
        public string GetScanSensitivity()
        {
            return GetParameter("mose", ScanDefaultSensitivity);
        }
        // Moved to setting
        public static int ScanDefaultSwitchOffDelay
        {
            get
            {
                return PWSetting.GetByName("ScanDefaultSwitchOffDelay").GetInt(15);
            }
        }
        /// <summary>
        /// -1 means unset. The setter passes value &gt; 0 as its condition, so 0 does not meet it.
        /// </summary>
        public int ScanSwitchOffDelay
        {
            get
            {
                return GetParameter("ofde", -1);
            }
            set
            {
                SetParameterIf("ofde", value, (value > 0));
            }
        }
        public int GetScanSwitchOffDelay()
        {
            return GetParameter("ofde", ScanDefaultSwitchOffDelay);
        }
        // Moved to setting
        public static int ScanDefaultDaylightOverride
        {
            get
            {
                return (PWSetting.GetByName("ScanDefaultDaylightOverride").Bool ? 1 : 0);
            }
        }
        /// <summary>
        /// -1 means unset, and the setter's condition is value &gt; 0. GetScanDaylightOverride
        /// treats any positive value as on and falls back to the setting's Bool, turned into 1 or
        /// 0.
        /// </summary>
        public int ScanDaylightOverride
        {
            get
            {
                return GetParameter("daov", -1);
            }
            set
            {
                SetParameterIf("daov", value, (value > 0));
            }
        }
        public bool GetScanDaylightOverride()
        {
            return GetParameter("daov", ScanDefaultDaylightOverride) > 0;
        }
        public bool ScanDoCalibration
        {
            get
            {
                return GetParameter("doca", false);
            }
            set
            {
                SetParameter("doca", value);
            }
        }
        // Moved to setting
        public static int SenseDefaultLogInterval
        {
            get
            {
                return PWSetting.GetByName("SenseDefaultMeasuringInterval").GetInt(15);
            }
        }
        // Moved to setting
        public static int CircleDefaultLogInterval
        {
            get
            {
                return PWSetting.GetByName("CircleDefaultLogInterval").GetInt(60);
            }
        }
        /// <summary>
        /// Minutes between log entries. NC and NR are fixed at 60, sense and pulse meters read loin
        /// with -1 when unset, other meter types read loin with a default of 60, and all others
        /// give 0. GetOffLineTimeout uses this value, while GetLogInterval applies different
        /// defaults.
        /// </summary>
        public int LogInterval
        {
            get 
            {
                switch(Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                        return 60;
                    case TYPE_SENSE:
                    case TYPE_PULSEMETER:
                        return GetParameter("loin", -1);
                    
                    case TYPE_EMETER:
                    case TYPE_WMETER:
                    case TYPE_GMETER:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        return GetParameter("loin", 60);

                    case TYPE_SCAN:
                    case TYPE_SWITCH:
                    case TYPE_SCAN+1:
                    case TYPE_MC:
                    default:
                        return 0;
                }
            }
            set
            {
                SetParameterIf("loin", value, (value > 0));
            }
        }
        /// <summary>
        /// Only the NC, NR, submeter and combined-meter types carry the ispd parameter. For other
        /// types the getter returns false and the setter does nothing.
        /// </summary>
        public bool IsProducer
        {
            get
            {
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        return GetParameter("ispd", false);
                    default:
                        return false;
                }
            }
            set
            {
                switch (Type)
                {
                    case TYPE_NC:
                    case TYPE_NR:
                    case TYPE_SUBMETER:
                    case TYPE_COMBIMETER:
                        SetParameter("ispd", value);
                        break;

                }
            }
        }
        /// <summary>
        /// Differs from LogInterval: all power, volume and combined meter types report a fixed 60,
        /// sense falls back to the setting when loin is unset, and pulse meters report 0.
        /// </summary>
        public int GetLogInterval()
        {
            switch (Type)
            {
                case TYPE_NC:
                case TYPE_NR:
                case TYPE_EMETER:
                case TYPE_WMETER:
                case TYPE_GMETER:
                case TYPE_SUBMETER:
                case TYPE_COMBIMETER:
                    return 60;
                case TYPE_SENSE:
                    return GetParameter("loin", SenseDefaultLogInterval);

                case TYPE_SCAN:
                case TYPE_SWITCH:
                case TYPE_PULSEMETER:
                case TYPE_SCAN + 1:
                case TYPE_MC:
                default:
                    return 0;
            }
        }
        //
        // Group broadcasts
        //
        public bool SendBroadcastGroups
        {
            // Combined meters pass the value to every combined module and store nothing
            // themselves. Other modules store it only when they have a relay, so modules without a
            // relay always store false, and the failure count is reset.
            get
            {
                return GetParameter("sebg", false);
            }
            set
            {
                if (IsCombi)
                {
                    foreach (PWModule mod in CombinedModules) mod.SendBroadcastGroups = value;
                }
                else
                {
                    SetParameter("sebg", value && HasRelay);
                    SendBroadcastGroupsFailedCount = 0;
                }
            }
        }
        public DateTime LastReceivedOnBroadcast
        {
            get
            {
                return GetParameter("labc", DateTime.MinValue);
            }
            set
            {
                SetParameterIf("labc", value, (value > Constant.VALNELIX_FW2EPOCH));
            }
        }
        /// <summary>
        /// Stored as the MAC address of the network's MC. Unknown or empty addresses resolve to
        /// null.
        /// </summary>
        public PWNetwork MigrationDestinationNetwork
        {
            get
            {
                PWNetwork netw = PWNetwork.GetByAddress(GetParameter("mdmc", ""));
                if (netw.Id <= 0) return null;
                return netw;
            }
            // Null or id 0 clears both the destination and source keys. Otherwise it records the
            // destination's MC address, and the current network's MC address as the source, or
            // empty text when no network resolves.
            set
            {
                if (value == null || value.Id == 0)
                {
                    ClearParameter("mdmc");
                    ClearParameter("msmc");
                    return;
                }
                SetParameter("mdmc", value.MC.MACAddress);
                SetParameter("msmc", (Network != null ? Network.MC.MACAddress : ""));
            }
        }
        public PWNetwork MigrationSourceNetwork
        {
            get
            {
                PWNetwork netw = PWNetwork.GetByAddress(GetParameter("msmc", ""));
                if (netw.Id <= 0) return null;
                return netw;
            }
        }
        public int SendBroadcastGroupsFailedCount { get; set; }
        //
        public string RoomName
        {
            // Returns empty text when no room resolves; RoomId runs the lazy room lookup first.
            get
            {
                if (RoomId <= 0) return "";
                return Room.Name;
            }
        }
        //
        public DateTime? LastClockSetCommand { get; set; }
        /// <summary>
        /// Returns 1000 when no clock-set command has been recorded.
        /// </summary>
        public int LastClockSetAge
        {
            get
            {
                if (LastClockSetCommand == null) return 1000;
                return (int)DateTime.Now.Subtract(LastClockSetCommand.Value).TotalSeconds;
            }
        }
        bool _sendSchedule = false;
        /// <summary>
        /// Setting resets SendScheduleFailedCount, whatever the value.
        /// </summary>
        public bool SendSchedule
        {
            get
            {
                return _sendSchedule;
            }
            set
            {
                _sendSchedule = value;
                SendScheduleFailedCount = 0;
            }
        }
        public int SendScheduleFailedCount { get; set; }
        DateTime _cleanupOldLogEntriesDoneDate = DateTime.MinValue;
        /// <summary>
        /// True for 24 hours after being set to true; setting false stores MinValue instead.
        /// </summary>
        public bool CleanupOldLogEntriesDone
        {
            get
            {
                return DateTime.Now.Subtract(_cleanupOldLogEntriesDoneDate).TotalHours < 24;
            }
            set
            {
                _cleanupOldLogEntriesDoneDate = (value ? DateTime.Now : DateTime.MinValue);
            }
        }
        /// <summary>
        /// Runs at most once per 24 hours, and the finally block marks it done even after an early
        /// return or an error, so a failed run also waits a day. With LastCompleteAddress 5000 and
        /// age 2000 it deletes buffered rows below address 3000; if LastCompleteAddress is below
        /// age nothing is deleted. Errors are logged, not thrown.
        /// </summary>
        public void CleanupOldLogEntries(int age)
        {
            if (CleanupOldLogEntriesDone) return;
            try
            {
                if (LastCompleteAddress < age) return;
                string sql;
                switch (this.Type)
                {
                    case TYPE_NR:
                    case TYPE_NC:
                        sql = "DELETE FROM [Module_Data_Buffer] WHERE [ModuleId]={0} AND [LogAddress]<{1}";
                        break;
                    case TYPE_SENSE:
                    case TYPE_SCAN:
                        sql = "DELETE FROM [Sensor_Data_Buffer] WHERE [ModuleId]={0} AND [LogAddress]<{1}";
                        break;
                    case TYPE_SWITCH:
                    case TYPE_MC:
                    default:
                        return;
                }
                PWDBObject.dbgWrite("{0}:{1} Cleaning up old data...", Network != null ? Network.Name : "------", this.Name);
                PWDBObject.ExecuteQuery(string.Format(sql, Id, LastCompleteAddress - age));
            }
            catch (Exception ex)
            {
                PWDBObject.dbgWrite("{0}:{1} CleanupOldLogEntries: {2}", Network != null ? Network.Name : "------", this.Name, ex.Message);
            }
            finally
            {
                this.CleanupOldLogEntriesDone = true;
            }
        }
        //
        // Remarks
        //
        public string Remarks
        {
            get
            {
                return GetParameter("rmks", "");
            }
            set
            {
                SetParameterIf("rmks", value, !string.IsNullOrEmpty(value));
            }
        }

        //
        // Combo
        //
        public bool IsCombi { get { return (_type == PWModule.TYPE_COMBIMETER); } }
        /// <summary>
        /// IsCombi reads the cached _type field rather than Type, so it stays false until Type has
        /// been read or set on this instance. ParentModule is set while a parent loads its combined
        /// list and by AddCombinedModule and RemoveCombinedModule.
        /// </summary>
        public PWModule ParentModule { get; set; }

        /// <summary>
        /// Combined child ids are kept in the cbmo parameter as comma-separated text. This list is
        /// their loaded form, rebuilt after any change.
        /// </summary>
        List<PWModule> _combinedModules = null;
        static readonly char[] _idSep = new char[] { ',' };
        /// <summary>
        /// Parses cbmo once under the instance lock and loads each id through Get, skipping ids
        /// that are not numbers or no longer load; each loaded child gets this module as its
        /// ParentModule. It also creates the combo log cache that SetComboLogEntry needs.
        /// </summary>
        public IList<PWModule> CombinedModules
        {
            get
            {
                lock (this)
                {
                    if (_combinedModules == null)
                    {
                        _combinedModules = new List<PWModule>();
                        string[] ids = GetParameter("cbmo", "").Split(_idSep);
                        int id;
                        foreach (string s in ids)
                        {
                            if (Int32.TryParse(s, out id))
                            {
                                PWModule comod = Get(id);
                                if (comod.Id > 0) 
                                { 
                                    _combinedModules.Add(comod);
                                    comod.ParentModule = this;
                                }
                            }
                        }
                    }
                    if (_comboLogCache == null)
                    {
                        _comboLogCache = new Dictionary<DateTime, Dictionary<PWModule, double>>();
                    }
                    return _combinedModules;
                }
            }
        }
        /// <summary>
        /// Clears both the stored id list and the loaded list, so the next read of CombinedModules
        /// finds no children.
        /// </summary>
        public void ClearCombinedModuleList()
        {
            SetParameter("cbmo", "");
            _combinedModules = null;
        }
        /// <summary>
        /// Parses cbmo without loading any module, so it also returns ids of modules that no longer
        /// load.
        /// </summary>
        public IList<int> CombinedModuleIds
        {
            get
            {
                List<int> ints = new List<int>();
                string[] ids = GetParameter("cbmo", "").Split(_idSep);
                int id;
                foreach (string s in ids)
                {
                    if (Int32.TryParse(s, out id))
                    {
                        ints.Add(id);
                    }
                }
                return ints;
            }
        }
        /// <summary>
        /// Only combined meters may add children; other types throw. The id is appended after
        /// trimming stray commas, so ",12,20," becomes "12,20,31" when adding 31. The loaded list
        /// and network are then reset so both are rebuilt, the record is saved and the child is
        /// notified.
        /// </summary>
        public void AddCombinedModule(PWModule mod) // System triggered
        {
            if (!IsCombi) throw new PWDBException(string.Format("AddCombinedModule not allowed for type {0}",_type));
            if (!CombinedModules.Contains(mod))
            {
                string mods = GetParameter("cbmo", "").Trim(_idSep) + "," + mod.Id.ToString();
                SetParameter("cbmo", mods);
                mod.ParentModule = this;
                _combinedModules = null;
                _networkId = -1;
                Store();
                mod.CallUpdateHandler();
            }
        }
        /// <summary>
        /// Returns false when mod is not in the loaded list. Otherwise it removes the id by
        /// wrapping the text in commas, so "12,15,20" without 15 becomes ",12,20,", and the extra
        /// commas are skipped when parsing. It then clears the child's parent, resets the caches,
        /// saves and notifies the child.
        /// </summary>
        public bool RemoveCombinedModule(PWModule mod) // System triggered
        {
            if (!IsCombi) throw new PWDBException(string.Format("RemoveCombinedModule not allowed for type {0}",_type));
            if (!CombinedModules.Remove(mod)) return false;
            string mods = "," + GetParameter("cbmo", "")+",";
            mods = mods.Replace("," + mod.Id.ToString() + ",", ",");
            SetParameter("cbmo", mods);
            mod.ParentModule = null;
            _combinedModules = null;
            _networkId = -1;
            Store();
            mod.CallUpdateHandler();
            return true;
        }
        /// <summary>
        /// Holds, for each time slot, the latest usage reported by each combined module; the
        /// CombinedModules getter creates it.
        /// </summary>
        Dictionary<DateTime, Dictionary<PWModule, double>> _comboLogCache = null;
        /// <summary>
        /// Requires CombinedModules to have been read first, so that the cache exists. Rounds
        /// logdate down to the log interval, so with the default 60 minutes 14:37 becomes 14:00,
        /// and records mod's usage in that slot. Returns true with the summed total only when every
        /// combined module has reported for the slot; otherwise total is 0 and it returns false.
        /// </summary>
        public bool SetComboLogEntry(DateTime logdate, PWModule mod, double usage, out double total)
        {
            Dictionary<PWModule, double> powerusage;
            logdate = logdate.Date.AddHours(logdate.Hour).AddMinutes(logdate.Minute-(logdate.Minute%LogInterval));
            if (!_comboLogCache.TryGetValue(logdate, out powerusage))
            {
                _comboLogCache[logdate] = powerusage = new Dictionary<PWModule, double>(CombinedModules.Count);
            }
            powerusage[mod]=usage;
            total = 0;
            if (powerusage.Count != CombinedModules.Count) return false;
            foreach (KeyValuePair<PWModule, double> p in powerusage) total += p.Value;
            return true;
               
        }
    }
}
