/*
 * Builds and sends a one-part reply, command "0007", that carries a permission flag and a MAC
 * value. SetExtraParameters stores the flag and the MAC. SendCurrentPart turns them into Data and
 * hands the command to RequestProtocol for sending. GetStringToSend frames the header, command,
 * data and checksum. SetExtraParameters has to run before SendCurrentPart, or Data is built from
 * the defaults false and 0. RequestProtocol has to be set before any member that reads it, such as
 * PostSendDelay or GetNewResultEventArgs.
 */
using System;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V10
{
    internal class PWJoinPermissionReplyV1_0 : IJoinPermisionReply
    {
        /// <summary>
        /// The flag actually placed in the outgoing data, filled only by SetExtraParameters from
        /// its first argument.
        /// </summary>
        private bool _permission;

        public bool AllowToJoin { get; set; }

        /// <summary>
        /// MAC placed after the permission flag in the data, filled from the second argument of
        /// SetExtraParameters.
        /// </summary>
        private ulong _NRMac;

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone { get { return false; } }

        /// <summary>
        /// Fixed at 1, so PartCount always reports a single-part reply.
        /// </summary>
        private ushort _partCount = 1;
        private string Data = string.Empty;
        /// <summary>
        /// Command number sent right after the header; it is also part of the checksum input
        /// together with Data.
        /// </summary>
        private string Command = "0007";

        public PWJoinPermissionReplyV1_0()
        {
        }

        public ushort PartCount { get { return _partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Read from the sender's settings on each access, so it fails if RequestProtocol has not
        /// been assigned yet.
        /// </summary>
        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendReplyJoinPermissionDelay; } }

        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Immediately; } }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC16 covers only Command + Data, never the header, and the frame ends with CR
            // LF; e.g. header + "0007" + Data + CRC16("0007" + Data) + "\r\n".
            return this.RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt from the current fields on every send, so values changed through
            // SetExtraParameters between sends are used.
            Data = RequestProtocol.BuildData(this._permission, this._NRMac);
            // No reply filter is passed here, and ReplyType is null.
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendJoinPermissionReplyTimeout, true);
            return false;
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly two values are accepted: a bool, then a UInt64. A boxed int MAC such as 5
            // fails the UInt64 check, so 5UL must be passed.
            if (pvParameters.Length != 2)
            {
                throw new ArgumentException("Invalid argument count. Two arguments expected");
            }
            if (!(pvParameters[0] is Boolean) || !(pvParameters[1] is UInt64))
            {
                throw new ArgumentException("Invalid argument types. Bool and UInt64 expected");
            }
            this._permission=(Boolean)pvParameters[0];
            this._NRMac=(UInt64)pvParameters[1];
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
