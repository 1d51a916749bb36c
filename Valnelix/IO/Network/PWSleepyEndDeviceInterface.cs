using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A sleeping module (Sense, Scan, Switch): reachable only while it is awake, which it
    /// announces.
    /// </summary>
    public class PWSleepyEndDeviceInterface : PWAbstractSpecialized
    {
        public event EventHandler<PWAnnounceAwakeEventArgs> AnnounceAwake;

        internal PWSleepyEndDeviceInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        public ulong SendSelfRemovalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<ISelfRemovalRequest>(tag, resultHandler, priority);
        }

        /// <summary>
        /// Seconds awake after an announce, minutes asleep, and the maintenance interval in
        /// minutes.
        /// </summary>
        public ulong SendSetSleepBehaviourRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte awakeDuration, int sleepDuration, int maintenanceInterval)
        {
            return Send<ISetSleepBehaviourRequest>(tag, resultHandler, priority, awakeDuration, sleepDuration, maintenanceInterval);
        }

        internal void RaiseAnnounceAwake(PWAnnounceAwakeEventArgs e)
        {
            EventHandler<PWAnnounceAwakeEventArgs> handler = AnnounceAwake;
            if (handler != null)
                handler(this, e);
        }
    }
}
