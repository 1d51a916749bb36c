using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks the network coordinator for its real time clock.
    /// </summary>
    public interface IGetRTCClockRequest : ISendableCommand
    {
    }
}
