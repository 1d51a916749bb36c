using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Answers a module's request to join (allowed or not).
    /// </summary>
    public interface IJoinPermisionReply : ISendableCommand
    {
    }
}
