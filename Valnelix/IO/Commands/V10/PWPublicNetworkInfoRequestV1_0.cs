/*
 * Requests public network information with a single-part command that sends no payload. The frame
 * is the header, the command code, a CRC and CRLF. Two reply kinds are filtered: each info reply
 * is added to one result object created in the constructor. An ACK carrying the completion code
 * then publishes that result and marks the command successful. Multi-part sending and extra
 * parameters are not supported.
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

namespace Valnelix.IO.Commands.V10
{
    internal class PWPublicNetworkInfoRequestV1_0 : IPublicNetworkInfoRequest
    {
        private const String Command = "0001";

        private ushort _partCount = 1;
        private String Data = String.Empty;
        /// <summary>
        /// Created once in the constructor and added to by every info reply until the completion
        /// ACK exposes it as CommandResult.
        /// </summary>
        private PWPublicNetworkInfoResult _Result;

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
            get { return RequestProtocol.Sender.Settings.SendPublicNetworkInfoDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWPublicNetworkInfoReplyV1_0); }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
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
            // The CRC covers only the command code and data, not the header. Data is empty here,
            // so the CRC is computed over the command code alone.
            return (RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n");
        }

        public bool SendCurrentPart()
        {
            // Both filters are registered on the same send, so any number of info replies can
            // arrive before the completing ACK.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPublicNetworkInfoTimeout, true, new PWCommandFilterItem<IPublicNetworkInfoReply>(NetworkInfoReceived), new PWCommandFilterItem<IAckReply>(AckReceived));
            return (false);
        }

        public void NetworkInfoReceived(IPublicNetworkInfoReply pvCommand)
        {
            // Called once per info reply; the results pile up in _Result rather than replacing
            // each other.
            _Result.AddInfo(pvCommand.Result);
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // Other ACK codes are ignored here and leave the command state unchanged.
            if (pvCommand.Ack_Code == AckCode.HN_PUBLIC_NETWORK_INFO_COMPLETE)
            {
                CommandResult = _Result;
                RequestProtocol.CommandState = PWCommandState.Success;
            }
        }

        public void PrepareNextPart()
        {
            // The command has exactly one part, so there is never a next part to prepare.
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

        public PWPublicNetworkInfoRequestV1_0()
        {
            _Result = new PWPublicNetworkInfoResult();
        }
    }
}
