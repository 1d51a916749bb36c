using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// Matches received frames to what a sent command waits for (its filter items) and lets the
    /// sending thread wait for the stick's ack and for a final state. Frames that arrive before
    /// their item is added (a reply right behind the ack) are kept and handed over when the items
    /// are added.
    /// </summary>
    internal class PWCommandFilterV1_0 : IDisposable
    {
        private const int MaxUnhandled = 16;

        private object _lock = new object();
        private List<IPWCommandFilterItem> _items = new List<IPWCommandFilterItem>();
        private List<IReceivedProtocol> _unhandled = new List<IReceivedProtocol>();
        private ManualResetEvent _ackEvent = new ManualResetEvent(false);
        private ManualResetEvent _finalEvent = new ManualResetEvent(false);
        private DateTime _deadline;

        protected ISendableCommand Command { get; private set; }

        public PWCommandFilterV1_0(ISendableCommand pvCommand)
        {
            Command = pvCommand;
        }

        public void Clear()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        /// <summary>
        /// Called before each send: no ack, no final state and no kept frames yet.
        /// </summary>
        public void ResetResetEvents()
        {
            lock (_lock)
            {
                _unhandled.Clear();
            }
            _ackEvent.Reset();
            _finalEvent.Reset();
        }

        public void AddFilterItem(IPWCommandFilterItem pvItem)
        {
            AddFilterItems(pvItem);
        }

        public void AddFilterItems(params IPWCommandFilterItem[] pvItems)
        {
            List<IReceivedProtocol> kept;
            lock (_lock)
            {
                _items.AddRange(pvItems);
                kept = new List<IReceivedProtocol>(_unhandled);
                _unhandled.Clear();
            }
            foreach (IReceivedProtocol protocol in kept)
            {
                NotifyFilter(protocol);
            }
        }

        public bool WaitCommandAck(int pvTimeout)
        {
            return _ackEvent.WaitOne(pvTimeout, false);
        }

        public void CommandAckReceived()
        {
            _ackEvent.Set();
        }

        /// <summary>
        /// Waits until a final state is reached; false when the time (which ResetTimeToWait can
        /// extend) runs out first.
        /// </summary>
        public bool WaitForFinalState(int pvTimeout)
        {
            lock (_lock)
            {
                _deadline = DateTime.Now.AddMilliseconds(pvTimeout);
            }
            while (true)
            {
                TimeSpan left;
                lock (_lock)
                {
                    left = _deadline - DateTime.Now;
                }
                if (left <= TimeSpan.Zero)
                    return _finalEvent.WaitOne(0, false);
                if (_finalEvent.WaitOne(left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200), false))
                    return true;
            }
        }

        public void FinalStateReached()
        {
            _finalEvent.Set();
        }

        public void ResetTimeToWait(int pvNewTimeToWait)
        {
            lock (_lock)
            {
                _deadline = DateTime.Now.AddMilliseconds(pvNewTimeToWait);
            }
        }

        /// <summary>
        /// Hands a received frame to the items waiting for its interface. The frame is parsed
        /// into its reply only then; a frame whose checksum is wrong is dropped.
        /// </summary>
        public void NotifyFilter(IReceivedProtocol pvProtocol)
        {
            List<IPWCommandFilterItem> hits = new List<IPWCommandFilterItem>();
            lock (_lock)
            {
                foreach (IPWCommandFilterItem item in _items)
                {
                    if (item.CommandInterface == pvProtocol.CommandInterface)
                        hits.Add(item);
                }
                if (hits.Count == 0)
                {
                    if (_unhandled.Count < MaxUnhandled)
                        _unhandled.Add(pvProtocol);
                    return;
                }
            }

            PWNetworkInterface network = pvProtocol.NetworkInterface;
            try
            {
                pvProtocol.FillSentAndReceived(pvProtocol.CommandInterface, Command);
                if (pvProtocol.ReceivedCommand == null)
                    return;
                if (!pvProtocol.ChecksumOk)
                {
                    if (network != null)
                        network.LogMessage("CRC check failed, frame dropped: " + pvProtocol.Command + pvProtocol.Data, PWMessageType.IOWarning);
                    return;
                }
                pvProtocol.ReceivedCommand.ParseData();
            }
            catch (Exception e)
            {
                if (network != null)
                    network.LogMessage("Invalid frame " + pvProtocol.Command + ": " + e.Message, PWMessageType.IOWarning);
                return;
            }

            if (!Matches(pvProtocol))
                return;

            foreach (IPWCommandFilterItem item in hits)
            {
                item.Invoke(pvProtocol.ReceivedCommand);
            }
        }

        /// <summary>
        /// A reply that names a module belongs to a command sent to that module. The stick's own
        /// replies (sent to the network) are not checked, as the network may not know its mac yet.
        /// </summary>
        protected virtual bool Matches(IReceivedProtocol pvProtocol)
        {
            PWModuleInterface sender = Command.RequestProtocol.Sender;
            if (pvProtocol.ReceivedMac == 0 || sender == null || sender is PWNetworkInterface)
                return true;
            return pvProtocol.ReceivedMac == sender.MacId;
        }

        public void Dispose()
        {
            _ackEvent.Close();
            _finalEvent.Close();
        }
    }
}
