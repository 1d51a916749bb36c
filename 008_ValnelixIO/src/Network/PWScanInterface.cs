using Valnelix.IO.DataTypes;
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

        public ulong SendScanLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort logAddress)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, logAddress, Module, typeof(PWScanLogDataResult));
        }
    }
}
