using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Sends the stick's firmware image on to a module.
    /// </summary>
    public interface IESWSendRequest : ISendableCommand
    {
    }
}
