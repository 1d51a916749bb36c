namespace Valnelix.IO.Remote
{
    // ----------------------------------------------------
    /// <summary>
    /// Where a stick is reached: a host (local, or a remote gateway by name and IP address) and
    /// its serial device there, with the connection string it was read from, the macs of the
    /// stick (MC) and its coordinator (NC), and whether a network uses it.
    /// </summary>
    public class StretchInfo
    {
        public string Name = "";
        public string Host = "";
        public string IPAddress = "";
        public string Device = "";
        public string ConnectionString = "";
        public string MCMac = "";
        public string NCMac = "";
        public bool IsInUse;

        public StretchInfo()
        {
        }
    }
}
