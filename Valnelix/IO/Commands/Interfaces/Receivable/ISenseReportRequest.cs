using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.Interfaces.Receivable
{
    /// <summary>
    /// A Sense reports humidity and temperature (unsolicited).
    /// </summary>
    public interface ISenseReportRequest : IReceivableCommand
    {
        ulong MacId { get; }
        PWSenseReportResult Result { get; }
    }
}
