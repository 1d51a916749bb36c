using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// A request to the device: it builds its frame, sends its parts through its request
    /// protocol and turns the replies into its CommandResult.
    /// </summary>
    public interface ISendableCommand : IQueueItem, IPluginVersion
    {
        IRequestProtocol RequestProtocol { get; set; }
        PWCommandResult CommandResult { get; set; }
        string ErrorMessage { get; set; }
        bool ExecuteAlone { get; }
        ushort PartCount { get; }
        ushort PartIndex { get; }
        ulong CommandHandle { get; set; }
        int PostSendDelay { get; }
        Type ReplyType { get; }
        PWRequestPriority DefaultPriority { get; }

        PWCommandResultEventArgs GetNewResultEventArgs();
        string GetStringToSend();

        /// <summary>
        /// Sends the current part; true when a next part follows.
        /// </summary>
        bool SendCurrentPart();
        void PrepareNextPart();
        void SetExtraParameters(params object[] pvParameters);
    }
}
