using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks the stick for its mac, protocol versions and whether its network stack is up.
    /// </summary>
    public interface IStackStatusRequest : ISendableCommand
    {
    }
}
