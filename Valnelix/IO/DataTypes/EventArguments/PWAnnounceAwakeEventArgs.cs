using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// Raised when a sleepy end device says it is awake, together with the reason it gives.
    /// </summary>
    public class PWAnnounceAwakeEventArgs : EventArgs
    {
        public PWSleepyEndDeviceInterface Module { get; private set; }
        public PWWakeupReason Reason { get; private set; }

        internal PWAnnounceAwakeEventArgs(PWSleepyEndDeviceInterface pvModule, PWWakeupReason pvReason)
        {
            Module = pvModule;
            Reason = pvReason;
        }
    }
}
