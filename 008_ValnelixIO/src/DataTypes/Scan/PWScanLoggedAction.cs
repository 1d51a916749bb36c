namespace Valnelix.IO.DataTypes.Scan
{
    /// <summary>
    /// What a Scan logged in a flash record.
    /// </summary>
    public enum PWScanLoggedAction
    {
        Unknown = 0,
        MotionOn = 1,
        MotionOff = 2
    }
}
