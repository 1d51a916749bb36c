using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A node was removed from the network.
    /// </summary>
    public interface IRemoveNodeReply : IReceivableCommand
    {
        PWRemoveNodeFromNetworkResult Result { get; }
    }
}
