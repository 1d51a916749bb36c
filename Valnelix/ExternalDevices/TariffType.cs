using System;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Tariffs a reading is about.
    /// </summary>
    [Flags]
    public enum TariffType
    {
        None = 0,
        T1 = 1,
        T2 = 2,
        T3 = 4,
        T4 = 8
    }
}
