using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Switches the relays of a group of modules at once.
    /// </summary>
    public interface IBroadcastGroupSwitchRequest : ISendableCommand
    {
    }
}
