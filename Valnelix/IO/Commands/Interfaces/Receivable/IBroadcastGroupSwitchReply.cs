using System.Collections.Generic;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A group module switched (unsolicited).
    /// </summary>
    public interface IBroadcastGroupSwitchReply : IReceivableCommand
    {
        /// <summary>
        /// The switched value for each port mask; a mask appears at most once.
        /// </summary>
        ulong GroupMacId { get; }
        Dictionary<PWPortMask, byte> Values { get; }
    }
}
