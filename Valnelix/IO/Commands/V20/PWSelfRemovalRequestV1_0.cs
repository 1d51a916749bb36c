/*
 * Sends a one-part self-removal request, command "0051", whose data is the MAC of the sending
 * node. It takes no extra parameters. SendCurrentPart builds the data from RequestProtocol.Sender
 * and sends the command with a filter that routes the IAckReply to AckReceived. The command
 * succeeds only when the ack code is HN_ACKREQUESTSELFREMOVALFROMNETWORK; any other code sets it
 * to Error. RequestProtocol must be set before any member reads it.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V20
{
    internal class PWSelfRemovalRequestV1_0 : ISelfRemovalRequest
    {
        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public Results.PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone { get { return false; } }

        private ushort _partCount = 1;
        private string Data = string.Empty;
        /// <summary>
        /// Command number placed after the header; it is also part of the checksum input together
        /// with Data.
        /// </summary>
        private string Command = "0051";

        public PWSelfRemovalRequestV1_0()
        {
        }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Uses the same delay setting as the remove-node command, read from the sender's settings
        /// on each access.
        /// </summary>
        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkDelay; } }

        public Type ReplyType { get { return null; } }
        

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC16 covers Command + Data only; the header is left out of it, and CR LF ends
            // the frame.
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // The MAC is taken from the sender, so the request always names the node that sends
            // it; Data is rebuilt on every send.
            this.Data = RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);
            // The ack filter routes the reply to AckReceived, which decides Success or Error.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkTimeout, true, new PWCommandFilterItem<Commands.Interfaces.Receivable.IAckReply>(this.AckReceived));
            return false;
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotImplementedException();
        }

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }



        /// <summary>
        /// Sent with Immediately priority by default.
        /// </summary>
        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Immediately; } }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #region Private

        private void AckReceived(Commands.Interfaces.Receivable.IAckReply pvAck)
        {
            // Only this specific ack code counts as success; HN_OK is treated as an error here.
            if (pvAck.Ack_Code == AckCode.HN_ACKREQUESTSELFREMOVALFROMNETWORK)
            {
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.ErrorMessage = "Invalid ACK reply";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        #endregion
    }
}
