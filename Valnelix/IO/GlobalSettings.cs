using System;
using System.IO.Ports;
using System.Text;

namespace Valnelix.IO
{
    /// <summary>
    /// Settings shared by every network: serial line parameters, queue sizes, timings and the
    /// switches for debug output.
    /// </summary>
    public static class GlobalSettings
    {
        public static bool WriteRawDataToDebug = false;
        public static bool WriteCommandStateChangesToDebug = false;
        public static bool WriteCommandDetailsToDebug = false;

        /// <summary>
        /// Maximum number of requests per priority queue.
        /// </summary>
        public static int RequestQueueSize = 200;

        public static int SerialBaudRate = 115200;
        public static Parity SerialParity = Parity.None;
        public static Encoding SerialEncoding = Encoding.ASCII;
        public static int SerialDataBits = 8;
        public static string SerialNewLine = "\r\n";
        public static int SerialReadTimeout = 1000;

        public static bool SkipActiveModuleOnDequeue = true;

        /// <summary>
        /// Milliseconds the parallel queue waits after a network handle arrived before it assigns
        /// the next command.
        /// </summary>
        public static int DelayAfterNetworkHandleReceived = 10;

        /// <summary>
        /// Dates before this moment are not valid module dates.
        /// </summary>
        public static DateTime ValnelixEpoch = new DateTime(2007, 6, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
