using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace Valnelix.Util
{
    /// <summary>
    /// The serial ports a USB stick (a virtual COM port) can be on: every COM port on Windows,
    /// the USB serial devices (/dev/ttyUSB*, /dev/ttyACM*) elsewhere.
    /// </summary>
    public static class VcpInfo
    {
        public static List<string> GetWorkingPortNames()
        {
            List<string> ports = new List<string>();
            foreach (string port in SerialPort.GetPortNames())
            {
                if (Path.DirectorySeparatorChar == '\\' || port.StartsWith("/dev/ttyUSB") || port.StartsWith("/dev/ttyACM"))
                    ports.Add(port);
            }
            return ports;
        }
    }
}
