using System;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Relay ports of a group module, one bit per port.
    /// </summary>
    [Flags]
    public enum PWPortMask
    {
        None = 0,
        Port1 = 1,
        Port2 = 2,
        Port3 = 4,
        Port4 = 8,
        Port5 = 16,
        Port6 = 32,
        Port7 = 64,
        Port8 = 128
    }
}
