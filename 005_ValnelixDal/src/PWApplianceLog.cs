using System;
using System.Collections;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// Energy of appliances per day (table Appliance_Log), and the bookkeeping of formatted log
    /// lists: usage or production with costs or revenue and CO2, split in off-peak and peak.
    /// </summary>
    public class PWApplianceLog : PWDataObject
    {
        internal static PWApplianceLog _instance;
        internal static string _tablename;

        public override string TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;
            _tablename = GetTableName(GetType());
            _instance = new PWApplianceLog();
        }

        public PWApplianceLog()
        {
        }

        /// <summary>Adds a period to the list and widens the list's dates and value range.</summary>
        public static void AddToList(PWFormattedLogDataList l, PWFormattedLogData item)
        {
            if (l.list.Count == 0 || item.date < l.firstdate) l.firstdate = item.date;
            if (l.list.Count == 0 || item.date > l.lastdate) l.lastdate = item.date;
            double v = item.usage + item.peakusage - item.production - item.peakproduction;
            l.maxvalue = Math.Max(l.maxvalue, v);
            l.minvalue = Math.Min(l.minvalue, v);
            l.list.Add(item);
        }

        /// <summary>Adds energy to a period (peak and off-peak part) with its costs or revenue and
        /// CO2, and to the totals of the list. Negative energy, or a production data type, is
        /// production.</summary>
        public static void AddToData(PWFormattedLogDataList l, PWTariff t_base, PWTariff t_peak, PWFormattedLogData item, double peak, double offpeak)
        {
            bool produced = (item.datatype & PWEnum.LogDataType.Produced) != 0 || peak < 0 || offpeak < 0;
            peak = Math.Abs(peak);
            offpeak = Math.Abs(offpeak);
            double tariff = t_base.Tariff;
            double peaktariff = t_peak.Id > 0 ? t_peak.Tariff : t_base.PeakTariff;
            if (produced)
            {
                item.production += offpeak;
                item.peakproduction += peak;
                item.revenue += offpeak * tariff;
                item.peakrevenue += peak * peaktariff;
                l.totalproduction += offpeak;
                l.totalpeakproduction += peak;
                l.totalrevenue += offpeak * tariff;
                l.totalpeakrevenue += peak * peaktariff;
            }
            else
            {
                item.usage += offpeak;
                item.peakusage += peak;
                item.costs += offpeak * tariff;
                item.peakcosts += peak * peaktariff;
                item.co2emission += offpeak * t_base.CO2PerkWh;
                item.peakco2emission += peak * t_base.CO2PerkWh;
                l.totalusage += offpeak;
                l.totalpeakusage += peak;
                l.totalcosts += offpeak * tariff;
                l.totalpeakcosts += peak * peaktariff;
                l.totalemission += offpeak * t_base.CO2PerkWh;
                l.totalpeakemission += peak * t_base.CO2PerkWh;
            }
        }
    }
}
