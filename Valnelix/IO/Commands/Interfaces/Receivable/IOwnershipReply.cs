using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// The answer to an ownership request.
    /// </summary>
    public interface IOwnershipReply : IReceivableCommand
    {
        PWOwnershipResult Result { get; }
    }
}
