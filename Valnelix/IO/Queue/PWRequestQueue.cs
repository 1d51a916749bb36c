using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


using Valnelix.IO.Workers;
using Valnelix.IO;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;

namespace Valnelix.IO.Queue
{
    /// <summary>
    /// A thread safe implementation
    /// Manages the Queue of the commands and events of the given NetworkInterface
    /// </summary>
    internal abstract class PWRequestQueue : PWAbstractWorkerThread
    {

        /// <summary>
        /// Gets the progress and status of the provided request
        /// </summary>
        /// <param name="CommandHandle">Handle of the command</param>
        /// <returns>The status of the request, or null if it is not queued</returns>
        public static PWCommandResultEventArgs GetRequestStatus(ulong CommandHandle)
        {
            // Searches the queues of every interface and returns the status of the first one that
            // holds the handle.
            lock (_RequestQueueInstances)
            {
                foreach (var rq in _RequestQueueInstances)
                {
                    var ret = rq.GetRequest(CommandHandle);
                    if (ret != null)
                    {
                        return ret.GetNewResultEventArgs();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Looks in the real-time queue first and then in the priority queues, in the dictionary's
        /// enumeration order.
        /// </summary>
        protected virtual ISendableCommand GetRequest(ulong CommandHandle)
        {
            lock (locker)
            {
                ISendableCommand q = null;
  
                q = _RealTimeQueue.GetItemByHandler(CommandHandle);
                if (q != null)
                {
                    return q;
                }

                foreach (var normalQueue in _NormalQueues.Values)
                {
                    q = normalQueue.GetItemByHandler(CommandHandle);
                    if (q != null)
                    {
                        return q;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Cancels the request, using the cancel rules provided by the protocol
        /// </summary>
        /// <param name="CommandHandle">Handle of the command</param>
        /// <returns>True if the request was canceled</returns>
        public static bool CancelRequest(ulong CommandHandle)
        {
            // Stops at the first queue whose Cancel succeeds.
            lock (_RequestQueueInstances)
            {
                foreach (var rq in _RequestQueueInstances)
                {
                    if (rq.Cancel(CommandHandle))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cancels all request in the normal queues for all networkinterfaces
        /// </summary>
        /// <returns>Always true</returns>
        public static bool CancelAll()
        {
            lock (_RequestQueueInstances)
            {
                foreach (var rq in _RequestQueueInstances)
                {
                    rq.CancelAllRequest();
                }
                return true;
            }
        }

        /// <summary>
        /// Cancels all request in the normal command queues of the defeined NetworkIntercface
        /// </summary>
        /// <returns>Always true</returns>
        public static bool CancelAll(PWNetworkInterface pvNetworkInterface)
        {
            lock (_RequestQueueInstances)
            {
                foreach (var rq in _RequestQueueInstances)
                {
                    if (rq.NetworkInterface == pvNetworkInterface)
                    {
                        rq.CancelAllRequest();
                    }
                }
                return true;
            }
        }

        #region internals

        #region properties

        /// <summary>
        /// Lock object for all queue containers of this instance; the static instance list is
        /// locked on its own.
        /// </summary>
        protected object locker = new object();

        protected PWNetworkInterface NetworkInterface { get; private set; }

        protected ISendableCommand _NormalCommand;

        protected ISendableCommand _RealTimeCommand;

        private SkipMacOnDequeueTestDelegate _SkipMacOnDequeueTestDelegate;

        #endregion

        #region queue containers

        /// <summary>
        /// Hold all queues ordered by Priority
        /// </summary>
        protected Dictionary<PWRequestPriority, PWGenericQueue<ISendableCommand>> _NormalQueues = new Dictionary<PWRequestPriority, PWGenericQueue<ISendableCommand>>(5);

        /// <summary>
        /// The realtime Queue
        /// </summary>
        protected PWGenericQueue<ISendableCommand> _RealTimeQueue = new PWGenericQueue<ISendableCommand>(0);

        /// <summary>
        /// Storage for Maximum Amount of items in a queue
        /// </summary>
        protected Dictionary<PWRequestPriority, int> _maxQueueSize = new Dictionary<PWRequestPriority, int>();

        #endregion

        /// <summary>
        /// A list of RequestQueues
        /// Plz lock this Instance before any operation
        /// </summary>
        protected static LinkedList<PWRequestQueue> _RequestQueueInstances = new LinkedList<PWRequestQueue>();


        #endregion

        #region ctor & dtor

        /// <summary>
        /// Registers this queue in the static list so the static Get, Cancel and CancelAll methods
        /// can reach it.
        /// </summary>
        internal PWRequestQueue(PWNetworkInterface pvNetworkInterface)
        {
            lock (_RequestQueueInstances)
            {
                _RequestQueueInstances.AddLast(this);
            }
            NetworkInterface = pvNetworkInterface;

            _maxQueueSize.Add(PWRequestPriority.Immediately, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.High, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.Normal, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.Low, GlobalSettings.RequestQueueSize);
            _maxQueueSize.Add(PWRequestPriority.DoNotCare, GlobalSettings.RequestQueueSize);

            // Every priority gets its own bounded queue, each sized by
            // GlobalSettings.RequestQueueSize.
            _NormalQueues.Add(PWRequestPriority.Immediately, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Immediately]));
            _NormalQueues.Add(PWRequestPriority.High, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.High]));
            _NormalQueues.Add(PWRequestPriority.Normal, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Normal]));
            _NormalQueues.Add(PWRequestPriority.Low, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.Low]));
            _NormalQueues.Add(PWRequestPriority.DoNotCare, new PWGenericQueue<ISendableCommand>(_maxQueueSize[PWRequestPriority.DoNotCare]));
        }

        #endregion

        #region routines

        #region normalcommands

        /// <summary>
        /// (normal) Enqueue a command to be sent 
        /// </summary>
        /// <param name="pvCommand">Command to enqueue</param>
        internal bool Enqueue(ISendableCommand pvCommand)
        {
            lock (locker)
            {
                if (_NormalQueues == null)
                {
                    return false;
                }
                // The command goes into the queue chosen by its protocol's Priority; any value
                // outside the five added keys makes the dictionary lookup throw.
                var ret = _NormalQueues[pvCommand.RequestProtocol.Priority].Enqueue(pvCommand);
                // Signalling inside the lock wakes the worker right after the command is visible
                // in the queue.
                SignalConditionChanged();
                return ret;
            }
        }

        #endregion

        #region realtimecommands

        /// <summary>
        /// (realtime) Enqueue a command to be sent 
        /// </summary>
        /// <param name="pvCommand">Command to enqueue</param>
        internal bool EnqueueRealTime(ISendableCommand pvCommand)
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                {
                    return false;
                }
                var ret = _RealTimeQueue.Enqueue(pvCommand);
                SignalConditionChanged();
                return ret;
            }
        }

        #endregion

        #region allqueuecommands

        /// <summary>
        /// Dequeue a command to be sent
        /// </summary>
        internal ISendableCommand Dequeue()
        {
            ISendableCommand ret = null;

            // The real-time queue always comes before the normal queues. The two checks and the
            // dequeue take the lock separately, so null can still be returned.
            if (RealTimeHasItems())
                ret = DequeueRealTime();
            else if (DefaultHasItems())
                ret = DequeueNormal();

            return ret;
        }

        #region normalqueue

        /// <summary>
        /// Dequeue a command to be sent
        /// </summary>
        internal ISendableCommand DequeueNormal()
        {
            lock (locker)
            {
                // Priorities are tried in ascending numeric order up to DoNotCare, so lower enum
                // values are served first.
                for (int priorityQueue = 0; priorityQueue <= (int)PWRequestPriority.DoNotCare; ++priorityQueue)
                {
                    // Canceled commands at the head of a queue are removed first, then the next
                    // live command of that queue is taken.
                    var pq = _NormalQueues[(PWRequestPriority)priorityQueue];
                    while (pq.HasItems && pq.Peek().RequestProtocol.CommandState == PWCommandState.Canceled)
                    {
                        pq.RemoveItemByHandler(pq.Peek().GetHandle());
                    }
                    if (pq.HasItems)
                    {
                        if (_NormalQueues == null)
                        {
                            return null;
                        }
                        return _NormalQueues[(PWRequestPriority)priorityQueue].Dequeue();
                    }
                }
                return null;
            }
        }

        #endregion

        #region realtimequeue

        /// <summary>
        /// Dequeue a command to be sent
        /// </summary>
        internal ISendableCommand DequeueRealTime()
        {
            lock (locker)
            {
                if (_RealTimeQueue != null)
                {
                    // Canceled commands at the head of the real-time queue are removed before the
                    // next live command is taken.
                    while (_RealTimeQueue.HasItems && _RealTimeQueue.Peek().RequestProtocol.CommandState == PWCommandState.Canceled)
                    {
                        _RealTimeQueue.RemoveItemByHandler(_RealTimeQueue.Peek().GetHandle());
                    }
                    if (_RealTimeQueue.HasItems)
                    {
                        return _RealTimeQueue.Dequeue();
                    }
                    return null;
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Delegate SkipMacOnDeqeueTest
        /// </summary>
        public SkipMacOnDequeueTestDelegate SkipMacOnDequeue
        {
            get
            {
                return _SkipMacOnDequeueTestDelegate;
            }
            set
            {
                _SkipMacOnDequeueTestDelegate = value;
                // The delegate is passed on to every queue at once so that they all use the same
                // skip test when dequeuing.
                _RealTimeQueue.SkipMacOnDequeue = _SkipMacOnDequeueTestDelegate;

                foreach(var q in _NormalQueues.Values)
                {
                    if (q != null)
                    {
                        q.SkipMacOnDequeue = _SkipMacOnDequeueTestDelegate;
                    }
                }
            }
        }
        /// <summary>
        /// Peek a command
        /// </summary>
        /// <returns>The first queued command, or null if none</returns>
        internal ISendableCommand Peek()
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                    return null;

                // The real-time head is returned first; otherwise the first non-empty normal queue
                // in dictionary order, and canceled commands count too.
                var ret = _RealTimeQueue.Peek();
                if (ret != null)
                {
                    return ret;
                }
                foreach (var normQueue in _NormalQueues.Values)
                {
                    if (normQueue != null)
                    {
                        ret = normQueue.Peek();
                        if (ret != null)
                        {
                            return ret;
                        }
                    }
                }
                return null;
            }
        }
        #endregion

        #region helpers

        internal bool RealTimeHasItems()
        {
            lock (locker)
            {
                if (_RealTimeQueue == null)
                {
                    return false;
                }
                return _RealTimeQueue.HasItems;
            }
        }

        internal bool DefaultHasItems()
        {
            lock (locker)
            {
                if (_NormalQueues == null)
                {
                    return false;
                }
                foreach (var pq in _NormalQueues.Values)
                {
                    if (pq.HasItems)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool HasItems()
        {
            lock (locker)
            {
                return RealTimeHasItems() || DefaultHasItems();
            }

        }

        internal bool HasItems(PWRequestPriority pvPriority)
        {
            lock (locker)
            {
                return _NormalQueues[pvPriority].HasItems;
            }

        }

        #endregion

        #region queuecommands

        /// <summary>
        /// Cancel a command with a given command handle
        /// </summary>
        /// <param name="pvHandler">Handle of the command</param>
        /// <returns>True if a queued command was canceled</returns>
        internal bool Cancel(UInt64 pvHandler)
        {
            lock (locker)
            {
                // Only the normal queues are searched, so a command in the real-time queue cannot
                // be canceled here.
                foreach (var normQueue in _NormalQueues.Values)
                {
                    var ret = normQueue.RemoveItemByHandler(pvHandler);
                    // Only a command that was not already canceled counts as success; a removed
                    // command already marked canceled does not end the search.
                    if (ret != null && ret.RequestProtocol.CommandState != PWCommandState.Canceled)
                    {
                        ret.RequestProtocol.CommandState = PWCommandState.Canceled;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cancels all network requests in the normal queues and marks the requestprotocol of each removed command as canceled
        /// </summary>
        /// <returns>Always true</returns>
        internal bool CancelAllRequest()
        {

            lock (locker)
            {
                foreach (var normQueue in _NormalQueues.Values)
                {
                    ISendableCommand q;
                    do
                    {
                        // Drains the whole queue; dequeued commands are dropped and only their
                        // state is changed.
                        q = normQueue.Dequeue();
                        if (q != null && q.RequestProtocol != null && q.RequestProtocol.CommandState != PWCommandState.Canceled)
                        {
                            q.RequestProtocol.CommandState = PWCommandState.Canceled;
                        }
                    } while (q != null); //normQueue is empty if q is null
                }
                return true;
            }
        }

        #endregion

        public override void Stop()
        {
            base.Stop();
        }

        #region Dispose

        protected override void Dispose(bool disposing){
            // Removal from the static list comes first so the static methods no longer reach this
            // instance while it is being torn down.
            if (_RequestQueueInstances != null)
            {
                lock (_RequestQueueInstances)
                {
                    _RequestQueueInstances.Remove(this);
                }
            }
            // With the queues set to null, later Enqueue, EnqueueRealTime and HasItems calls
            // return false or null rather than using disposed containers.
            _RealTimeQueue = null;
            _NormalQueues = null;
            base.Dispose(disposing);
        }
        #endregion
        #endregion
    }
}
