using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Price per unit from a start date, for one kind of data (TariffType, a LogDataType value; with
    /// __TARIFF1 the peak tariff), with the peak hours (LastPeakHour -1: no peak) and the weekdays
    /// they apply to (PeakDays, "12345" = Monday to Friday).
    /// </summary>
    public class PWTariff : PWClassObject
    {
        internal static PWTariff _instance;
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
            _instance = new PWTariff(0);
        }

        public PWTariff()
        {
        }

        public PWTariff(int id)
            : base(id)
        {
            if (Id == 0)
            {
                this["FirstPeakHour"] = this["LastPeakHour"] = -1;
                this["Tariff"] = this["PeakTariff"] = this["CO2PerkWh"] = 0.0;
                this["PeakDays"] = "";
            }
        }

        public PWTariff(Hashtable row)
            : base(row)
        {
        }

        public static PWTariff Get(int id)
        {
            return (PWTariff)PWClassObject.Get(typeof(PWTariff), id);
        }

        /// <summary>The tariff of the type in force at the date; a new tariff (Id 0, no costs) if none.</summary>
        public static PWTariff GetByDate(DateTime date, PWEnum.LogDataType type)
        {
            List<int> ids = _instance.FetchIds(string.Format("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [TariffType]={0} AND [StartDate]<={1}",
                (int)type, PWDBObject.ToSQLDateTime(date)), "[StartDate] DESC", 1);
            return Get(ids.Count > 0 ? ids[0] : 0);
        }

        public static PWTariff GetByName(string name)
        {
            return (PWTariff)PWClassObject.GetByName(typeof(PWTariff), name);
        }

        /// <summary>The tariffs of the type in force at some time in the period.</summary>
        public static IList<PWTariff> GetByPeriod(DateTime from, DateTime until, PWEnum.LogDataType type)
        {
            List<PWTariff> l = new List<PWTariff>();
            PWTariff first = GetByDate(from, type);
            if (first.Id > 0) l.Add(first);
            foreach (int id in _instance.FetchIds(string.Format("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [TariffType]={0} AND [StartDate]>{1} AND [StartDate]<={2}",
                (int)type, PWDBObject.ToSQLDateTime(from), PWDBObject.ToSQLDateTime(until)), "[StartDate]", 0))
            {
                l.Add(Get(id));
            }
            return l;
        }

        private static List<PWTariff> _tariffs;

        public static IList<PWTariff> List
        {
            get
            {
                if (_tariffs == null)
                {
                    _tariffs = new List<PWTariff>();
                    foreach (int id in _instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "[TariffType],[StartDate]", 0)) _tariffs.Add(Get(id));
                }
                return _tariffs;
            }
        }

        public static int Count
        {
            get { return List.Count; }
        }

        public override bool ClearList()
        {
            _tariffs = null;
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

        /// <summary>Whether the time is in the peak hours of a peak day.</summary>
        public bool IsPeakTime(DateTime time)
        {
            return LastPeakHour >= 0 && IsPeakDate(time) && time.Hour >= FirstPeakHour && time.Hour <= LastPeakHour;
        }

        private double Number(string column)
        {
            object o = this[column];
            return o is double ? (double)o : (o is int ? (int)o : 0.0);
        }

        public double Tariff
        {
            get { return Number("Tariff"); }
        }

        public double PeakTariff
        {
            get { return Number("PeakTariff"); }
        }

        public double CO2PerkWh
        {
            get { return Number("CO2PerkWh"); }
        }

        public int FirstPeakHour
        {
            get { return (int)Number("FirstPeakHour"); }
        }

        public int LastPeakHour
        {
            get { return (int)Number("LastPeakHour"); }
        }

        /// <summary>Whether peak hours apply on the day of the date.</summary>
        public bool IsPeakDate(DateTime date)
        {
            object o = this["PeakDays"];
            string days = o == null ? "" : o.ToString();
            // ISO weekday: Monday 1 .. Sunday 7
            int d = date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;
            return days.IndexOf((char)('0' + d)) >= 0;
        }
    }
}
