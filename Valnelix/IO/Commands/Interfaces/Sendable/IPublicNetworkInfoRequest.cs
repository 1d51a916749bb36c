using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks the stick for the networks it can hear.
    /// </summary>
    public interface IPublicNetworkInfoRequest : ISendableCommand
    {
    }
}
