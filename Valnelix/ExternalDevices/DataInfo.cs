namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Kind of a raw log line: its direction (input, output or general) and whether it succeeded.
    /// </summary>
    public enum DataInfo
    {
        Unknown,
        GeneralFail,
        GeneralSuccess,
        InputFail,
        InputSuccess,
        OutputFail,
        OutputSuccess
    }
}
