using System.Collections.Generic;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Data
{
    /// <summary>
    /// What the storage engine keeps of a module: its macs, versions, features and a bag of
    /// named properties.
    /// </summary>
    public class PWModuleData
    {
        public ulong MacId { get; set; }
        public ulong NetworkMacId { get; set; }
        public PWSimpleVersion CommandGroupVersion { get; set; }
        public PWFeatureSet SupportedFeatures { get; set; }
        public Dictionary<string, object> Properties { get; private set; }

        public PWModuleData()
        {
            Properties = new Dictionary<string, object>();
        }
    }
}
