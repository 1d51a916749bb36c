using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue.Interfaces;

namespace Valnelix.IO.Queue
{
    /// <summary>
    /// A first-in first-out queue of requests with a maximum size (0 for no limit). Dequeue skips
    /// the requests to modules for which SkipMacOnDequeue says so.
    /// </summary>
    internal class PWGenericQueue<T> where T : class, IQueueItem
    {
        private LinkedList<T> _items = new LinkedList<T>();
        /// <summary>
        /// A value of 0 or less means no limit. Once a positive maximum is reached, Enqueue refuses
        /// new items.
        /// </summary>
        private int _maxSize;
        /// <summary>
        /// Every access to _items holds this lock. The skip delegate runs while it is held, so it
        /// should not wait on threads that use this queue.
        /// </summary>
        private object _lock = new object();

        public SkipMacOnDequeueTestDelegate SkipMacOnDequeue { get; set; }

        public PWGenericQueue(int pvMaxSize)
        {
            _maxSize = pvMaxSize;
        }

        public bool HasItems
        {
            get
            {
                lock (_lock)
                {
                    return _items.Count > 0;
                }
            }
        }

        public bool Enqueue(T pvItem)
        {
            lock (_lock)
            {
                // A full queue returns false instead of throwing, so the item is lost unless the
                // caller checks the result.
                if (_maxSize > 0 && _items.Count >= _maxSize)
                    return false;
                _items.AddLast(pvItem);
                return true;
            }
        }

        public T Dequeue()
        {
            lock (_lock)
            {
                // Removing inside the foreach works only because the method returns immediately
                // afterwards.
                foreach (T item in _items)
                {
                    if (!Skip(item))
                    {
                        _items.Remove(item);
                        return item;
                    }
                }
                // Null means the queue is empty or every item was skipped. HasItems can be true
                // while this returns null.
                return null;
            }
        }

        /// <summary>
        /// The first request, also one that Dequeue would skip: with items there is always one.
        /// </summary>
        public T Peek()
        {
            lock (_lock)
            {
                return _items.Count > 0 ? _items.First.Value : null;
            }
        }

        public T GetItemByHandler(ulong pvHandle)
        {
            lock (_lock)
            {
                foreach (T item in _items)
                {
                    if (item.GetHandle() == pvHandle)
                        return item;
                }
                return null;
            }
        }

        public T RemoveItemByHandler(ulong pvHandle)
        {
            lock (_lock)
            {
                // Monitor locks are reentrant, so calling GetItemByHandler while holding the lock
                // does not deadlock.
                T item = GetItemByHandler(pvHandle);
                if (item != null)
                    _items.Remove(item);
                return item;
            }
        }

        /// <summary>
        /// Only an ISendableCommand with a request and a sender can be skipped. Any other item is
        /// always dequeued.
        /// </summary>
        private bool Skip(T pvItem)
        {
            ISendableCommand command = pvItem as ISendableCommand;
            return SkipMacOnDequeue != null && command != null && command.RequestProtocol != null
                && command.RequestProtocol.Sender != null && SkipMacOnDequeue(command.RequestProtocol.Sender.MacId);
        }
    }
}
