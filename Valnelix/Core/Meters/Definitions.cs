using Valnelix.Dal;

namespace Valnelix.Core.Meters
{
    /// <summary>
    /// Module types of the meters that the meter wizard keeps.
    /// </summary>
    public static class Definitions
    {
        public const int ModBusMeter = PWModule.TYPE_MODBUSMETER;
    }
}
