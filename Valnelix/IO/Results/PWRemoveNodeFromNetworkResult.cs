using Valnelix.IO.Network;

namespace Valnelix.IO.Results
{
    public class PWRemoveNodeFromNetworkResult : PWCommandResult
    {
        public PWModuleInterface RemovedModule { get; private set; }
        public ulong MacId { get; private set; }
        /// <summary>
        /// The status byte is passed through as received and is not interpreted here.
        /// </summary>
        public byte Status { get; private set; }

        internal PWRemoveNodeFromNetworkResult(PWModuleInterface pvRemovedModule, ulong pvMacId, byte pvStatus)
        {
            RemovedModule = pvRemovedModule;
            MacId = pvMacId;
            Status = pvStatus;
        }
    }
}
