using System;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// Waits for a reply of interface T and hands it to the callback.
    /// </summary>
    public class PWCommandFilterItem<T> : IPWCommandFilterItem where T : class
    {
        private Action<T> _callback;

        public PWCommandFilterItem(Action<T> pvCallback)
        {
            _callback = pvCallback;
        }

        public Type CommandInterface
        {
            get { return typeof(T); }
        }

        public void Invoke(IReceivableCommand pvCommand)
        {
            T command = pvCommand as T;
            if (command != null)
                _callback(command);
        }
    }
}
