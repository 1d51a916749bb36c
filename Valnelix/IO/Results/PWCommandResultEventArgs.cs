using System;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// State of a request as passed to its result handler. A handler sets Retry in Timeout or
    /// Error to have the part sent again.
    /// </summary>
    public class PWCommandResultEventArgs : EventArgs
    {
        public object Tag { get; private set; }
        public ushort PartIndex { get; private set; }
        public ushort PartCount { get; private set; }
        public ushort Retries { get; private set; }
        public PWCommandState CommandState { get; private set; }
        public PWCommandResult CommandResult { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool Retry { get; set; }

        public PWCommandResultEventArgs(object pvTag, ushort pvPartIndex, ushort pvPartCount, ushort pvRetries, PWCommandState pvCommandState, PWCommandResult pvCommandResult, string pvErrorMessage)
        {
            Tag = pvTag;
            PartIndex = pvPartIndex;
            PartCount = pvPartCount;
            Retries = pvRetries;
            CommandState = pvCommandState;
            CommandResult = pvCommandResult;
            ErrorMessage = pvErrorMessage;
        }
    }
}
