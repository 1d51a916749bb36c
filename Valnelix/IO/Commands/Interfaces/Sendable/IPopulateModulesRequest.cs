using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks the network coordinator for its node table.
    /// </summary>
    public interface IPopulateModulesRequest : ISendableCommand
    {
    }
}
