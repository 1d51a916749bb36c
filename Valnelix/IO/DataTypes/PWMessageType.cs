namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Kind of a log message of the IO stack. Names used by other callers share the value of the
    /// kind they mean.
    /// </summary>
    public enum PWMessageType
    {
        Error = 0,
        IOException = 0,
        IOFatalException = 0,
        HostException = 0,
        HostDataException = 0,
        Warning = 1,
        IOWarning = 1,
        Info = 2,
        IOMessage = 2,
        Debug = 3,
        DebugCommandDetailIn = 3,
        Verbose = 4,
        DebugRequestStateChange = 4,
        Receive = 5,
        Send = 6
    }
}
