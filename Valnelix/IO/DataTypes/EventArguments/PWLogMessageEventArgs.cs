using System;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// Carries one network log line. MessageType separates kinds such as IOWarning and
    /// HostException.
    /// </summary>
    public class PWLogMessageEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public PWMessageType MessageType { get; private set; }

        internal PWLogMessageEventArgs(string pvMessage, PWMessageType pvMessageType)
        {
            Message = pvMessage;
            MessageType = pvMessageType;
        }
    }
}
