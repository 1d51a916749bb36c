using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a module for the timestamp of the firmware image it holds.
    /// </summary>
    public interface IESWValidateRequest : ISendableCommand
    {
    }
}
