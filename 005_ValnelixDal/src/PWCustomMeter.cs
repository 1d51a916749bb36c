using System;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// The readings of a meter reached through a gateway or logger (P1 gateway, pulse logger): its
    /// module, with the meter's totals and current values as last read. Hourly readings go into the
    /// appliance log of the module's appliance.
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

        /// <summary>The kWh (or m3) of an hour of the module's meter, into its appliance's log.</summary>
        public static void CheckMeterUsage(PWModule mod, DateTime hour, double usage, PWEnum.LogDataType type)
        {
            PWAppliance appl = mod.Appliance;
            if (appl == null) return;
            PWApplianceLog.SetHourUsage(appl, hour, usage, (type & PWEnum.LogDataType.Produced) != 0);
        }
    }
}
