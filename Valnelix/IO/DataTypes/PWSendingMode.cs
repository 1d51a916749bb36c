namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// How the request queue sends: one request at a time, or several to different modules at
    /// once. The other names are those used by callers for the same two modes.
    /// </summary>
    public enum PWSendingMode
    {
        Serial = 0,
        Sending = 0,
        UnicastMode = 0,
        Connected = 0,
        NORMAL = 0,
        Parallel = 1,
        Async = 1
    }
}
