using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// A Sense: reports and logs humidity and temperature.
    /// </summary>
    public class PWSenseInterface : PWSleepyEndDeviceInterface
    {
        public event EventHandler<PWSenseReportEventArgs> SenseReport;

        internal PWSenseInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        /// <summary>
        /// Reads the log at one address. The records reach resultHandler as a PWSenseLogDataResult.
        /// </summary>
        public ulong SendSenseLogRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, ushort logAddress)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, logAddress, Module, typeof(PWSenseLogDataResult));
        }

        internal void RaiseSenseReport(PWSenseReportEventArgs e)
        {
            // The handler is copied first so that an unsubscribe on another thread between the
            // check and the call cannot null it.
            EventHandler<PWSenseReportEventArgs> handler = SenseReport;
            if (handler != null)
                handler(this, e);
        }
    }
}
