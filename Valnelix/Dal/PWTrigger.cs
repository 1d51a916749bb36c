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
            // Only the first call sets the table name and the root.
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
                // Objects with an Id that is not above 0 are left out.
                if (t.Id > 0) l.Add(t);
            }
            return l;
        }

        public static PWTrigger GetByName(string name)
        {
            return (PWTrigger)PWClassObject.GetByName(typeof(PWTrigger), name);
        }

        /// <summary>The trigger of the module's port(s); a new trigger (Id 0) if it has none.</summary>
        public static PWTrigger GetByModule(PWModule mod, uint portmask)
        {
            // GetTrigger takes the mask as an int, so a mask above int.MaxValue wraps to a
            // negative number.
            PWTrigger t = mod.GetTrigger((int)portmask);
            return t ?? Get(0);
        }

        /// <summary>A new trigger on the module's port(s), named by the format with the module's name.</summary>
        public static PWTrigger CreateFromModule(PWModule mod, uint portmask, string nameFormat)
        {
            // Stored before it is linked to the module, so the link is made for the stored
            // trigger.
            PWTrigger t = Get(0);
            t.PortMask = (PWEnum.PortMask)portmask;
            t.Name = FindNextName(typeof(PWTrigger), string.Format(nameFormat, mod.Name));
            t.Store();
            t.AddToParent(mod);
            return t;
        }

        private static List<PWTrigger> _triggers;

        public static IList<PWTrigger> List
        {
            get
            {
                // Built once and kept until ClearList, sorted by name.
                if (_triggers == null) _triggers = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _triggers;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _triggers = null;
            return true;
        }

        /// <summary>The module whose switch it is.</summary>
        public PWModule SwitchModule
        {
            // Null when the trigger has no module as parent.
            get { return PWModule.Find(GetParentId(typeof(PWModule))); }
        }

        /// <summary>Moves the trigger to the module.</summary>
        public void AddToParent(PWModule mod)
        {
            PWModule old = SwitchModule;
            // Moving to the same module does nothing. Otherwise the old module loses it first, and
            // each module is refreshed after its children change.
            if (old == mod) return;
            if (old != null)
            {
                old.RemoveChild(this);
                old.Refresh();
            }
            mod.AddChild(this);
            mod.Refresh();
        }

        public PWEnum.PortMask PortMask
        {
            // A value that is not an int, such as null or DBNull, reads as no port (0).
            get { return this["PortMask"] is int ? (PWEnum.PortMask)(int)this["PortMask"] : 0; }
            set { this["PortMask"] = (int)value; }
        }
    }
}
