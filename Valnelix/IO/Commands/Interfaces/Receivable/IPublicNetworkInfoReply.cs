using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// One network the stick can hear.
    /// </summary>
    public interface IPublicNetworkInfoReply : IReceivableCommand
    {
        PWPublicNetworkInfo Result { get; }
    }
}
