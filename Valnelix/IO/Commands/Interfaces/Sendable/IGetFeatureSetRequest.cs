using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a module for its feature set.
    /// </summary>
    public interface IGetFeatureSetRequest : ISendableCommand
    {
    }
}
