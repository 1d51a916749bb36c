using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// Carries a sendable command through queueing, sending, ack, replies and retries.
    /// </summary>
    public interface IRequestProtocol
    {
        ISendableCommand SendableCommand { get; set; }
        PWModuleInterface Sender { get; set; }
        object Tag { get; set; }
        PWRequestPriority Priority { get; set; }
        ushort Retries { get; set; }
        bool Retry { get; set; }
        PWCommandResultHandler HandlerDelegate { get; set; }
        PWNetworkInterface NetworkInterface { get; set; }
        PWCommandState CommandState { get; set; }
        /// <summary>
        /// HeaderString is the only read-only member. Everything else can be set by whoever builds
        /// the request.
        /// </summary>
        string HeaderString { get; }

        void SetDefaultParameters(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority);
        void Enqueue(PWNetworkInterface pvNetworkInterface);
        void EnqueueRealTime(PWNetworkInterface pvNetworkInterface);
        bool ProcessNextPart();
        bool ProcessNextPart(NetworkHandleCallbackDelegate pvNetworkDel);
        void SendCommandToPort(int pvTimeout, bool pvCheckCommandAck, params IPWCommandFilterItem[] pvItems);
        string BuildData(params object[] pvObjects);
        void ResetTimeToWait(int pvNewTimeToWait);
        void WaitAckReply();
        void ReleaseAckReply();
        void CommandAckReceived();
    }
}
