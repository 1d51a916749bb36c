using System;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// The readings of a meter reached through a gateway or logger (P1 gateway, pulse logger): its
    /// module, with the meter's totals and current values as last read. The growth of its readings per
    /// hour goes into the appliance log of the module's appliance.
    /// </summary>
    public class PWCustomMeter
    {
        internal static Dictionary<int, PWCustomMeter> _meters = new Dictionary<int, PWCustomMeter>();

        public PWModule Module;
        public double TotalUsage;
        public double TotalProduction;
        public double CurrentUsage;
        public double CurrentProduction;
        public string LastTelegram;
        /// <summary>The hour of the last reading, the reading at its start and the use stored for it.</summary>
        private DateTime _hour;
        private double _hourStart, _hourUsage;

        private PWCustomMeter(PWModule mod)
        {
            Module = mod;
        }

        /// <summary>The meter of the module; null when it was not read in this run.</summary>
        public static PWCustomMeter Find(PWModule mod)
        {
            lock (_meters)
            {
                PWCustomMeter m;
                return _meters.TryGetValue(mod.Id, out m) ? m : null;
            }
        }

        /// <summary>The meter of the module, seen at the date.</summary>
        public static PWCustomMeter CheckMeter(PWModule mod, DateTime seen)
        {
            if (mod.Id <= 0) mod.Store();
            mod.LastSeenDate = seen;
            lock (_meters)
            {
                PWCustomMeter m;
                if (!_meters.TryGetValue(mod.Id, out m)) m = _meters[mod.Id] = new PWCustomMeter(mod);
                return m;
            }
        }

        /// <summary>The meter whose module has the address prefix + serial; the module is made,
        /// with the type and name (the address when null), when there is none.</summary>
        public static PWCustomMeter CheckMeter(int type, string prefix, string serial, string name, DateTime seen)
        {
            PWModule mod = PWModule.GetByAddress(prefix + serial);
            if (mod.Id <= 0)
            {
                mod.MACAddress = prefix + serial;
                mod.Type = type;
                mod.Name = name ?? prefix + serial;
                mod.FirstSeenDate = seen;
                mod.Store();
            }
            return CheckMeter(mod, seen);
        }

        /// <summary>
        /// A reading of the module's meter (kWh or m3; for electricity the net of consumed less
        /// produced) at the date: the hour of the meter's previous reading gets the difference, an
        /// hour below 0 as production, into the log of the module's appliance. The reading's own
        /// hour gets what was counted since its first reading; for a live reading (keepStored, a
        /// meter read now) added to what the log held for the hour, as after a restart. Readings
        /// older than that hour are left out.
        /// </summary>
        public static void CheckMeterUsage(PWModule mod, DateTime date, double reading, PWEnum.LogDataType type, bool keepStored = false)
        {
            PWAppliance appl = mod.Appliance;
            if (appl == null) return;
            PWCustomMeter m = Find(mod) ?? CheckMeter(mod, mod.LastSeenDate);
            DateTime hour = date.Date.AddHours(date.Hour);
            lock (m)
            {
                if (hour < m._hour) return;
                if (hour > m._hour)
                {
                    if (m._hour > DateTime.MinValue) m.SetHourUsage(appl, reading - m._hourStart);
                    m._hour = hour;
                    m._hourUsage = keepStored ? StoredHourUsage(appl, hour) : 0;
                    m._hourStart = reading - m._hourUsage;
                }
                m.SetHourUsage(appl, reading - m._hourStart);
            }
        }

        /// <summary>What the log holds for the hour: usage less production.</summary>
        private static double StoredHourUsage(PWAppliance appl, DateTime hour)
        {
            int type = appl.TariffType;
            return PWApplianceLog.Get(hour.Date, appl.Id, type).GetHour(hour.Hour)
                - PWApplianceLog.Get(hour.Date, appl.Id, type | (int)PWEnum.LogDataType.Produced).GetHour(hour.Hour);
        }

        /// <summary>The use of the hour so far; what was stored for it under the other sign
        /// (usage, production) is cleared, also when the use comes back to 0 from below.</summary>
        private void SetHourUsage(PWAppliance appl, double usage)
        {
            if (_hourUsage * usage < 0 || _hourUsage < 0 && usage == 0) PWApplianceLog.SetHourUsage(appl, _hour, 0, _hourUsage < 0);
            PWApplianceLog.SetHourUsage(appl, _hour, usage, false);
            _hourUsage = usage;
        }
    }
}
