using System;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Features a module reports in its feature set (32 bits on the wire).
    /// </summary>
    [Flags]
    public enum PWFeatureSet
    {
        None = 0,
        PowerMeter = 1,
        Relay = 2,
        Clock = 4,
        Log = 8,
        Schedule = 16
    }
}
