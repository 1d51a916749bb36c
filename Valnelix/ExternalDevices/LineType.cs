using System;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Phase lines a reading is about; All is the combination of the three.
    /// </summary>
    [Flags]
    public enum LineType
    {
        None = 0,
        L1 = 1,
        L2 = 2,
        L3 = 4,
        All = L1 | L2 | L3
    }
}
