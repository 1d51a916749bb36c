namespace Valnelix.IO.Remote
{
    // ----------------------------------------------------
    /// <summary>
    /// Port names of sticks reached through a remote host (ssh://user@host:port|device). No
    /// remote transport is built here: the name is the port name as the network reports it.
    /// </summary>
    public static class PWSerialSSHInterface
    {
        public static string GetPortName(string portname)
        {
            return portname;
        }
    }
}
