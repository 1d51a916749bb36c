/*
 * Drives one sendable command through its request lifecycle over a PWNetworkInterface. Enqueue or
 * EnqueueRealTime hands the command to the network queue. ProcessNextPart then sends a part and
 * decides whether to go on, and SendCommandToPort writes the command and waits for an
 * acknowledgement and for the expected replies. Every state change passes through the CommandState
 * setter, which logs, subscribes to or drops incoming-command events, tells the
 * PWCommandFilterV1_0 when waiting may end, calls the result handler and records retries. Incoming
 * commands reach the filter, whose callbacks and wait methods move the state on, while
 * _retrySyncObject and _ackReplySyncObject let the sending and receiving sides wait on each other.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;
using System.Diagnostics;
using System.Threading;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Protocols.Base.RequestProto
{
    internal class RequestProtoV1_0 : ProtoV1_0, IRequestProtocol, IDisposable
    {
        #region private fields

        /// <summary>
        /// Guards state transitions. SendCommandToPort also holds it around the port write, so a
        /// reply that changes the state on another thread blocks until WaitingResponse has been
        /// set.
        /// </summary>
        private object _CommandStateLock = new object();

        /// <summary>
        /// Held in SendCommandToPort while the filter's items are cleared and replaced, so those
        /// steps are not interleaved with each other.
        /// </summary>
        private object _filterSyncObject = new object();

        /// <summary>
        /// Created in the constructor for this command. It receives every incoming protocol while
        /// the listener is subscribed and provides the ack and final-state waits.
        /// </summary>
        private PWCommandFilterV1_0 _filter;

        private ManualResetEvent _ackSyncObject = new ManualResetEvent(false);
        /// <summary>
        /// Set by the CommandState setter when Timeout or Error is reached. ProcessNextPart waits
        /// on it for up to one second and resets it after each part.
        /// </summary>
        private ManualResetEvent _retrySyncObject = new ManualResetEvent(false);
        /// <summary>
        /// Reset after the command is written to the port and set by ReleaseAckReply once the reply
        /// filter items are installed; WaitAckReply blocks on it.
        /// </summary>
        private ManualResetEvent _ackReplySyncObject = new ManualResetEvent(false);

        private PWCommandState _CommandState;
        private PWRequestPriority _priority;
        private bool _retry;
        private string _headerstr;

        #endregion

        #region public properties
        public System.Threading.ManualResetEvent AckSyncObject
        {
            get { return _ackSyncObject; }
        }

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

        /// <summary>
        /// Timeout and Error are the only states in which a part may be retried, and FinalState
        /// counts them as final too.
        /// </summary>
        private bool RetryState
        {
            get { return CommandState == PWCommandState.Timeout || CommandState == PWCommandState.Error; }
        }

        /// <summary>
        /// Ends the wait loop in SendCommandToPort: either a final state is reached, or the state
        /// moves back to Sending, which the setter also reports to the filter.
        /// </summary>
        protected bool EndSendingState
        {
            get
            {
                return FinalState || CommandState == PWCommandState.Sending;
            }
        }

        public void CommandAckReceived()
        {

        }


        /// <summary>
        /// Setting the current value again does nothing: no log, no listener change, no handler
        /// call. A new value is applied under CommandStateLock, and the handler runs inside that
        /// lock; Monitor locks are re-entrant, so the nested set to Error in the catch block does
        /// not deadlock.
        /// </summary>
        public PWCommandState CommandState
        {
            get
            {
                return _CommandState;
            }
            set
            {
                if (_CommandState == value)
                {
                    return;
                }
                PWCommandState OldState;
                PWCommandResultEventArgs e;
                lock (CommandStateLock)
                { 
                OldState = _CommandState;
                _CommandState = value;
                if (GlobalSettings.WriteCommandStateChangesToDebug && NetworkInterface != null)
                {
                    NetworkInterface.LogMessage(string.Format("L{0} N{7}: {1}->{2} ({3}/{4}) Retries:{5} {6}",
                    SendableCommand.CommandHandle, OldState,
                                _CommandState, SendableCommand.PartIndex, SendableCommand.PartCount, Retries,
                    _CommandState == PWCommandState.Error ? "Error:" + SendableCommand.ErrorMessage : "", SendableCommand.CommandHandle), PWMessageType.DebugRequestStateChange);
                }
                SetListeners();
                // Waking the filter lets WaitForFinalState in SendCommandToPort return. The
                // WaitingResponse-to-Sending case is included because Sending is not final but
                // still ends that loop through EndSendingState.
                if (FinalState || (OldState == PWCommandState.WaitingResponse && _CommandState == PWCommandState.Sending))
                {
                    _filter.FinalStateReached();
                }
                try
                {
                    // The handler is called on every transition, not only on final ones, with
                    // fresh result arguments; whatever Retry they carry after the call is read
                    // below.
                    e = SendableCommand.GetNewResultEventArgs();
                    if (HandlerDelegate != null)
                    {
                        this.HandlerDelegate(this.Sender, SendableCommand.CommandHandle, e);
                    }
                    // A retry request only counts in Timeout or Error. Example: Retries 0, a
                    // timeout, and a handler that sets Retry: Retry becomes true, Retries becomes
                    // 1 and the error text is cleared. ProcessNextPart then keeps that count
                    // because Retry is still true.
                    if (RetryState && e.Retry)
                    {
                        Retry = e.Retry;
                        Retries = (ushort)(Retries + 1);

                        SendableCommand.ErrorMessage = "";
                    }
                    // Wakes ProcessNextPart, which waits on this event before deciding whether to
                    // send the part again.
                    if (RetryState)
                    {
                        _retrySyncObject.Set();
                    }
                }
                catch (Exception ex)
                {
                    // A throwing handler cancels any retry and moves the command to Error. The
                    // state check stops a second failure in the nested set from recursing again.
                    Retry = false;
                    if (NetworkInterface != null)
                    {
                        NetworkInterface.LogMessage("Delegate error: " + ex.Message + ": " + ex.StackTrace, PWMessageType.HostException);
                    }
                    if (_CommandState != PWCommandState.Error)
                    {
                        SendableCommand.ErrorMessage = "Callback error. Exception: " + ex.Message;
                        this.CommandState = PWCommandState.Error;
                    }
                }
                }
            }
        }

        protected bool FinalState
        {
            get
            {
                return RetryState || CommandState == PWCommandState.Success;
            }
        }
        private void SetListeners()
        {
            // Sending removes and then adds the handler, which leaves exactly one subscription,
            // since removing a delegate that is not attached does nothing. WaitingResponse keeps
            // the subscription so replies still arrive, and every other state unsubscribes.
            // NetworkInterface must therefore be set before the first state change.
            switch (_CommandState)
            {
                case PWCommandState.Sending:
                    NetworkInterface.OnCommandReceived -= new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);

                    NetworkInterface.OnCommandReceived += new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);
                    break;
                case PWCommandState.Success:
                    NetworkInterface.OnCommandReceived -= new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);
                    break;
                case PWCommandState.WaitingResponse:
                    break;
                default:
                    NetworkInterface.OnCommandReceived -= new EventHandler<CommandReceivedEventArgs>(NetworkInterface_OnCommandReceived);
                    break;
            }
        }

        /// <summary>
        /// Forwards each incoming protocol to this command's filter, which matches it against the
        /// installed items; the detail log is optional.
        /// </summary>
        private void NetworkInterface_OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            if (_filter != null)
            {

                _filter.NotifyFilter(e.ReceivedProtocol);
            }
            else
            {
                Trace.WriteLine(string.Format("{0} _filter == null: {1}" , SendableCommand.CommandHandle , this));
            }
            if (GlobalSettings.WriteCommandDetailsToDebug && e.ReceivedProtocol != null)
            {
                if (e.ReceivedProtocol.NetworkInterface != null)
                {
                    if (e.ReceivedProtocol.ReceivedCommand != null)
                    {
                        e.ReceivedProtocol.NetworkInterface.LogMessage(e.ReceivedProtocol.ToString(), PWMessageType.DebugCommandDetailIn);
                    }
                }
            }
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

        public object Tag
        {
            get;
            set;
        }

        public ushort Retries
        {
            get;
            set;
        }

        public bool Retry
        {
            get
            {
                return _retry;
            }
            set
            {
                _retry = value;
            }
        }

        public PWCommandResultHandler HandlerDelegate
        {
            get;
            set;
        }

        public PWNetworkInterface NetworkInterface
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// A priority of Default here means the command's own DefaultPriority is reported by
        /// Priority.
        /// </summary>
        public void SetDefaultParameters(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
        {
            Tag = tag;
            HandlerDelegate = resultHandler;
            Priority = priority;
        }

        /// <summary>
        /// Built on first use and cached in _headerstr, so every later call returns the same
        /// four-character instance.
        /// </summary>
        public string HeaderString
        {
            get
            {
                if (_headerstr == null)
                {
                    char[] Ch = new char[4];
                    Ch[0] = '\x05';
                    Ch[1] = '\x05';
                    Ch[2] = '\x03';
                    Ch[3] = '\x03';
                    _headerstr = new String(Ch);
                }
                return _headerstr;
            }
        }

        #endregion

        /// <summary>
        /// NetworkInterface is assigned first because setting CommandState uses its events and
        /// logging. The new state records whether EnqueueRequest accepted the command.
        /// </summary>
        public void Enqueue(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            if (NetworkInterface.EnqueueRequest(SendableCommand))
            {
                CommandState = PWCommandState.Queued;
            }
            else
            {
                CommandState = PWCommandState.ErrorQueuing;
            }

        }
        /// <summary>
        /// Same as Enqueue, but the command goes to the real-time queue.
        /// </summary>
        public void EnqueueRealTime(PWNetworkInterface pvNetworkInterface)
        {
            NetworkInterface = pvNetworkInterface;
            if (NetworkInterface.EnqueueRequestRealTime(SendableCommand))
            {
                CommandState = PWCommandState.Queued;
            }
            else
            {
                CommandState = PWCommandState.ErrorQueuing;
            }
        }

        /// <summary>
        /// Links the command back to this protocol so queues reach it through RequestProtocol, and
        /// gives the command its own filter.
        /// </summary>
        public RequestProtoV1_0(PWModuleInterface pvSender, ISendableCommand pvSendableCommand)
        {
            Sender = pvSender;
            SendableCommand = pvSendableCommand;
            SendableCommand.RequestProtocol = this;
            _filter = new PWCommandFilterV1_0(this.SendableCommand);
        }

        #region receive

        /// <summary>
        /// Sends one part and returns whether the caller should call again. Retries is reset to
        /// zero unless the previous call left Retry set. A null command or any exception gives
        /// false.
        /// </summary>
        public bool ProcessNextPart()
        {
                try
                {
                    if (!this.Retry)
                    {
                        Retries = 0;
                    }
                    if (SendableCommand == null)
                    {
                        return false;
                    }
                    this.Retry = false;
                    // Entering Sending subscribes to incoming commands before the part goes out.
                    CommandState = PWCommandState.Sending;
                    bool Result = SendableCommand.SendCurrentPart();
                    if (SendableCommand.PostSendDelay > 0)
                    {
                        Thread.Sleep(SendableCommand.PostSendDelay);
                    }
                    if (Result && !RetryState)
                    {
                        // Advancing only after a clean send means that a part being retried is
                        // sent again unchanged.
                        SendableCommand.PrepareNextPart();
                    }
                    if (RetryState)
                    {
                        _retrySyncObject.WaitOne(1000, false);

                    }
                    // Example: the send ends in Timeout and the handler set Retry: Result is
                    // false, RetryState true and Retry true, so the call returns true and the same
                    // part is sent again. Timeout without a retry request returns false, and
                    // Success returns true.
                    Result = (Result && !RetryState) || (RetryState && Retry);
                    _retrySyncObject.Reset();

                    return Result;
                }
                catch
                {
                }
                return false;
        }

        /// <summary>
        /// This protocol supports only serial sending, so the parallel send pool's call always ends
        /// in this exception.
        /// </summary>
        public bool ProcessNextPart(NetworkHandleCallbackDelegate pvNetworkDel)
        {
            throw new InvalidOperationException("Parallel processing not allowed in base protocol V1_0");
        }

        #endregion

        #region private state manipulation

        /// <summary>
        /// Works in two phases under FilterSyncObject: first the filter holds only the ack item (if
        /// requested) while the command is written, then it is cleared and given the reply items.
        /// The loop then runs until a final state or Sending is reached, turning into Timeout when
        /// one wait of pvTimeout ms ends without a signal from the filter.
        /// </summary>
        public void SendCommandToPort(int pvTimeout, bool pvCheckCommandAck, params IPWCommandFilterItem[] pvItems)
        {
            lock (FilterSyncObject)
            {
                // Clearing and resetting drop any matches and signals left over from an earlier
                // part.
                _filter.Clear();
                _filter.ResetResetEvents();
                if (pvCheckCommandAck)
                {
                    _filter.AddFilterItem(new PWCommandFilterItem<IAckReply>(this.CommandAckReceived));
                }
                lock (_CommandStateLock)
                {
                    NetworkInterface.SendCommandToPort(SendableCommand);
                    CommandState = PWCommandState.WaitingResponse;
                }
            }
            _ackReplySyncObject.Reset();
            if (pvCheckCommandAck)
            {
                // The ack wait uses the network settings for the sender's module type, not
                // pvTimeout.
                if (!_filter.WaitCommandAck(NetworkInterface.Settings(Sender.ModuleType).WaitForAckTimeout))
                {
                    CommandState = PWCommandState.Timeout;
                    return;
                }
            }
            lock (FilterSyncObject)
            {
                _filter.Clear();
                if (pvItems.Length == 0)
                {
                    // Example: the ack was requested and no reply items were given, so the ack
                    // alone completes the part with Success. An Error already set by a negative
                    // ack is kept.
                    if (CommandState != PWCommandState.Error)
                        CommandState = PWCommandState.Success;
                    return;
                }
                _filter.AddFilterItems(pvItems);
            }
            // Releases a WaitAckReply caller now that the reply filter is in place. The early
            // returns above leave the event reset, so such a caller waits its full second.
            ReleaseAckReply();

            while (!EndSendingState)
            {
                if (!_filter.WaitForFinalState(pvTimeout))
                {
                    CommandState = PWCommandState.Timeout;
                    break;
                }
            }
        }

        /// <summary>
        /// Default defers to the command's DefaultPriority; any other value set here overrides it.
        /// </summary>
        public PWRequestPriority Priority
        {
            get
            {
                if (_priority == PWRequestPriority.Default)
                {
                    return SendableCommand.DefaultPriority;
                }
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }

        /// <summary>
        /// Ack codes outside FirstMCAcks are ignored and do not release the ack wait. A listed code
        /// other than HN_OK sets Error before the waiter is released, so SendCommandToPort sees
        /// Error.
        /// </summary>
        private void CommandAckReceived(IAckReply pvCommand)
        {
            if(!FirstMCAcks.Contains(pvCommand.Ack_Code))
            {
                return;
            }
            if (pvCommand.Ack_Code != AckCode.HN_OK)
            {
                SendableCommand.ErrorMessage = "AckOK expected, " + pvCommand.Ack_Code.ToString() + " received";
                CommandState = PWCommandState.Error;
            }
            else
            {
                Trace.WriteLine("HN_OK received");
            }
            _filter.CommandAckReceived();
        }

        

        /// <summary>
        /// Passes a new wait time to the filter, and does nothing when there is no filter.
        /// </summary>
        public void ResetTimeToWait(int pvTimeToWait)
        {
            if(_filter!=null)
            _filter.ResetTimeToWait(pvTimeToWait);
        }

        #endregion

        /// <summary>
        /// Concatenates one encoding per argument: unsigned integers and Single through
        /// PWHexEncoding, bool as "01" or "00", and PWStringData and BCD as their text. Example:
        /// (true, false) gives "0100". Signed integers, strings and other types throw
        /// ArgumentException, a null element throws when GetType is called, and no arguments give
        /// an empty string.
        /// </summary>
        public string BuildData(params object[] pvObjects)
        {
            string Data = "";
            for (int i = 0; i < pvObjects.Length; i++)
            {
                switch (System.Type.GetTypeCode(pvObjects[i].GetType()))
                {
                    case System.TypeCode.UInt64:
                        Data += PWHexEncoding.UInt64ToHexString((ulong)pvObjects[i]);
                        break;
                    case System.TypeCode.UInt32:
                        Data += PWHexEncoding.UInt32ToHexString((uint)pvObjects[i]);
                        break;
                    case System.TypeCode.Single:
                        Data += PWHexEncoding.SingleToHexString((Single)pvObjects[i]);
                        break;
                    case System.TypeCode.UInt16:
                        Data += PWHexEncoding.UInt16ToHexString((UInt16)pvObjects[i]);
                        break;
                    case System.TypeCode.Byte:
                        Data += PWHexEncoding.UInt8ToHexString((byte)pvObjects[i]);
                        break;
                    case System.TypeCode.Boolean:
                        Data += (bool)pvObjects[i] ? "01" : "00";
                        break;
                    default:
                        if (pvObjects[i] is PWStringData)
                        {
                            PWStringData DataString = (PWStringData)pvObjects[i];
                            Data += DataString.StringValue;
                        }
                        else if (pvObjects[i] is BCD)
                        {
                            BCD bcd = (BCD)pvObjects[i];
                            Data += bcd.Data;
                        }
                        else
                        {
                            throw new ArgumentException("Unknown type (BuildData)");
                        }
                        break;
                }
            }
            return Data;
        }

        /// <summary>
        /// Describes this protocol, followed by its command when there is one.
        /// </summary>
        public string ToString()
        {
            String Result = PWToStringObject.TypeToString(this);
            if (SendableCommand != null)
            {
                Result += PWToStringObject.TypeToString(SendableCommand);
            }
            return Result;
        }

        /// <summary>
        /// Blocks for up to one second until ReleaseAckReply; a timeout is only traced and is not
        /// reported to the caller.
        /// </summary>
        public void WaitAckReply()
        {
            if (!_ackReplySyncObject.WaitOne(1000, false))
            {
                Trace.WriteLine("NO ACK after 1 sec reply wait timeout");
            }
        }

        public void ReleaseAckReply()
        {
            _ackReplySyncObject.Set();
        }

        #region IDisposable Members


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed resources are released: the filter is disposed and two of the events are
        /// closed and their fields set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _filter.Dispose();
                _ackSyncObject.Close();
                _ackSyncObject = null;
                _retrySyncObject.Close();
                _retrySyncObject = null;
            }
        }
        #endregion
    }
}
