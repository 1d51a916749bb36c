using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A power meter's calibration.
    /// </summary>
    public interface ICalibrationReply : IReceivableCommand
    {
        PWModuleCalibrationInfoResult Result { get; }
    }
}
