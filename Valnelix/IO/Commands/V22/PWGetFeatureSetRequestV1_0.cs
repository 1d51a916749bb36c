/*
 * Requests the feature set of the sender module as a single-part, high-priority command. The
 * payload is built from the sender's MAC each time the command is sent. It is framed with the
 * header, the command code, a CRC over code and data, and CRLF. Only the feature-set reply is
 * filtered for; its result becomes CommandResult and the command is marked successful.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V22
{
    internal class PWGetFeatureSetRequestV1_0 : IGetFeatureSetRequest
    {
        private const String Command = "005F";

        private ushort _partCount = 1;
        /// <summary>
        /// Stays empty until SendCurrentPart fills it, so a frame built before the first send
        /// carries no payload.
        /// </summary>
        private String Data = String.Empty;

        #region Properties

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return (false); }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendGetFeatureSetDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWGetFeatureSetReplyV1_0); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        #endregion Properties

        #region Methods

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex,
                                                PartCount, RequestProtocol.Retries, RequestProtocol.CommandState,
                                                CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The header is excluded from the CRC; only the command code and payload are
            // checksummed.
            return (RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n");
        }

        public bool SendCurrentPart()
        {
            // The payload is rebuilt before the send call so the frame carries the current sender
            // MAC.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
            // No ACK filter is registered, so only a feature-set reply can complete the command
            // here.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendGetFeatureSetTimeout, true, new PWCommandFilterItem<IGetFeatureSetReply>(ReplyReceived));
            return false;
        }

        private void ReplyReceived(IGetFeatureSetReply pvReply)
        {
            // The reply's result is stored as it is, with no checks.
            CommandResult = pvReply.Result;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        /// <summary>
        /// The command is single-part, so a next part never exists.
        /// </summary>
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotSupportedException();
        }

        public ulong GetHandle()
        {
            return (CommandHandle);
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion Methods
    }
}
