using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module has received (or failed to receive) the firmware image.
    /// </summary>
    public interface IESWSendReply : IReceivableCommand
    {
        ulong MacId { get; }
        bool Succeeded { get; }
    }
}
