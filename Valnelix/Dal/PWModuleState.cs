using System;

namespace Valnelix.Dal
{
    /// <summary>
    /// Values of PWModule.Status besides the online states (above 0): a negative status leaves the
    /// module out of the lists.
    /// </summary>
    public static class PWModuleState
    {
        public const int Deleted = -1;
    }
}
