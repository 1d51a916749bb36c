using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module's clock.
    /// </summary>
    public interface IGetClockReply : IReceivableCommand
    {
        /// <summary>
        /// The module's mac with its clock time, parsed from the reply.
        /// </summary>
        PWClockInfoResult Result { get; }
    }
}
