using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module asks to join the network (unsolicited).
    /// </summary>
    public interface IJoinPermissionRequest : IReceivableCommand
    {
        ulong MacId { get; }
    }
}
