using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// A radio network: parent of its modules, known by the MAC address of its coordinator (MC).
    /// </summary>
    public class PWNetwork : PWClassObject
    {
        internal static PWNetwork _instance;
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
            _instance = new PWNetwork(0);
        }

        public PWNetwork()
        {
        }

        public PWNetwork(int id)
            : base(id)
        {
        }

        public PWNetwork(Hashtable row)
            : base(row)
        {
        }

        public static PWNetwork Get(int id)
        {
            return (PWNetwork)PWClassObject.Get(typeof(PWNetwork), id);
        }

        public static PWNetwork Find(int id)
        {
            PWNetwork n = Get(id);
            return n.Id > 0 ? n : null;
        }

        public static PWNetwork GetByName(string name)
        {
            return (PWNetwork)PWClassObject.GetByName(typeof(PWNetwork), name);
        }

        public static List<PWNetwork> ToList(List<int> ids)
        {
            List<PWNetwork> l = new List<PWNetwork>(ids.Count);
            foreach (int id in ids)
            {
                PWNetwork n = Get(id);
                if (n.Id > 0) l.Add(n);
            }
            return l;
        }

        private static List<PWNetwork> _networks;

        public static IList<PWNetwork> List
        {
            get
            {
                if (_networks == null) _networks = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _networks;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _networks = null;
            return true;
        }

        /// <summary>MAC address of its coordinator; "" without one.</summary>
        public string MACAddress
        {
            get { return MC.MACAddress; }
            set { if (MC.Id > 0) MC.MACAddress = value; }
        }

        /// <summary>MAC address of its coordinator as a number; 0 without one.</summary>
        public ulong MACId
        {
            get { return MC.Id > 0 ? MC.MACId : 0ul; }
        }

        /// <summary>The port its stick was last found on.</summary>
        public string PortName
        {
            get { return this["PortName"] == null || this["PortName"] is DBNull ? "" : this["PortName"].ToString(); }
            set { this["PortName"] = value; }
        }

        /// <summary>Its battery-powered modules (switches, sensors).</summary>
        public IList<PWModule> SEDs
        {
            get
            {
                List<PWModule> l = new List<PWModule>();
                foreach (PWModule m in Modules)
                {
                    if (m.IsSED) l.Add(m);
                }
                return l;
            }
        }

        /// <summary>The network coordinator module (TYPE_NC); a new module (Id 0) if none.</summary>
        public PWModule NC
        {
            get
            {
                foreach (PWModule m in Modules)
                {
                    if (m.Type == PWModule.TYPE_NC) return m;
                }
                return PWModule.Get(0);
            }
            set { SetCoordinator(value, PWModule.TYPE_NC); }
        }

        /// <summary>Makes the module the network's coordinator of the type (MC or NC).</summary>
        private void SetCoordinator(PWModule mod, int type)
        {
            mod.Type = type;
            mod.Store();
            if (mod.Network == null || mod.Network.Id != Id || Id == 0) AddModule(mod);
            Refresh();
        }

        /// <summary>The port as the port scan opened it; kept as PortName too.</summary>
        public string FullPortName
        {
            get { return PortName; }
            set { PortName = value; }
        }

        /// <summary>Kind of network, e.g. "pwzigbee".</summary>
        public string Type
        {
            get { return this["Type"] == null || this["Type"] is DBNull ? "" : this["Type"].ToString(); }
            set { this["Type"] = value; }
        }

        /// <summary>Its port is open (kept by the port scan).</summary>
        public bool Active { get; set; }
        public int ErrorCount { get; set; }
        public bool IsUpdatingFirmware { get; set; }
        public bool StackWasUp { get; set; }

        /// <summary>Modules expected online, and the share online in percent (kept by the port scan).</summary>
        public int OnlineExpected { get; set; }
        public int Quality { get; set; }

        public void AddModule(PWModule mod)
        {
            AddChild(mod);
        }

        public void RemoveModule(PWModule mod)
        {
            RemoveChild(mod);
        }

        /// <summary>The network whose coordinator has the MAC address; a new network (Id 0) if none.</summary>
        public static PWNetwork GetByAddress(string mac)
        {
            PWModule mc = PWModule.GetByAddress(mac);
            if (mc.Id > 0 && mc.Type == PWModule.TYPE_MC && mc.Network != null) return mc.Network;
            return Get(0);
        }

        /// <summary>Modules online now; kept by PWModule.Online.</summary>
        public int OnlineCount { get; set; }

        public override bool Refresh()
        {
            _modules = null;
            return base.Refresh();
        }

        private List<PWModule> _modules;

        public IList<PWModule> Modules
        {
            get
            {
                if (_modules == null) _modules = PWModule.ToList(GetChildIds(typeof(PWModule)));
                return _modules;
            }
        }

        /// <summary>The coordinator (the stick); a new module (Id 0) if the network has none.</summary>
        public PWModule MC
        {
            get
            {
                foreach (PWModule m in Modules)
                {
                    if (m.Type == PWModule.TYPE_MC) return m;
                }
                return PWModule.Get(0);
            }
            set { SetCoordinator(value, PWModule.TYPE_MC); }
        }
    }
}
