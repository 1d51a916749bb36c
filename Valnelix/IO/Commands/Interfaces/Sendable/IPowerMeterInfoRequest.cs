using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a power meter for its current power and pulse counters.
    /// </summary>
    public interface IPowerMeterInfoRequest : ISendableCommand
    {
    }
}
