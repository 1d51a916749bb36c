using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Switches a module's relay.
    /// </summary>
    public interface ISetRelayRequest : ISendableCommand
    {
    }
}
