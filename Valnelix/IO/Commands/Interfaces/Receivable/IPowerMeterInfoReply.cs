using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A power meter's current power and counters.
    /// </summary>
    public interface IPowerMeterInfoReply : IReceivableCommand
    {
        PWPowerMeterInfoResult Result { get; }
    }
}
