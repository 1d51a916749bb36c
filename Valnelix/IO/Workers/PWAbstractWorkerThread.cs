using System;
using System.Threading;

using Valnelix.IO.Network;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Base functionality for worker threads. 
    /// </summary>
    internal abstract class PWAbstractWorkerThread : IDisposable
    {
        #region fields

        private Thread _thread;

        /// <summary>
        /// Loop flag read by the worker thread; clearing it makes the thread leave its loop at the
        /// next check.
        /// </summary>
        protected bool _run;

        private ManualResetEvent _lockEvent;

        private bool disposed;

        #endregion

        #region ctor and dtor

        public PWAbstractWorkerThread()
        {
            _lockEvent = new ManualResetEvent(false);
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// Should return ture if a thread need to be started, implement your inicator logic here
        /// </summary>
        protected abstract bool Condition();

        /// <summary>
        /// This sould contain the actual progress of starting a thred,
        /// you can for example implement queue logic
        /// </summary>
        protected abstract void WorkerMethod();

        #endregion

        #region main logic

        /// <summary>
        /// Wakes the worker so it tests Condition() at once instead of waiting out the rest of its
        /// one second timeout.
        /// </summary>
        protected void SignalConditionChanged()
        {
            if (_lockEvent != null)
            {
                _lockEvent.Set();
            }
        }

        public bool Running { get; private set; }

        /// <summary>
        /// Starts and manages the worker thread
        /// </summary>
        internal void Start(string pvThreadName)
        {
            _StartThread(pvThreadName);
        }

        /// <summary>
        /// creates new thread
        /// </summary>
        /// <param name="pvThreadName">Name of the thread</param>
        private void _StartThread(string pvThreadName)
        {
            // A second Start while the flag is already set creates no new thread.
            if (!_run)
            {
                try
                {
                    _thread = new Thread(GetOrWait);
                    _thread.Name = pvThreadName;
                    _thread.Priority = ThreadPriority.Normal;
                    _thread.IsBackground = true;
                    // The flag is set before the thread starts so GetOrWait does not see false and
                    // exit straight away.
                    _run = true;
                    _thread.Start();
                }
                catch
                {
                    System.Diagnostics.Trace.WriteLine("Error occured while creating the " + pvThreadName + " thread");
                    throw;
                }
            }
        }

        public virtual void Stop()
        {
            _run = false;
        }

        /// <summary>
        /// Get commands or wait for a new work to be enqueued
        /// </summary>
        protected void GetOrWait()
        {
            try
            {
                Running = true;
                // Worker loop: wait until Condition() holds, then run WorkerMethod, until Stop
                // clears the flag.
                while (_run)
                {
                    while (!Condition() && _run)
                    {
                        // The event is reset before waiting, so a Set that came earlier does not
                        // cause a busy loop; the one second timeout still rechecks Condition when
                        // a signal is lost.
                        _lockEvent.Reset();
                        _lockEvent.WaitOne(1000);
                    }

                    // Checked again because Stop may have been called while the thread was
                    // waiting.
                    if (_run)
                    {
                        WorkerMethod();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("THREAD Ex: " + ex.Message);
            }
            // Running is cleared before Dispose because DisposeLockEvent waits in a loop until
            // Running is false.
            Running = false;
            Dispose();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the class instance
        /// </summary>
        public void Dispose()
        {
            //dispose
            Dispose(true);
            //GC will not call this instance's finalizer
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                //dispose a multiple times against anything
                Stop();

                // Stops the loop, then waits for the thread to finish before the event is closed,
                // so the worker never waits on a closed event.
                DisposeLockEvent(true);

                disposed = true;
            }
        }

        protected virtual void DisposeLockEvent(bool disposing)
        {
            if (!disposed)
            {
                //dispose the contents
                if (disposing)
                {
                    //wait for thread exit!
                    while (Running) { Thread.Sleep(100); }

                    ManualResetEvent lockEvent = Interlocked.Exchange(ref _lockEvent, null);
                    if (lockEvent != null)
                    {
                        lockEvent.Close();
                    }
                }
            }
        }
        #endregion
    }
}
