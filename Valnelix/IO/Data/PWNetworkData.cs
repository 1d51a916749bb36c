using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Data
{
    /// <summary>
    /// What the storage engine keeps of a network: the stick's data plus its protocol base
    /// version and sending mode.
    /// </summary>
    public class PWNetworkData : PWModuleData
    {
        public PWSimpleVersion BaseVersion { get; set; }
        public PWSendingMode SendingMode { get; set; }

        public PWNetworkData()
        {
            BaseVersion = new PWSimpleVersion(1, 0);
        }
    }
}
