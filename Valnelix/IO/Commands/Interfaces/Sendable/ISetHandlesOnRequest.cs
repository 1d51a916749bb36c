using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Switches the stick to protocol 2.x (frames with network handles).
    /// </summary>
    public interface ISetHandlesOnRequest : ISendableCommand
    {
    }
}
