using Valnelix.Dal;

namespace Valnelix.Core.Commands
{
    /// <summary>
    /// A request for one block (address) of a module's flash log; FollowUp is the request for the
    /// next block sent with it.
    /// </summary>
    internal class LogDataCommand : ApiCommand
    {
        internal ushort BlockNr;
        internal LogDataCommand FollowUp;

        internal LogDataCommand(PWModule mod, ushort address)
            : base(APICOMMAND.LOG_DATA, mod)
        {
            BlockNr = address;
            Name = string.Format("Log {0} '{1}'", address, mod.Name);
        }
    }
}
