using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;

namespace Valnelix.IO.Network
{
    /// <summary>
    /// The network coordinator (Circle+): a router with a real time clock and the node table.
    /// </summary>
    public class PWNCInterface : PWNRInterface
    {
        internal PWNCInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {
        }

        public ulong SendGetRTCClockInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<IGetRTCClockRequest>(tag, resultHandler, priority);
        }

        /// <summary>
        /// Reads the node table; the result is a PWPopulateCommandResult.
        /// </summary>
        /// <summary>
        /// Lets new modules join the network, or stops letting them; a module that asks to join
        /// then raises RequestJoinPermission on the network.
        /// </summary>
        public ulong SendAllowModulesToJoinRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, bool allow)
        {
            return Send<IAllowJoinRequest>(tag, resultHandler, priority, allow);
        }

        public ulong SendPopulateModulesRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            return Send<IPopulateModulesRequest>(tag, resultHandler, priority);
        }
    }
}
