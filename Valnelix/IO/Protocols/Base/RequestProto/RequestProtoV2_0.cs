/*
 * Drives one outgoing V2.0 request through queuing, sending each part, waiting for an ack and
 * replies through a command filter, and reporting every state change. The CommandState setter is
 * the hub. Under the state lock it logs the change, attaches or detaches the received-command
 * handler, tells the filter when a final state is reached and calls the result handler. On Timeout
 * or Error it also records the handler's retry decision. ProcessNextPart sends the current part
 * and waits for that decision, and SendCommandToPort writes the command and waits for the ack and
 * the replies.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Commands.V11;
using Valnelix.IO.Commands.V14;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Commands.V45;
using Valnelix.IO.Commands.V50;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;

namespace Valnelix.IO.Protocols.Base.RequestProto
{
    internal class RequestProtoV2_0 : ProtoV2_0, IRequestProtocol, IDisposable
    {
        /// <summary>
        /// Guards state transitions and is exposed as CommandStateLock; Monitor locks are
        /// reentrant, so the setter can set CommandState again while already holding the lock.
        /// </summary>
        private object _CommandStateLock = new object();
        /// <summary>
        /// Held while the filter is cleared and its items are replaced.
        /// </summary>
        private object _filterSyncObject = new object();
        private PWCommandState _CommandState;

        public ManualResetEvent AckSyncObject
        {
            get { return this._ackSyncObject; }
        }
        /// <summary>
        /// _retrySyncObject is signalled by the setter in Timeout or Error and awaited by
        /// ProcessNextPart; _ackReplySyncObject is set by ReleaseAckReply and awaited by
        /// WaitAckReply.
        /// </summary>
        private ManualResetEvent _ackSyncObject = new ManualResetEvent(false);
        private ManualResetEvent _retrySyncObject = new ManualResetEvent(false);
        private ManualResetEvent _ackReplySyncObject = new ManualResetEvent(false);
        public object CommandStateLock
        {
            get { return _CommandStateLock; }
        }

        public object FilterSyncObject
        {
            get
            {
                return _filterSyncObject;
            }
        }

        private PWRequestPriority _priority;
        private string _headerstr;
        private PWCommandFilterV2_0 _filter;
        private NetworkHandleCallbackDelegate _NetworkDel;

        public RequestProtoV2_0(PWModuleInterface pvSender, ISendableCommand pvSendableCommand)
        {
            this.Sender = pvSender;

            this.SendableCommand = pvSendableCommand;
            // Points the command back at this protocol, so code holding only the command can reach
            // its request protocol.
            SendableCommand.RequestProtocol = this;
            this._filter = new PWCommandFilterV2_0(SendableCommand);
        }

        public ISendableCommand SendableCommand
        {
            get;
            set;
        }
        public PWModuleInterface Sender
        {
            get;
            set;
        }

        #region IRequestProtocol Members

        public object Tag
        {
            get;
            set;
        }

        public PWRequestPriority Priority
        {
            get
            {
                // Default defers to the command's own DefaultPriority; any explicit value
                // overrides it.
                if (_priority == PWRequestPriority.Default)
                    return this.SendableCommand.DefaultPriority;
                else return _priority;
            }
            set { this._priority = value; }
        }

        public ushort Retries
        {
            get;
            set;
        }
        public bool Retry { get; set; }
        public PWCommandResultHandler HandlerDelegate { get; set; }
        public PWNetworkInterface NetworkInterface
        {
            get;
            set;
        }

        public PWCommandState CommandState
        {
            get
            {
                return _CommandState;
            }
            set
            {
                lock (_CommandStateLock)
                {
                    // Assigning the current state again returns at once, with no log, no listener
                    // change and no handler call.
                    if (_CommandState == value)
                    {
                        return; // no action
                    }
                    PWCommandState oldState = _CommandState;
                    _CommandState = value;
                    if (GlobalSettings.WriteCommandStateChangesToDebug && NetworkInterface != null)
                    {
                        // Logs the NetworkHandle of the command's current request protocol, or 0
                        // when that protocol is not a RequestProtoV2_0.
                        RequestProtoV2_0 rp = SendableCommand.RequestProtocol as RequestProtoV2_0;

                        NetworkInterface.LogMessage(string.Format("L{0} N{7}: {1}->{2} ({3}/{4}) Retries:{5} {6}",
                            this.SendableCommand.CommandHandle,
                            oldState,
                            _CommandState,
                            this.SendableCommand.PartIndex,
                            this.SendableCommand.PartCount,
                            this.Retries,
                            _CommandState == PWCommandState.Error ? "Error:" + this.SendableCommand.ErrorMessage :
                            _CommandState == PWCommandState.Timeout && !string.IsNullOrEmpty(this.SendableCommand.ErrorMessage) ? "Reason:" + this.SendableCommand.ErrorMessage : "",
                            rp != null ? rp.NetworkHandle : (ushort)0), PWMessageType.DebugRequestStateChange);
                    }

                    // Listeners are adjusted before the filter and the handler run, so the
                    // subscription already matches the new state.
                    SetListeners();

                    // The filter is also told to finish when WaitingResponse falls back to
                    // Sending, which is the resend path.
                    if (FinalState || (oldState == PWCommandState.WaitingResponse && _CommandState == PWCommandState.Sending))
                    {
                        _filter.FinalStateReached();
                    }
                    try
                    {
                        PWCommandResultEventArgs re = SendableCommand.GetNewResultEventArgs();

                        if (HandlerDelegate != null)
                        {
                            HandlerDelegate(this.Sender, this.SendableCommand.CommandHandle, re);
                        }

                        // A retry counts only in Timeout or Error: Retry is set, Retries is
                        // incremented and the old ErrorMessage is cleared.
                        if (RetryState && re.Retry)
                        {
                            Retry = re.Retry;
                            Retries++;
                            SendableCommand.ErrorMessage = "";
                        }

                        // The signal is sent in every retry state, whether or not a retry was
                        // requested, so ProcessNextPart stops waiting.
                        if (this.RetryState)
                        {
                            _retrySyncObject.Set();
                        }

                    }
                    catch (Exception e)
                    {
                        // An exception from the handler cancels any retry, is logged, and turns
                        // the state into Error through a nested setter call.
                        Retry = false;

                        if (NetworkInterface != null)
                        {
                            
                            NetworkInterface.LogMessage("Delegate error: " +
                                                    e.Message,
                                                    PWMessageType.HostException);
                        }



                        // callback error
                        lock (this._CommandStateLock)
                        {
                            SendableCommand.ErrorMessage = "Callback error. Exception: " + e.Message;
                            CommandState = PWCommandState.Error;
                        }
                    }

                }
            }
        }
        public bool RetryState
        {
            get
            {
                return CommandState == PWCommandState.Timeout || CommandState == PWCommandState.Error;
            }
        }


        public string HeaderString
        {
            get
            {
                if (this._headerstr == null)
                {
                    // The four control characters are built once and cached.
                    char[] data = new char[4] { ControlCharacter.ENQ, ControlCharacter.ENQ, ControlCharacter.ETX, ControlCharacter.ETX };

                    _headerstr = new string(data);
                }
                return _headerstr;
            }
        }

        public ushort? NetworkHandle { get; private set; }

        public bool ProcessNextPart()
        {
            // Retries is reset only for a fresh part and kept across resends the handler asked
            // for; Retry is cleared so only a new decision counts.
            if (!Retry)
                Retries = 0;
            Retry = false;

            // Entering Sending also subscribes this instance to received commands through
            // SetListeners.
            CommandState = PWCommandState.Sending; // Set by Network interface to waiting or success

            bool sendResult = SendableCommand.SendCurrentPart();

            if (SendableCommand.PostSendDelay > 0 && NetworkInterface.SendingMode == PWSendingMode.Sending)
            {
                Thread.Sleep(SendableCommand.PostSendDelay);
            }

            // The command moves to its next part only after a successful send that did not end in
            // Timeout or Error.
            if (sendResult && !this.RetryState)
            {
                SendableCommand.PrepareNextPart();
            }

            if (this.RetryState)
            {
                // wait for retry decision
                _retrySyncObject.WaitOne(1000, false);
            }

            // resend or success
            sendResult =  ((sendResult && !this.RetryState) || (this.RetryState && Retry));
            // Reset so the next call waits for a fresh signal.
            _retrySyncObject.Reset();
            
            return sendResult;
        }

        public bool FinalState
        {
            get
            {
                return this.RetryState || this.CommandState == PWCommandState.Success;
            }
        }

        public bool EndSendingState
        {
            get
            {
                return FinalState || CommandState == PWCommandState.Sending;
            }
        }

        public bool ProcessNextPart(NetworkHandleCallbackDelegate pvNetworkDel)
        {
            // Stored for the parameterless CommandAckReceived, which SendCommandToPort calls once
            // the ack wait has passed.
            this._NetworkDel = pvNetworkDel;
            return this.ProcessNextPart();
        }

        public void Enqueue(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            // Queued is set first: the queue thread may take the command as soon as it is queued.
            CommandState = PWCommandState.Queued;
            if (!NetworkInterface.EnqueueRequest(SendableCommand))
            {
                // A refused enqueue sets ErrorQueuing; in the setter this detaches the listener
                // and notifies the handler.
                CommandState = PWCommandState.ErrorQueuing;
            }
        }

        public void EnqueueRealTime(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            // Queued is set first: the queue thread may take the command as soon as it is queued.
            CommandState = PWCommandState.Queued;
            if (!NetworkInterface.EnqueueRequestRealTime(SendableCommand))
            {
                CommandState = PWCommandState.ErrorQueuing;
            }
        }

        #endregion
        private void NetworkInterface_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            if (this._filter != null)
            {
                // Only acks and replies whose interface the command's ReplyType implements are
                // passed to the filter.
                if (e.ReceivedProtocol.CommandInterface == typeof(IAckReply) || this.SendableCommand.ReplyType.ClassImplementsInterface(e.ReceivedProtocol.CommandInterface))
                {
                    this._filter.NotifyFilter(e.ReceivedProtocol);
                }
            }
            else
            {
                Trace.WriteLine(string.Format("*****************{0} _filter == null: {1}", this.SendableCommand.CommandHandle, this.SendableCommand));
            }

            // When detail logging is on, every received command that has an implementation is
            // logged, whether or not the filter matched it.
            if (GlobalSettings.WriteCommandDetailsToDebug && e.ReceivedProtocol != null && e.ReceivedProtocol.NetworkInterface != null && e.ReceivedProtocol.ReceivedCommand != null)
            {
                e.ReceivedProtocol.NetworkInterface.LogMessage(e.ReceivedProtocol.ToString(),
                        PWMessageType.DebugCommandDetailIn);
            }
        }

        private void SetListeners()
        {
            lock (_CommandStateLock)
            {
                switch (_CommandState)
                {
                    case PWCommandState.Sending:
                        // Removing before adding means repeated Sending states never attach the
                        // handler twice.
                        this.NetworkInterface.OnCommandReceived -= new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);
                        this.NetworkInterface.OnCommandReceived += new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);
                        break;
                    case PWCommandState.Success:
                        this.NetworkInterface.OnCommandReceived -= NetworkInterface_OnCommandReceived;
                        break;
                    // WaitingResponse keeps the subscription made during Sending.
                    case PWCommandState.WaitingResponse:

                        break;
                    // Every other state, such as Queued, Timeout, Error or ErrorQueuing, detaches
                    // the handler.
                    default:
                        this.NetworkInterface.OnCommandReceived -= NetworkInterface_OnCommandReceived;



                        break;
                }
            }
        }

        public void SetDefaultParameters(object tag, PWCommandResultHandler resultHandler , PWRequestPriority priority)
        {
            this.Tag = tag;
            this.HandlerDelegate = resultHandler;
            this.Priority = priority;
        }

        private void CommandAckReceived(IAckReply pvCommand)
        {
            // Acks without a network handle, or with a code outside FirstMCAcks, are ignored. A
            // matching ack records NetworkHandle, turns any code other than HN_OK into Error, and
            // notifies the filter either way.
            if (pvCommand.ReceivedProtocol.NetworkHandle.HasValue == false)
                return;

            if (!this.FirstMCAcks.Contains(pvCommand.Ack_Code))
                return;

            this.NetworkHandle = pvCommand.ReceivedProtocol.NetworkHandle.Value;
            Trace.WriteLine("NCH = " + NetworkHandle.ToString());
            if (pvCommand.Ack_Code != AckCode.HN_OK)
            {
                SendableCommand.ErrorMessage = "AckOK expected, " + pvCommand.Ack_Code.ToString() + " received";
                this.CommandState = PWCommandState.Error;
            }

            this._filter.CommandAckReceived();
        }

        public void SendCommandToPort(int pvTimeout, bool pvCheckCommandAck, params IPWCommandFilterItem[] pvItems)
        {
            lock (FilterSyncObject)
            {
                // clear filter
                this._filter.Clear();

                // The filter's events are reset and the ack item is added before the command is
                // written, so the ack has a matching item.
                this._filter.ResetResetEvents();

                // add Ack to filter
                if (pvCheckCommandAck)
                {
                    this._filter.AddFilterItem(new PWCommandFilterItem<IAckReply>(CommandAckReceived));
                }

                // Cleared so a handle from an earlier send is not reused; the ack handler sets it
                // again.
                NetworkHandle = null;

                // Writing and switching to WaitingResponse happen under the state lock, so another
                // thread's state change cannot run between them.
                lock (CommandStateLock)
                {
                    NetworkInterface.SendCommandToPort(this.SendableCommand);
                    CommandState = PWCommandState.WaitingResponse;
                }
            }

            _ackReplySyncObject.Reset();
            // The ack timeout comes from the settings for the sender's module type; a missing ack
            // sets Timeout and returns before any reply items are added.
            if (pvCheckCommandAck && !this._filter.WaitCommandAck(NetworkInterface.Settings(this.Sender.ModuleType).WaitForAckTimeout))
            {
                CommandState = PWCommandState.Timeout;
                return;
            }
            // Runs the network-handle callback that was passed to ProcessNextPart.
            CommandAckReceived();

            lock (FilterSyncObject)
            {
                // clear and set filter for unhandled commands
                this._filter.Clear();

                // With no reply items the ack alone completes the request: Success, unless the ack
                // already set Error.
                if (pvItems.Length == 0)
                {
                    if (this.CommandState != PWCommandState.Error)
                        this.CommandState = PWCommandState.Success;
                    return;
                }

                this._filter.AddFilterItems(pvItems);
            }
            // Signals threads blocked in WaitAckReply once the reply items are installed.
            this.ReleaseAckReply();
            // Loops until the state is Success, Error, Timeout or back at Sending; each wait is
            // bounded by pvTimeout, and a failed wait sets Timeout.
            while (!this.EndSendingState)
            {
                if (!this._filter.WaitForFinalState(pvTimeout))
                {
                    // timeout
                    CommandState = PWCommandState.Timeout;
                    break;
                }
            }
            
        }

        public void CommandAckReceived()
        {
            if (_NetworkDel != null)
                _NetworkDel();
        }

        public void ResetTimeToWait(int pvNewTimeToWait)
        {
            _filter.ResetTimeToWait(pvNewTimeToWait);
        }
        #region data builder

        /// <summary>
        /// Concatenates one hex encoding per argument according to its type code; booleans give
        /// "01" or "00". PWStringData and BCD values are appended as they are. Signed integers and
        /// other types throw ArgumentException, a null element throws on GetType, and no arguments
        /// give an empty string.
        /// </summary>
        public string BuildData(params object[] pvObjects)
        {
            string val = "";

            for (int i = 0; i < pvObjects.Length; i++)
            {
                switch (Type.GetTypeCode(pvObjects[i].GetType()))
                {
                    case TypeCode.UInt64:
                        val += PWHexEncoding.UInt64ToHexString((ulong)pvObjects[i]);
                        break;
                    case TypeCode.UInt32:
                        val += PWHexEncoding.UInt32ToHexString((uint)pvObjects[i]);
                        break;
                    case TypeCode.Single:
                        val += PWHexEncoding.SingleToHexString((Single)pvObjects[i]);
                        break;
                    case TypeCode.UInt16:
                        val += PWHexEncoding.UInt16ToHexString((ushort)pvObjects[i]);
                        break;
                    case TypeCode.Byte:
                        val += PWHexEncoding.UInt8ToHexString((byte)pvObjects[i]);
                        break;
                    case TypeCode.Boolean:
                        val += ((bool)pvObjects[i]) ? "01" : "00";
                        break;
                    default:
                        if (pvObjects[i] is PWStringData)
                        {
                            PWStringData s = (PWStringData)pvObjects[i];
                            val += s.StringValue;
                        }
                        else if (pvObjects[i] is BCD)
                        {
                            BCD bcd = (BCD)pvObjects[i];
                            val += bcd.Data;
                        }
                        else
                        {
                            throw new ArgumentException("Unknown type (BuildData)");
                        }
                        break;
                }
            }
            return val;
        }


        #endregion
        public new string ToString()
        {
            // The text is this protocol's fields followed by the sendable command's fields.
            string str = PWToStringObject.TypeToString(this);

            if (this.SendableCommand != null)
                str += PWToStringObject.TypeToString(this.SendableCommand);

            return str;
        }

        public void WaitAckReply()
        {
            // Waits at most 1000 ms and only traces a timeout; it never throws and does not report
            // the outcome.
            if (!this._ackReplySyncObject.WaitOne(1000, false))
            {
                Trace.WriteLine("******** NO ACK after 1 sec reply wait timeout");
            }
        }

        public void ReleaseAckReply()
        {
            this._ackReplySyncObject.Set();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing releases the filter and two of the wait handles and drops the
            // network-handle callback.
            if (disposing)
            {
                this._filter.Dispose();

                this._retrySyncObject.Close();
                this._retrySyncObject = null;

                this._NetworkDel = null;

                this._ackSyncObject.Close();
                this._ackSyncObject = null;
            }
        }

        #endregion
    }
}
