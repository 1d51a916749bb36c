/*
 * Lists the IPv4 addresses of this machine's network interfaces that are up, leaving loopback out.
 * When no such interface exists, the list is empty.
 */
namespace Valnelix.Common
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    // ----------------------------------------------------
    public static class Util
    {
        /// <summary>
        /// The IPv4 addresses of the network interfaces that are up, loopback excluded.
        /// </summary>
        public static List<IPAddress> GetLocalIPAddresses()
        {
            List<IPAddress> addresses = new List<IPAddress>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down or of loopback type are skipped entirely.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    // Only InterNetwork (IPv4) addresses pass, so IPv6 addresses are dropped. A
                    // loopback address found on an interface of another type is still left out.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                        addresses.Add(address.Address);
                }
            }
            return addresses;
        }
    }
}
