using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module has joined the network (unsolicited).
    /// </summary>
    public interface IModuleJoinedRequest : IReceivableCommand
    {
        ulong MacId { get; }
    }
}
