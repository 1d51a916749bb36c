using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a module for its module info.
    /// </summary>
    public interface IModuleInfoRequest : ISendableCommand
    {
    }
}
