using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Protocols.Base.DeviceProto
{
    /// <summary>
    /// Device types the queue treats specially: requests to the coordinator are sent alone.
    /// </summary>
    internal static class ModuleType
    {
        public const PWModuleType CirclePlus = PWModuleType.NC;
    }
}
