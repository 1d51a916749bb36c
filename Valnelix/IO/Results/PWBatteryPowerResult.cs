/*
 * Carries a module MAC and a voltage as a raw UInt16, exactly as passed to the internal
 * constructor.
 */
using System;

namespace Valnelix.IO.Results
{
    public class PWBatteryPowerResult : PWCommandResult
    {
        public ulong MacId { get; private set; }
        public UInt16 Volt { get; private set; }

        internal PWBatteryPowerResult(ulong pvMacId, UInt16 pvVolt)
        {
            MacId = pvMacId;
            Volt = pvVolt;
        }
    }
}
