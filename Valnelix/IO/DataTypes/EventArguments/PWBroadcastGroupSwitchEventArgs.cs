using System;
using System.Collections.Generic;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// A group module switched: its mac and the value per port.
    /// </summary>
    public class PWBroadcastGroupSwitchEventArgs : EventArgs
    {
        public ulong GroupMacId { get; private set; }
        public Dictionary<PWPortMask, byte> Values { get; private set; }

        internal PWBroadcastGroupSwitchEventArgs(ulong pvGroupMacId, Dictionary<PWPortMask, byte> pvValues)
        {
            GroupMacId = pvGroupMacId;
            Values = pvValues;
        }
    }
}
