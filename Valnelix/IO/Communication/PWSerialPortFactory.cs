using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.Communication
{
    /// <summary>
    /// Picks the line for a port name: tcp://host:port is a TCP connection, anything else a
    /// serial port (COM3, /dev/ttyUSB0).
    /// </summary>
    internal static class PWSerialPortFactory
    {
        public static PWAbstractSerialInterface GetSerialInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
        {
            if (pvPortIdentifier.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
                return new PWSerialTcpInterface(pvPortIdentifier, pvNetworkInterface);
            return new PWSerialPortInterface(pvPortIdentifier, pvNetworkInterface);
        }
    }
}
