using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Sets a module's clock and, when asked, restarts its log.
    /// </summary>
    public interface ISetYearMonthFlashRequest : ISendableCommand
    {
    }
}
