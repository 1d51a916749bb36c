namespace Valnelix.IO
{
    /// <summary>
    /// The state of a request. Some states carry a second name used by other callers; such names
    /// share the value of the state they mean.
    /// </summary>
    public enum PWCommandState
    {
        Unsent = 0,
        Queued = 1,
        Sending = 2,
        WaitingResponse = 3,
        StillReceiving = 3,
        Sent = 5,
        Success = 5,
        Finished = 5,
        Timeout = 6,
        TimeoutReceiving = 6,
        Error = 7,
        CommandFailed = 7,
        Canceled = 8,
        ErrorQueuing = 9,
        TimeoutRequesting = 10,
        Unsupported = 11,
        RcvResp1Done = 12
    }
}
