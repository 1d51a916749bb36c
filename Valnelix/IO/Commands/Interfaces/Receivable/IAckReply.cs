using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// An acknowledge of the stick or a module; the ack code says what it confirms.
    /// </summary>
    public interface IAckReply : IReceivableCommand
    {
        AckCode Ack_Code { get; }
        ulong? SourceMac { get; }
    }
}
