using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// A single-part request: its data (by default the module's mac) is built on each send, the
    /// stick's ack is awaited, then the filter items. Without filter items the ack completes it.
    /// </summary>
    internal abstract class PWBaseSendableCommand : ISendableCommand
    {
        /// <summary>
        /// Filled by SendCurrentPart before each send, so GetStringToSend called earlier sends the
        /// command with empty data.
        /// </summary>
        private string Data = String.Empty;

        /// <summary>
        /// Must be set before sending; data, timeouts and the sent string are all read through it.
        /// </summary>
        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public virtual bool ExecuteAlone
        {
            get { return false; }
        }

        public virtual ushort PartCount
        {
            get { return 1; }
        }

        public ushort PartIndex { get; protected set; }

        public ulong CommandHandle { get; set; }

        public virtual int SendTimeout
        {
            get { return RequestProtocol.Sender.Settings.SendTimeout; }
        }

        public virtual int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendDelay; }
        }

        public virtual Type ReplyType
        {
            get { return null; }
        }

        public virtual PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        protected abstract string Command { get; }

        protected virtual IPWCommandFilterItem[] FilterItems
        {
            get { return new IPWCommandFilterItem[0]; }
        }

        public virtual string BuildData()
        {
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                                RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC covers only command and data, not the header or the trailing CRLF.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public virtual bool SendCurrentPart()
        {
            // Rebuilt on every send, so parameters set since the previous send are included.
            Data = BuildData();
            RequestProtocol.SendCommandToPort(SendTimeout, true, FilterItems);
            return false;
        }

        public virtual void PrepareNextPart()
        {
            // With the default single part there is no next part; multi-part commands must
            // override this.
            throw new NotSupportedException();
        }

        public virtual void SetExtraParameters(params object[] pvParameters)
        {
            // Commands that take parameters override this; the default accepts none.
            throw new NotSupportedException();
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }
    }
}
