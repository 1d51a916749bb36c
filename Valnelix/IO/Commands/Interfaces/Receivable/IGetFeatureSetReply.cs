using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A module's feature set.
    /// </summary>
    public interface IGetFeatureSetReply : IReceivableCommand
    {
        PWGetFeatureSetResult Result { get; }
    }
}
