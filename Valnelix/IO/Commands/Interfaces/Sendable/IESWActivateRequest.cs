using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Makes a module start its new firmware image after a delay.
    /// </summary>
    public interface IESWActivateRequest : ISendableCommand
    {
    }
}
