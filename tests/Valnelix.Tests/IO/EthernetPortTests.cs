using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Valnelix.IO.Ports;
using Xunit;

namespace Valnelix.Tests.IO
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so the IO tests don't overlap.
    /// </summary>
    [Collection("IO")]
    public class EthernetPortTests
    {
        [Fact]
        public void WriteGetsTheDeviceAnswerThroughDataReceived()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = device.AcceptTcpClient())
                {
                    // One read of up to 16 bytes; the 4 bytes of "ping" are expected to arrive
                    // together.
                    byte[] request = new byte[16];
                    int read = client.GetStream().Read(request, 0, request.Length);
                    // Upper-casing the answer makes it differ from the request, so an echo of the
                    // request itself would fail the test.
                    byte[] reply = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(request, 0, read).ToUpper());
                    client.GetStream().Write(reply, 0, reply.Length);
                    // The connection is held open for a while so the client can read the answer
                    // before the socket closes.
                    Thread.Sleep(500);
                }
            });
            // A background thread doesn't keep the test process alive if no client ever connects.
            answer.IsBackground = true;
            answer.Start();

            EthernetPort port = new EthernetPort("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port);
            port.CommandTimeout = 5000;
            EthernetDataReceivedEventArgs received = null;
            bool timedOut = false;
            ManualResetEvent done = new ManualResetEvent(false);
            port.DataReceived += (sender, e) => { received = e; done.Set(); };
            port.TimeoutOccured += (sender, e) => timedOut = true;
            port.Open();

            port.Write("tag", "ping");

            // Waits as long as the port's CommandTimeout, so a timeout shows up as timedOut rather
            // than a hang.
            Assert.True(done.WaitOne(5000));
            Assert.False(timedOut);
            Assert.Equal("PING", Encoding.ASCII.GetString(received.ResponseData));
            Assert.Equal("tag", received.Tag);
            port.Close();
            device.Stop();
        }
    }
}
