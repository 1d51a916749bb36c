using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// One entry of the network coordinator's node table.
    /// </summary>
    public interface IPopulateModulesReply : IReceivableCommand
    {
        ulong MacId { get; }
        byte Index { get; }
        byte Count { get; }
    }
}
