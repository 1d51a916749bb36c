using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module's module info.
    /// </summary>
    public interface IModuleInfoReply : IReceivableCommand
    {
        PWModuleInfoResult Result { get; }
    }
}
