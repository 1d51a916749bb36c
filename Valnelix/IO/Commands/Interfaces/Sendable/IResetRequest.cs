using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Restarts a module after a delay.
    /// </summary>
    public interface IResetRequest : ISendableCommand
    {
    }
}
