using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Reads a log entry (32 bytes) from a module's flash.
    /// </summary>
    public interface IReadFlashRequest : ISendableCommand
    {
    }
}
