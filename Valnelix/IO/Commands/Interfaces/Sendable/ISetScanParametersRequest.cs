using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Sets the sensitivity, daylight override and switch delay of a Scan.
    /// </summary>
    public interface ISetScanParametersRequest : ISendableCommand
    {
    }
}
