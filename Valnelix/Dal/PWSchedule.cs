using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Valnelix.Dal
{
    /// <summary>
    /// A week schedule: for each day (Day_0 = Monday .. Day_6) 96 quarter-hour values,
    /// ';'-separated (-1 allowed). Appliances and groups follow it through their schedule items.
    /// </summary>
    public class PWSchedule : PWClassObject
    {
        internal static PWSchedule _instance;
        internal static string _tablename;

        /// <summary>
        /// 24 hours × 4 quarter hours.
        /// </summary>
        public const int VALUES_PER_DAY = 96;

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
            _instance = new PWSchedule(0);
        }

        public PWSchedule()
        {
        }

        public PWSchedule(int id)
            : base(id)
        {
        }

        public PWSchedule(Hashtable row)
            : base(row)
        {
        }

        public static PWSchedule Get(int id)
        {
            return (PWSchedule)PWClassObject.Get(typeof(PWSchedule), id);
        }

        public static PWSchedule Find(int id)
        {
            PWSchedule s = Get(id);
            // Unlike Get, this returns null instead of an object with Id 0.
            return s.Id > 0 ? s : null;
        }

        public static PWSchedule GetByName(string name)
        {
            return (PWSchedule)PWClassObject.GetByName(typeof(PWSchedule), name);
        }

        public static List<PWSchedule> ToList(List<int> ids)
        {
            List<PWSchedule> l = new List<PWSchedule>(ids.Count);
            foreach (int id in ids)
            {
                PWSchedule s = Get(id);
                if (s.Id > 0) l.Add(s);
            }
            return l;
        }

        private static List<PWSchedule> _schedules;

        public static IList<PWSchedule> List
        {
            get
            {
                // Built once and kept until ClearList, sorted by name.
                if (_schedules == null) _schedules = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[Name]", 0));
                return _schedules;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _schedules = null;
            return true;
        }

        public bool Disabled
        {
            get
            {
                object o = this["Disabled"];
                // An int column counts as true when non-zero. Null or DBNull reads as false.
                return o is bool ? (bool)o : (o is int && (int)o != 0);
            }
            set { this["Disabled"] = value; }
        }

        /// <summary>7 x 96 values from Monday 00:00; missing values are 0.</summary>
        public int[] ScheduleValues
        {
            get
            {
                // Index = day × 96 + quarter. Example: Tuesday 08:15 is 1 × 96 + 33 = 129.
                int[] v = new int[7 * VALUES_PER_DAY];
                for (int d = 0; d < 7; d++)
                {
                    object o = this["Day_" + d];
                    // A day with no stored text keeps its 96 zeros.
                    if (o == null || o is DBNull) continue;
                    string[] parts = o.ToString().Split(';');
                    // Values past the 96th are ignored. A shorter day leaves the rest 0.
                    for (int i = 0; i < parts.Length && i < VALUES_PER_DAY; i++)
                    {
                        // A value that does not parse reads as 0, because TryParse sets it to 0 on
                        // failure.
                        int.TryParse(parts[i], out v[d * VALUES_PER_DAY + i]);
                    }
                }
                return v;
            }
            set
            {
                // All seven days are rewritten. value needs at least 7 × 96 entries, or indexing
                // throws, and extra entries are ignored.
                for (int d = 0; d < 7; d++)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < VALUES_PER_DAY; i++)
                    {
                        if (i > 0) sb.Append(';');
                        sb.Append(value[d * VALUES_PER_DAY + i]);
                    }
                    this["Day_" + d] = sb.ToString();
                }
            }
        }

        /// <summary>Appliances that follow it, by their own schedule or their group's.</summary>
        public List<PWAppliance> AssignedAppliances
        {
            get
            {
                List<PWAppliance> l = new List<PWAppliance>();
                // A new list on every read, built by walking every appliance in PWAppliance.List.
                foreach (PWAppliance a in PWAppliance.List)
                {
                    if (a.ActiveSchedule.ScheduleId == Id) l.Add(a);
                }
                return l;
            }
        }
    }
}
