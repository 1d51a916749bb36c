namespace Valnelix.IO.DataTypes.Scan
{
    /// <summary>
    /// Motion sensitivity of a Scan (one byte on the wire).
    /// </summary>
    public enum PWScanSensitivityMode : byte
    {
        High = 0x14,
        Medium = 0x1E,
        Off = 0xFF
    }
}
