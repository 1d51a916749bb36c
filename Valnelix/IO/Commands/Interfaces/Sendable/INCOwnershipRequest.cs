using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Claims a network coordinator with the public or the existing key.
    /// </summary>
    public interface INCOwnershipRequest : ISendableCommand
    {
    }
}
