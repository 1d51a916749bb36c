namespace Valnelix.IO.DataTypes.Scan
{
    /// <summary>
    /// What a Scan logged in a flash record.
    /// </summary>
    public enum PWScanLoggedAction
    {
        MotionOff = 0,
        MotionOn = 1
    }
}
