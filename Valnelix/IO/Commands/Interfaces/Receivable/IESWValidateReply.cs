using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// The timestamp of the firmware image a module holds.
    /// </summary>
    public interface IESWValidateReply : IReceivableCommand
    {
        PWEswImageValidationResult Result { get; }
    }
}
