using System.Collections.Generic;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Port masks to port numbers (1 for the lowest bit) and back.
    /// </summary>
    public static class PortMaskCalculator
    {
        public static List<byte> ActivePortNumbers(PWPortMask pvMask)
        {
            List<byte> ports = new List<byte>();
            for (byte i = 0; i < 8; i++)
            {
                // For example, mask 0x05 gives ports 1 and 3.
                if (((int)pvMask & (1 << i)) != 0)
                    ports.Add((byte)(i + 1));
            }
            return ports;
        }

        public static PWPortMask SetPorts(byte[] pvPorts)
        {
            int mask = 0;
            foreach (byte port in pvPorts)
            {
                // Ports outside 1..8 are ignored, and a repeated port sets the same bit. For
                // example, {1, 3, 3} gives 0x05.
                if (port >= 1 && port <= 8)
                    mask |= 1 << (port - 1);
            }
            return (PWPortMask)mask;
        }
    }
}
