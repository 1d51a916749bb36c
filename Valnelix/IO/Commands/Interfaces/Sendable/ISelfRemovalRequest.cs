using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Tells a sleeping module to leave the network.
    /// </summary>
    public interface ISelfRemovalRequest : ISendableCommand
    {
    }
}
