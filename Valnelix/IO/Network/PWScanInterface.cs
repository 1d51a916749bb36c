using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.Scan;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A Scan (motion sensor): logs the motion it switched on.
    /// </summary>
    public class PWScanInterface : PWSleepyEndDeviceInterface
    {
        internal PWScanInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        /// <summary>
        /// Sets the motion sensitivity, whether it also switches in daylight, and the delay in
        /// minutes before it switches off.
        /// </summary>
        public ulong SendSetScanParametersRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWScanSensitivityMode sensitivity, PWScanDaylightOverride daylightOverride, byte switchOffDelay)
        {
            return Send<ISetScanParametersRequest>(tag, resultHandler, priority, sensitivity, daylightOverride, switchOffDelay);
        }

        public ulong SendScanLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort logAddress)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, logAddress, Module, typeof(PWScanLogDataResult));
        }
    }
}
