using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Module info: clock, log address, relay, mains frequency, part number, firmware timestamp
    /// and type. Version is the protocol the firmware speaks, from the command code table; it is
    /// null for firmware the table does not know.
    /// </summary>
    public class PWModuleInfoResult : PWCommandResult
    {
        public PWModuleInterface Module { get; private set; }
        public PWClockInfo YearMonthMinute { get; private set; }
        public uint Flash { get; private set; }
        public bool RelayOpen { get; private set; }
        public PWBasicModuleHz Hz { get; private set; }
        public string PN { get; private set; }
        public DateTime? Timestamp { get; private set; }
        public PWModuleType ModuleType { get; private set; }
        public PWComplexVersion Version { get; private set; }

        internal PWModuleInfoResult(PWModuleInterface pvModule, PWClockInfo pvYearMonthMinute, uint pvFlash, bool pvRelayOpen, PWBasicModuleHz pvHz, string pvPN, DateTime? pvTimestamp, PWModuleType pvModuleType)
        {
            Module = pvModule;
            YearMonthMinute = pvYearMonthMinute;
            Flash = pvFlash;
            RelayOpen = pvRelayOpen;
            Hz = pvHz;
            PN = pvPN;
            Timestamp = pvTimestamp;
            ModuleType = pvModuleType;
            if (pvTimestamp.HasValue)
                Version = ProtocolDefinition.Instance.GetFirstProtocolVersionFromTimestamp(pvModuleType, pvTimestamp.Value);
        }
    }
}
