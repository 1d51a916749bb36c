using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module's relay position after switching.
    /// </summary>
    public interface ISetRelayReply : IReceivableCommand
    {
        ulong MacId { get; }
        bool RelayOpen { get; }
    }
}
