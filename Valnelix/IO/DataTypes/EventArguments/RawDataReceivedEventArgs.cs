using System;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// A chunk of characters as read from the port.
    /// </summary>
    public class RawDataReceivedEventArgs : EventArgs
    {
        public string Data { get; private set; }

        internal RawDataReceivedEventArgs(string pvData)
        {
            Data = pvData;
        }
    }
}
