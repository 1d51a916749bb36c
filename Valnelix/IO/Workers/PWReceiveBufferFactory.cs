using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// The frame reader for a protocol base version: 2.x frames carry network handles.
    /// </summary>
    internal static class PWReceiveBufferFactory
    {
        public static PWReceiveBuffer CreateReceiveBuffer(PWNetworkInterface pvNetwork, PWSimpleVersion pvVersion)
        {
            if (pvVersion != null && pvVersion.Major >= 2)
                return new PWReceiveBufferV2_0(pvNetwork);
            return new PWReceiveBuffer(pvNetwork);
        }
    }
}
