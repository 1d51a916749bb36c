/*
 * Sends a one-part broadcast group switch request, command "0047", that sets up to four relays of
 * a group to one position. SetExtraParameters checks and stores the group MAC, the requested
 * position and the port mask. SendCurrentPart builds the data as the group MAC followed by one
 * relay-number and position pair per active port. It then sends the command with a filter that
 * routes the IAckReply to AckReceived. AckReceived sets the final command state: Success for
 * HN_OK, Error otherwise. SetExtraParameters must run before SendCurrentPart, and RequestProtocol
 * must be set before any member reads it.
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
    internal class PWBroadcastGroupSwitchRequestV1_0 : IBroadcastGroupSwitchRequest
    {
        public bool RelayOpen { get; private set; }

        public ulong GroupMac { get; private set; }

        /// <summary>
        /// Set of ports to switch; SetExtraParameters rejects an empty mask and masks with more
        /// than four active ports.
        /// </summary>
        public PWPortMask PortMask { get; private set; }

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
        private string Command = "0047";

        public PWBroadcastGroupSwitchRequestV1_0()
        {
        }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Read from the sender's settings on each access, which requires RequestProtocol to be
        /// set.
        /// </summary>
        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendSetBroadcastGroupRelayPositionDelay; } }

        public Type ReplyType { get { return null; } }

        // in the original protocol message, a broadcast switch group command is meant to switch one or more sockets of a group ON
        // this class' version switches one or more sockets to the same position (in Open or Closed)
        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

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
            // Data restarts from the group MAC on every call, so a resend does not pile up relay
            // pairs from an earlier send.
            this.Data = RequestProtocol.BuildData(this.GroupMac);
            int portCount = 0;
            // Example: ports 1 and 3 with RelayOpen true give Data = MAC + BuildData(1, false) +
            // BuildData(3, false).
            foreach(byte RelayNr in PortMaskCalculator.ActivePortNumbers(this.PortMask))
            {
                // Ports past the fourth are dropped here without error; SetExtraParameters already
                // rejects such masks.
                if (portCount < (4))
                {
                    // maximum four ports, set the relay, and reverse the setting (open->close and vice versa)
                    Data += RequestProtocol.BuildData(RelayNr, !this.RelayOpen);
                    portCount++;
                }
            }
            

            // The ack filter hands the matching IAckReply to AckReceived, which sets the command
            // state; the timeout comes from the sender's settings.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetBroadcastGroupRelayPositionTimeout, false, new PWCommandFilterItem<Commands.Interfaces.Receivable.IAckReply>(this.AckReceived));
            return false;
        }
        public void AckReceived(Commands.Interfaces.Receivable.IAckReply pvCommand)
        {
            // Only HN_OK counts as success; any other ack code marks the command as failed with a
            // message.
            if (pvCommand.Ack_Code == AckCode.HN_OK) {
                this.RequestProtocol.CommandState = PWCommandState.Success;
            } else {
                this.ErrorMessage = "Invalid ack received";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // needs three parameters:
            // GroupMac (UInt64)
            // RelayOpen (bool)
            // PortMask (PWPortMask mask)
            if (pvParameters.Length != 3)
            {
                // The type checks need exact boxed types: an int group MAC fails the UInt64 test
                // and must be passed as a ulong.
                throw new ArgumentException("Invalid argument count. Three arguments expected");
            }
            if (!(pvParameters[0] is UInt64))
            {
                throw new ArgumentException("Invalid first argument type. Expecting UInt64");
            }
            if (!(pvParameters[1] is Boolean))
            {
                throw new ArgumentException("Invalid second argument type. Expecting bool");
            }
            if (!(pvParameters[2] is PWPortMask))
            {
                throw new ArgumentException("Invalid third argument type. Expecting PWPortMask");
            }

            // All three values are stored before the mask checks, so when the mask is rejected,
            // GroupMac and RelayOpen still hold the new values.
            this.GroupMac = (UInt64)pvParameters[0];
            this.RelayOpen = (bool)pvParameters[1];
            this.PortMask = (PWPortMask)pvParameters[2];
            // check validity of portmask argument
            if (this.PortMask == PWPortMask.None)
            {
                throw new ArgumentException("Invalid portmask argument. Specify at least one valid portmask");
            }
            // Example: a mask with five active ports gives a count of 5 and throws.
            if (PortMaskCalculator.ActivePortNumbers(this.PortMask).Count > 4)
            {
                throw new ArgumentException("Too many portmasks entered. Maximum is four");
            }
        }

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
