using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a module for its clock.
    /// </summary>
    public interface IGetClockRequest : ISendableCommand
    {
    }
}
