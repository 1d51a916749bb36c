using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Switches the stick to protocol 1.x (frames without network handles).
    /// </summary>
    public interface ISetHandlesOffRequest : ISendableCommand
    {
    }
}
