namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Timings for one module type, in milliseconds: how long to wait for the stick's ack, how
    /// long for each reply, and the pause after sending.
    /// </summary>
    public class PWModuleSettings
    {
        public PWModuleType ModuleType { get; private set; }

        public int WaitForAckTimeout { get; set; }

        /// <summary>
        /// Reply timeout and post-send delay of commands that have no pair of their own.
        /// </summary>
        public int SendTimeout { get; set; }
        public int SendDelay { get; set; }

        public int SendEswImagePrepareTimeout { get; set; }
        public int SendPrepareEswImageDelay { get; set; }
        public int SendGetFeatureSetTimeout { get; set; }
        public int SendGetFeatureSetDelay { get; set; }
        public int SendJoinPermissionReplyTimeout { get; set; }
        public int SendReplyJoinPermissionDelay { get; set; }
        public int SendPublicNetworkInfoTimeout { get; set; }
        public int SendPublicNetworkInfoDelay { get; set; }
        public int SendRemoveNodeFromNetworkTimeout { get; set; }
        public int SendRemoveNodeFromNetworkDelay { get; set; }
        public int SendSetBroadcastGroupRelayPositionTimeout { get; set; }
        public int SendSetBroadcastGroupRelayPositionDelay { get; set; }
        public int SendSetScanParametersTimeout { get; set; }
        public int SendSetScanParametersDelay { get; set; }

        public PWModuleSettings(PWModuleType pvModuleType)
        {
            ModuleType = pvModuleType;
            WaitForAckTimeout = 2000;
            SendTimeout = 5000;
            SendEswImagePrepareTimeout = 30000;
            SendGetFeatureSetTimeout = 5000;
            SendJoinPermissionReplyTimeout = 5000;
            SendPublicNetworkInfoTimeout = 10000;
            SendRemoveNodeFromNetworkTimeout = 5000;
            SendSetBroadcastGroupRelayPositionTimeout = 5000;
            SendSetScanParametersTimeout = 5000;
        }
    }
}
