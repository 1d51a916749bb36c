using System.Collections.Generic;

namespace Valnelix.IO.Data
{
    /// <summary>
    /// Storage of networks and modules, supplied by the host program (PWNetworks.Storage).
    /// </summary>
    public interface IPWStorageEngine
    {
        IList<PWNetworkData> GetNetworks { get; }
        IList<PWModuleData> GetModulesByNetwork(ulong pvNetworkMacId);
        void SaveNetwork(PWNetworkData pvData);
        void SaveModule(PWModuleData pvData);
    }
}
