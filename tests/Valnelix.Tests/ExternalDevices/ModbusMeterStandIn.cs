using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Valnelix.Tests.ExternalDevices
{
    /// <summary>
    /// Starts the Modbus TCP meter stand-in (stubs/ModbusMeter) on a free loopback port for a test
    /// and stops it again.
    /// </summary>
    internal class ModbusMeterStandIn : IDisposable
    {
        private Process _process;

        public int Port { get; private set; }

        public ModbusMeterStandIn(params byte[] units)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusMeterStandIn.exe");
            string args = "0";
            foreach (byte unit in units) args += " " + unit;
            // Under Mono the exe is run through the mono runtime, with the quoted exe path as its
            // first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args);
            // Standard output can only be redirected with UseShellExecute off.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            var listening = new ManualResetEvent(false);
            _process = new Process();
            _process.StartInfo = info;
            _process.OutputDataReceived += (s, e) =>
            {
                // Data is null once the output stream ends.
                if (e.Data != null && e.Data.StartsWith("listening on 127.0.0.1:"))
                {
                    // Port is written before Set, so the constructor reads it only after WaitOne
                    // has returned.
                    Port = int.Parse(e.Data.Substring("listening on 127.0.0.1:".Length));
                    listening.Set();
                }
            };
            _process.Start();
            _process.BeginOutputReadLine();
            // If no port is announced within 20 s, the process is killed before the exception, so
            // none is left running.
            if (!listening.WaitOne(20000))
            {
                Dispose();
                throw new TimeoutException("The Modbus meter stand-in did not start.");
            }
        }

        public void Dispose()
        {
            // A second Dispose, or one after a failed start, does nothing.
            if (_process == null) return;
            try
            {
                // The process may end between HasExited and Kill; the InvalidOperationException
                // that can bring is ignored.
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
