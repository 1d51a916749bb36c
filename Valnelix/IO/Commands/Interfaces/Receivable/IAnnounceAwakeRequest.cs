using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A sleeping module is awake (unsolicited).
    /// </summary>
    public interface IAnnounceAwakeRequest : IReceivableCommand
    {
        ulong MacId { get; }
        PWWakeupReason Reason { get; }
    }
}
