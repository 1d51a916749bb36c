using System;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Direction of a reading: energy taken from the grid (Import) or delivered to it (Export).
    /// </summary>
    [Flags]
    public enum DirectionType
    {
        None = 0,
        Import = 1,
        Export = 2
    }
}
