using System;
using System.Text;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Collects the characters read from the port, cuts them into frames (header ENQ ENQ ETX ETX,
    /// end CR LF) and raises OnCommandReceived for each frame the version's implementation can
    /// read. Characters outside a frame are dropped.
    /// </summary>
    internal class PWReceiveBufferThread : PWAbstractWorkerThread
    {
        /// <summary>
        /// Marks the start of a frame. Only the last one before a CR LF counts.
        /// </summary>
        private static readonly string Header = new string(new char[] { ControlCharacter.ENQ, ControlCharacter.ENQ, ControlCharacter.ETX, ControlCharacter.ETX });

        private StringBuilder _buffer = new StringBuilder();
        private object _bufferLock = new object();
        private PWNetworkInterface _network;

        public event EventHandler<CommandReceivedEventArgs> OnCommandReceived;

        public PWReceiveBuffer ReceiveBufferImlementation { get; set; }

        public PWReceiveBufferThread(PWNetworkInterface pvNetwork)
        {
            _network = pvNetwork;
        }

        public void AddDataToBuffer(string pvData)
        {
            lock (_bufferLock)
            {
                _buffer.Append(pvData);
            }
            SignalConditionChanged();
        }

        public void ClearEventHandler()
        {
            OnCommandReceived = null;
        }

        protected override bool Condition()
        {
            lock (_bufferLock)
            {
                // The worker runs only once a full line has arrived. A partial frame stays in the
                // buffer for the next read.
                return _buffer.ToString().IndexOf("\r\n", StringComparison.Ordinal) >= 0;
            }
        }

        protected override void WorkerMethod()
        {
            string frame = null;
            lock (_bufferLock)
            {
                string data = _buffer.ToString();
                int end = data.IndexOf("\r\n", StringComparison.Ordinal);
                if (end < 0)
                    return;
                // The search runs backwards from the CR LF. If two headers come before it, the
                // later one wins and the earlier, unfinished frame is dropped.
                int start = data.LastIndexOf(Header, end, end + 1, StringComparison.Ordinal);
                // If no header precedes the CR LF, nothing is parsed, but the characters are still
                // removed below.
                if (start >= 0)
                    frame = data.Substring(start + Header.Length, end - start - Header.Length);
                // Everything through the CR LF is always removed, so each pass consumes exactly
                // one line. Later lines wait for the next pass.
                _buffer.Remove(0, end + 2);
            }
            // Without an implementation set, frames are consumed and lost.
            if (frame == null || ReceiveBufferImlementation == null)
                return;

            CommandReceivedEventArgs e;
            try
            {
                e = ReceiveBufferImlementation.ParseFrame(frame);
            }
            catch (Exception ex)
            {
                _network.LogMessage("Invalid frame dropped (" + ex.Message + "): " + frame, PWMessageType.IOWarning);
                return;
            }
            if (e == null)
                return;

            // The handler is copied so that ClearEventHandler on another thread cannot null it
            // between the check and the call.
            EventHandler<CommandReceivedEventArgs> handler = OnCommandReceived;
            if (handler != null)
            {
                try
                {
                    handler(this, e);
                }
                catch (Exception ex)
                {
                    // Exceptions from handlers are logged and not rethrown.
                    _network.LogMessage("Receive handler: " + ex.Message, PWMessageType.HostException);
                }
            }
        }
    }
}
