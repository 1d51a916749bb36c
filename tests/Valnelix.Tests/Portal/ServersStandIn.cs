using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Valnelix.Tests.Portal
{
    /// <summary>
    /// Starts the servers stand-in (stubs/Servers) with the parties a test needs, each on a free
    /// loopback port, and stops it again.
    /// </summary>
    internal class ServersStandIn : IDisposable
    {
        private Process _process;
        private readonly Dictionary<string, int> _ports = new Dictionary<string, int>();

        /// <param name="args">e.g. "portal", "0", updates, kept, "smile", "0", "SMILE"</param>
        public ServersStandIn(params string[] args)
        {
            // The executable sits next to the test assembly.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServersStandIn.exe");
            string line = "";
            int parties = 0;
            foreach (string arg in args)
            {
                line += " \"" + arg + "\"";
                // Only these names start a party. Each one prints one "listening" line that is
                // waited for.
                if (arg == "portal" || arg == "smile" || arg == "logger") parties++;
            }
            // Under Mono, the executable is run through the mono command.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" + line : line);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            var listening = new ManualResetEvent(false);
            _process = new Process();
            _process.StartInfo = info;
            _process.OutputDataReceived += (s, e) =>
            {
                // e.Data is null when the output stream ends.
                int at = e.Data == null ? -1 : e.Data.IndexOf(" listening on 127.0.0.1:");
                if (at < 0) return;
                string port = e.Data.Substring(at + " listening on 127.0.0.1:".Length).Split(' ')[0];
                // Output arrives on another thread than Port and Url are called from.
                lock (_ports)
                {
                    _ports[e.Data.Substring(0, at)] = int.Parse(port);
                    if (_ports.Count == parties) listening.Set();
                }
            };
            _process.Start();
            _process.BeginOutputReadLine();
            // After 20 seconds without every party listening, the process is killed and
            // construction fails.
            if (!listening.WaitOne(20000))
            {
                Dispose();
                throw new TimeoutException("The servers stand-in did not start.");
            }
        }

        public int Port(string party)
        {
            // Asking for a party that was not started throws KeyNotFoundException.
            lock (_ports) return _ports[party];
        }

        public string Url(string party)
        {
            return "http://127.0.0.1:" + Port(party);
        }

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (_process == null) return;
            try
            {
                if (!_process.HasExited) _process.Kill();
                _process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            _process = null;
        }
    }
}
