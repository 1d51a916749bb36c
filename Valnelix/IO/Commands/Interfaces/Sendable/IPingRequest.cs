using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Checks that a module answers.
    /// </summary>
    public interface IPingRequest : ISendableCommand
    {
    }
}
