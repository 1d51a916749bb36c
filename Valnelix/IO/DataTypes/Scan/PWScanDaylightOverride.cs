namespace Valnelix.IO.DataTypes.Scan
{
    /// <summary>
    /// Whether a Scan also switches in daylight (one byte on the wire).
    /// </summary>
    public enum PWScanDaylightOverride : byte
    {
        Off = 0,
        On = 1
    }
}
