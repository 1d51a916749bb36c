using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Lets new modules join the network (or stops letting them).
    /// </summary>
    public interface IAllowJoinRequest : ISendableCommand
    {
    }
}
