using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// The network coordinator's real time clock.
    /// </summary>
    public interface IGetRTCClockReply : IReceivableCommand
    {
        PWClockInfoResult Result { get; }
    }
}
