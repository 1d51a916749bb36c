namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Why a sleeping module announced that it is awake (one byte on the wire).
    /// </summary>
    public enum PWWakeupReason
    {
        Maintenance = 0,
        FirstTime = 1,
        Startup = 2,
        State = 3,
        Unknown = 4,
        Button = 5
    }
}
