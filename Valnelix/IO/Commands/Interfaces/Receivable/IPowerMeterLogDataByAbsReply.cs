using Valnelix.IO.Results.Flash;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A power log entry addressed by absolute hour.
    /// </summary>
    public interface IPowerMeterLogDataByAbsReply : IReceivableCommand
    {
        PWCircleLogDataFlashEntry Result { get; }
    }
}
