using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module answered a ping.
    /// </summary>
    public interface IPingReply : IReceivableCommand
    {
        ulong MacId { get; }
    }
}
