/*
 * Schedules queued commands onto the network in one of two modes chosen at construction. Serial
 * mode sends one part per worker call, choosing between a current real-time command and a current
 * normal command. Parallel mode moves commands from the base queues into _SendingQueue, records in
 * _CommandsOnline the MAC of each module with a command in progress (at most three), and hands
 * parts to a SendPool of three worker threads. Commands that must run alone, or that go to a
 * CirclePlus module, are sent on the queue's own thread instead. AssignAndSend and the pool
 * threads meet through two events and callbacks that requeue unfinished commands or release their
 * MAC.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using System.Diagnostics;
using System.Threading;
using Valnelix.IO.Protocols.Base.DeviceProto;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Queue
{
    internal class PWRequestQueueV2_0 : PWRequestQueue
    {

        #region private fields

        /// <summary>
        /// Set only in the constructor; every parallel-only field stays null in serial mode.
        /// </summary>
        private bool SendingParallel = false;
        private const int _MaxOnline = 3;
        /// <summary>
        /// MAC ids of modules whose command is between dequeue and its last part. This keeps one
        /// command per module in flight and caps them at _MaxOnline; access is locked on the list
        /// itself.
        /// </summary>
        private List<ulong> _CommandsOnline = new List<ulong>();

        /// <summary>
        /// Commands ready for their next part; unfinished commands come back here through
        /// ProcessNextPartCallback.
        /// </summary>
        private PWGenericQueue<ISendableCommand> _SendingQueue;
        /// <summary>
        /// Reset before a command is assigned and set by NetworkHandleCallback; AssignAndSend waits
        /// on it.
        /// </summary>
        private ManualResetEvent _NetworkLock;
        /// <summary>
        /// Set once the assignment has finished; NetworkHandleCallback waits on it so it cannot
        /// release AssignAndSend before that wait has started.
        /// </summary>
        private ManualResetEvent _AckSyncLock;

        private SendPool _WorkerPool;

        #endregion

        #region constructor

        internal PWRequestQueueV2_0(PWNetworkInterface pvNetworkInterface, PWSendingMode pvSendingMode)
            : base(pvNetworkInterface)
        {
            if (pvSendingMode == PWSendingMode.Parallel)
            {
                SendingParallel = true;
            }
            if (SendingParallel)
            {
                InitParallelSending();
            }
        }

        #endregion

        #region base functions

        /// <summary>
        /// In parallel mode this reports work whenever _SendingQueue has items, or a slot is free
        /// and a base queue has items. Otherwise it reports work only when the head command must
        /// run alone (ExecuteAlone or CirclePlus) and nothing is online. Example: three MACs
        /// online, normal commands waiting and _SendingQueue empty: false.
        /// </summary>
        protected override bool Condition()
        {
            if (SendingParallel)
            {
                if (_SendingQueue == null)
                {
                    return false;
                }

                ISendableCommand LastCommand = null;
                lock (locker)
                {
                    LastCommand = Peek();
                }
                if (!_SendingQueue.HasItems)
                {
                    if (_CommandsOnline.Count >= _MaxOnline || !DefaultHasItems() && !RealTimeHasItems())
                    {
                        if (LastCommand != null )
                        {
                            if (LastCommand.ExecuteAlone || LastCommand.RequestProtocol.Sender.ModuleType == ModuleType.CirclePlus)
                            {
                                return _CommandsOnline.Count == 0 || _SendingQueue.HasItems;
                            }
                        }
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // Serial mode has work while either current command is set or either base queue
                // has items.
                return (_NormalCommand != null || DefaultHasItems()) 
                    || (_RealTimeCommand != null || RealTimeHasItems());
            }
        }

        protected override void WorkerMethod()
        {
            if (SendingParallel)
            {
                WorkerMethodParallel();
            }
            else
            {
                WorkerMethodSerial();
            }
        }

        /// <summary>
        /// Pool threads are stopped before the base worker.
        /// </summary>
        public override void Stop()
        {
            if (_WorkerPool != null)
            {
                _WorkerPool.Stop();
            }
            base.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            // _NetworkLock is non-null only after InitParallelSending, so serial instances skip
            // closing the events.
            if (disposing && _NetworkLock != null)
            {
                _NetworkLock.Close();
                _NetworkLock = null;
                _AckSyncLock.Close();
                _AckSyncLock = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region New Parallel Job Processing

        private void InitParallelSending()
        {
            _SendingQueue = new PWGenericQueue<ISendableCommand>(6);

            // When enabled, the skip test handed to the base queue reports whether a MAC is
            // already in _CommandsOnline.
            if( GlobalSettings.SkipActiveModuleOnDequeue)
            {
                SkipMacOnDequeue = new SkipMacOnDequeueTestDelegate(OnSkipMacOnDequeueTest);
            }

            // Starts set, so nothing is held on it before the first assignment.
            _NetworkLock = new ManualResetEvent(true);
            _WorkerPool = new SendPool(_MaxOnline);
            _AckSyncLock = new ManualResetEvent(false);

        }

        /// <summary>
        /// Each call moves at most one command out of the base queues and then tries to assign one
        /// part. A head command whose module is already online, or that must run alone while others
        /// are online, stays queued, and the call only assigns from _SendingQueue.
        /// </summary>
        protected void WorkerMethodParallel()
        {
            if (_CommandsOnline.Count < _MaxOnline)
            {
                ISendableCommand command = Peek();
                if (command != null)
                {
                    if (_CommandsOnline.Contains(command.RequestProtocol.Sender.MacId)
                        || ((command.ExecuteAlone
                            || command.RequestProtocol.Sender.ModuleType == ModuleType.CirclePlus) && _CommandsOnline.Count > 0))
                    {
                        // module command is already working or
                        // Running alone and circleplus is active
                        AssignAndSend();
                        return;
                    }
                }

                command = Dequeue();
                if (command != null)
                {
                    // Normal commands take a slot keyed by their MAC and wait in _SendingQueue for
                    // a pool thread.
                    if (!(command.ExecuteAlone || command.RequestProtocol.Sender.ModuleType == ModuleType.CirclePlus))
                    {

                        lock (_CommandsOnline)
                        {
                            _CommandsOnline.Add(command.RequestProtocol.Sender.MacId);
                        }
                        _SendingQueue.Enqueue(command);
                        SignalConditionChanged();
                    }
                    else
                    {
                        // Commands that must run alone are sent part by part on this thread until
                        // ProcessNextPart returns false; they take no slot in _CommandsOnline.
                        while (command.RequestProtocol.ProcessNextPart())
                        {
                            Trace.WriteLine("ProcessNextPart: Part Alone ");
                        }
                        if (command.PostSendDelay > 0)
                        {
                            // Blocks pool assignment for the same delay. Example: PostSendDelay
                            // 200 means no part is assigned to a pool thread for 200 ms.
                            _WorkerPool.CantAssignUntil = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, command.PostSendDelay));
                            Thread.Sleep(command.PostSendDelay);
                        }
                    }
                }
            }

            AssignAndSend();
        }

        /// <summary>
        /// Everything after the CanAssignCommand check runs under the pool lock, so
        /// ProcessNextPartCallback on pool threads waits until this method returns. Both events are
        /// reset before assigning, so only this command's network callback can release the wait,
        /// and setting _AckSyncLock afterwards lets that callback proceed. The wait is bounded by
        /// the sender's WaitForAckTimeout, and a timeout is only traced.
        /// </summary>
        private void AssignAndSend()
        {
            ISendableCommand command = null;
            if (_SendingQueue.HasItems)
            {
                lock (_WorkerPool)
                {
                    if (_WorkerPool.CanAssignCommand)
                    {
                        command = _SendingQueue.Dequeue();
                        NetworkHandleCallbackDelegate NetHandler = new NetworkHandleCallbackDelegate(NetworkHandleCallback);
                        ProcessNextPartCallbackDelegate ProcesHandler = new ProcessNextPartCallbackDelegate(ProcessNextPartCallback);

                        _AckSyncLock.Reset();
                        _NetworkLock.Reset();
                        _WorkerPool.AssignCommand(command, NetHandler, ProcesHandler);
                        Trace.WriteLine("Waiting Netw");

                        _AckSyncLock.Set();

                        if (!_NetworkLock.WaitOne(command.RequestProtocol.Sender.Settings.WaitForAckTimeout, false))
                        {
                            Trace.WriteLine(command.CommandHandle.ToString() + "ERROR! Waiting Netw");
                        }
                        else
                        {
                            // After the callback, the configured extra delay passes before the
                            // next assignment can start.
                            Thread.Sleep(GlobalSettings.DelayAfterNetworkHandleReceived);
                        }
                        Trace.WriteLine("done Waiting Netw");
                        return;
                    }
                }
            }
            // Nothing could be assigned, so a short sleep keeps the worker loop from spinning.
            Thread.Sleep(20);
        }

        private bool OnSkipMacOnDequeueTest(ulong pvMac)
        {
            bool Result;
            lock(_CommandsOnline)
            {
                Result = _CommandsOnline.Contains(pvMac);
            }
            return Result;
        }


        /// <summary>
        /// Runs on a pool thread after each part. pvMoreParts true puts the command back in
        /// _SendingQueue with its MAC still online; false frees the slot and starts the post-send
        /// delay window. Either way the base worker is woken to re-check Condition.
        /// </summary>
        private void ProcessNextPartCallback(ISendableCommand pvSubject, bool pvMoreParts)
        {
            if (_WorkerPool != null)
            {
                lock (_WorkerPool)
                {
                    if (pvMoreParts)
                    {
                        _SendingQueue.Enqueue(pvSubject);
                    }
                    else
                    {
                        lock (_CommandsOnline)
                        {
                            _CommandsOnline.Remove(pvSubject.RequestProtocol.Sender.MacId);
                        }
                        if (pvSubject.PostSendDelay > 0)
                        {
                            _WorkerPool.CantAssignUntil = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, pvSubject.PostSendDelay));
                        }
                    }
                    SignalConditionChanged();
                }
            }
            else
            {
                NetworkInterface.LogMessage("Workerpool is null", PWMessageType.IOException);
            }
        }

        /// <summary>
        /// Runs on a pool thread while AssignAndSend waits. It waits up to one second for the
        /// assignment to finish, then releases AssignAndSend.
        /// </summary>
        private void NetworkHandleCallback()
        {
            _AckSyncLock.WaitOne(1000, true);
            _NetworkLock.Set();
        }

        #endregion

        #region Old alternating job processing

        /// <summary>
        /// Serial mode keeps one real-time and one normal command current; real-time parts always
        /// go first and each call sends one part. A command not yet marked Queued (still Unsent) is not processed.
        /// When neither side has work it sleeps 50 ms.
        /// </summary>
        protected void WorkerMethodSerial()
        {
            if (_RealTimeCommand == null && RealTimeHasItems())
            {
                _RealTimeCommand = DequeueRealTime();
            }
            if (_NormalCommand == null && DefaultHasItems())
            {
                _NormalCommand = DequeueNormal();
            }

            if (_RealTimeCommand != null && _RealTimeCommand.RequestProtocol.CommandState != PWCommandState.Unsent)
            {
                // A false return drops the command so the next call dequeues another one.
                _RealTimeCommand = _RealTimeCommand.RequestProtocol.ProcessNextPart() ? _RealTimeCommand : null;
                return;
            }
            if (_NormalCommand != null && _NormalCommand.RequestProtocol.CommandState != PWCommandState.Unsent)
            {
                _NormalCommand = _NormalCommand.RequestProtocol.ProcessNextPart() ? _NormalCommand : null;
                return;
            }
            System.Threading.Thread.Sleep(50);

        }

        #endregion

        /// <summary>
        /// Fixed set of worker threads, started in the constructor, together with a time before
        /// which no part may be assigned.
        /// </summary>
        internal class SendPool
        {
            #region private fields

            private List<SendPoolThread> _Pool;
            private DateTime _CantAssignUntil;

            #endregion

            #region public methods

            /// <summary>
            /// Entries are set to null after stopping, and CanAssignCommand then finds no usable
            /// thread and returns false.
            /// </summary>
            public void Stop()
            {
                if (_Pool != null)
                {
                    for (int i = 0; i < _Pool.Count; i++)
                    {
                        if (_Pool[i] != null)
                        {
                            _Pool[i].Stop();
                            _Pool[i] = null;
                        }
                    }
                }
            }

            #endregion

            #region internal properties

            internal IList<SendPoolThread> Pool
            {
                get { return _Pool; }
            }

            #endregion

            #region public properties

            internal DateTime CantAssignUntil
            {
                get
                {
                    return _CantAssignUntil;
                }
                set
                {
                    _CantAssignUntil = value;
                    Trace.WriteLine(string.Format("Post delay ({2:mm\\:ss\\.fff}): Start: {0:mm:ss.fff} Until {1:mm:ss.fff}", DateTime.Now, value, value - DateTime.Now));
                }
            }

            /// <summary>
            /// True only outside the post-send window and while some non-null thread is idle; a
            /// thread that is not running counts as busy through Active.
            /// </summary>
            public bool CanAssignCommand
            {
                get
                {
                    lock (_lock)
                    {
                        if (CantAssignUntil >= DateTime.Now || _Pool == null)
                        {
                            return false;
                        }
                        else
                        {
                            for (int i = 0; i < _Max; i++)
                            {
                                if (_Pool[i] != null && !_Pool[i].Active)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                }
            }

            #endregion

            #region constructors

            /// <summary>
            /// pvMax replaces the field initializer's value of 1, because field initializers run
            /// before the constructor body.
            /// </summary>
            public SendPool(int pvMax)
            {
                _Max = pvMax;
                _Pool = new List<SendPoolThread>();
                for (int i = 0; i < _Max; i++)
                {
                    SendPoolThread Thread = new SendPoolThread();
                    Thread.Start("Send-Pool, " + i.ToString());
                    _Pool.Add(Thread);
                }
            }

            #endregion

            private int _Max = 1;

            private object _lock = new object();

            /// <summary>
            /// Gives the command to the first idle thread. If none is idle the command is not
            /// assigned, so callers check CanAssignCommand first under the same pool lock.
            /// </summary>
            public void AssignCommand(ISendableCommand pvCommand, NetworkHandleCallbackDelegate pvNetHandler, ProcessNextPartCallbackDelegate pvProcesHandler)
            {
                lock (_lock)
                {
                    for (int i = 0; i < _Max; i++)
                    {
                        if (!_Pool[i].Active)
                        {
                            _Pool[i].AssignCommand(pvCommand, pvNetHandler, pvProcesHandler);
                            return;
                        }
                    }
                }
            }

            internal class SendPoolThread : Workers.PWAbstractWorkerThread
            {
                #region private fields

                private ISendableCommand _command;
                private NetworkHandleCallbackDelegate _NetHandler;
                private ProcessNextPartCallbackDelegate _ProcesHandler;
                private bool _Active;

                #endregion

                #region public properties

                /// <summary>
                /// Storing the command makes Condition true, and SignalConditionChanged wakes the
                /// thread to run WorkerMethod.
                /// </summary>
                public void AssignCommand(ISendableCommand pvCommand, NetworkHandleCallbackDelegate pvNetHandler, ProcessNextPartCallbackDelegate pvProcesHandler)
                {
                    lock (_locked)
                    {
                        _command = pvCommand;
                        _NetHandler = pvNetHandler;
                        _ProcesHandler = pvProcesHandler;
                    }
                    SignalConditionChanged();
                }

                #endregion

                #region ovrride base functions

                protected override bool Condition()
                {
                    lock (_locked)
                    {
                        return _command != null;
                    }
                }

                /// <summary>
                /// A thread that is not Running is reported as busy so it never receives work.
                /// </summary>
                public bool Active
                {
                    get
                    {
                        return _Active || !Running;
                    }
                    private set
                    {
                        _Active = value;
                    }
                }

                /// <summary>
                /// Sends one part through the parallel ProcessNextPart overload, whose result tells
                /// ProcessNextPartCallback whether more parts remain. The finally block reports
                /// back and frees the slot even when the call throws; in that case false is
                /// reported and the exception is rethrown.
                /// </summary>
                protected override void WorkerMethod()
                {
                    if (Condition())
                    {
                        bool Retry= false;
                        try
                        {
                            Active = true;
                            Retry = _command.RequestProtocol.ProcessNextPart(_NetHandler);
                        }
                        catch
                        {
                            Retry = false;
                            throw;
                        }
                        finally
                        {
                            _ProcesHandler(_command, Retry);
                            _command = null;
                            _ProcesHandler = null;
                            _NetHandler = null;
                            Active = false;
                        }
                    }
                }

                #endregion

                private object _locked = new object();

            }

        }


    }
}
