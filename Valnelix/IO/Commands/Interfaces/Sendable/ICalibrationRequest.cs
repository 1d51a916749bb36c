using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Sendable
{
    /// <summary>
    /// Asks a power meter for its calibration.
    /// </summary>
    public interface ICalibrationRequest : ISendableCommand
    {
    }
}
