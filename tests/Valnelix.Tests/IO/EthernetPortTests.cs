/*
 * Checks EthernetPort against a loopback TcpListener that plays the device. The device reads one
 * request, waits 200 ms, answers with the request upper-cased, and holds the connection 500 ms
 * longer. The theory cases vary CommandTimeout and whether the DataReceived handler throws. The
 * handler records the event args and signals done before it might throw. ErrorReceived and
 * TimeoutOccured record errors and timeouts.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Valnelix.IO.Ports;
using Xunit;

namespace Valnelix.Tests.IO
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so the socket tests do not
    /// overlap with other IO tests.
    /// </summary>
    [Collection("IO")]
    public class EthernetPortTests
    {
        [Theory]
        [InlineData(5000, false)]
        // No CommandTimeout (the default): Write waits for nothing and reports no timeout.
        [InlineData(0, false)]
        // A DataReceived handler that throws is reported through ErrorReceived.
        [InlineData(5000, true)]
        public void WriteGetsTheDeviceAnswerThroughDataReceived(int commandTimeout, bool handlerThrows)
        {
            // Port 0 lets the OS choose a free port. The port is read back from LocalEndpoint when
            // the EthernetPort is built.
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = device.AcceptTcpClient())
                {
                    // A 16-byte buffer is enough for the four-byte "ping". Only the first read is
                    // answered.
                    byte[] request = new byte[16];
                    int read = client.GetStream().Read(request, 0, request.Length);
                    // The 200 ms reply delay stays well under the 5000 ms CommandTimeout, so in
                    // that case no timeout may fire.
                    Thread.Sleep(200);
                    byte[] reply = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(request, 0, read).ToUpper());
                    client.GetStream().Write(reply, 0, reply.Length);
                    Thread.Sleep(500);
                }
            });
            // As a background thread, the device cannot keep the test process alive if its accept
            // never completes.
            answer.IsBackground = true;
            answer.Start();

            EthernetPort port = new EthernetPort("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port);
            port.CommandTimeout = commandTimeout;
            EthernetDataReceivedEventArgs received = null;
            EthernetErrorReceivedEventArgs error = null;
            bool timedOut = false;
            ManualResetEvent done = new ManualResetEvent(false);
            ManualResetEvent failed = new ManualResetEvent(false);
            port.DataReceived += (sender, e) =>
            {
                received = e;
                // done is set before the throw, so the test sees the data even in the case where
                // the handler then fails.
                done.Set();
                if (handlerThrows)
                    throw new System.InvalidOperationException("handler");
            };
            port.ErrorReceived += (sender, e) => { error = e; failed.Set(); };
            port.TimeoutOccured += (sender, e) => timedOut = true;
            port.Open();

            // The tag "tag" passed to Write comes back in both DataReceived and ErrorReceived. The
            // asserts below check this.
            port.Write("tag", "ping");

            Assert.True(done.WaitOne(5000));
            Assert.False(timedOut);
            Assert.Equal("PING", Encoding.ASCII.GetString(received.ResponseData));
            Assert.Equal("tag", received.Tag);
            // When no error is expected, the wait is only 200 ms, to confirm that ErrorReceived
            // stays silent. When one is expected, the wait is up to 5 s.
            Assert.Equal(handlerThrows, failed.WaitOne(handlerThrows ? 5000 : 200));
            if (handlerThrows)
                Assert.Equal("tag", error.Tag);
            port.Close();
            device.Stop();
        }
    }
}
