using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// The stick's stack status.
    /// </summary>
    public interface IStackStatusReply : IReceivableCommand
    {
        PWStackStatusResult Result { get; }
    }
}
