using Valnelix.IO.Results.Flash;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A log entry (32 bytes) read from a module's flash.
    /// </summary>
    public interface IReadFlashReply : IReceivableCommand
    {
        PWFlashEntry Result { get; }
    }
}
