using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Valnelix.IO.Utilities;

namespace Valnelix.Tests.IO
{
    /// <summary>
    /// The other end of a tcp:// port for tests: collects the frames the host writes and answers
    /// each with the frames Answer gives (2.x framing: code, handle, data, CRC). Every request
    /// gets the next handle.
    /// </summary>
    internal class LoopbackStick : IDisposable
    {
        public const string Header = "\x05\x05\x03\x03";

        private TcpListener _listener;
        private Thread _acceptThread;
        private List<TcpClient> _clients = new List<TcpClient>();
        private ushort _handle;

        public List<string> Frames = new List<string>();
        public int Connections;

        /// <summary>
        /// Given the code and data of a request and its handle, the frames to send back.
        /// </summary>
        public Func<string, string, ushort, IEnumerable<string>> Answer = (code, data, handle) => new string[0];

        /// <summary>
        /// Called after the answers to a frame, with its code and the connection, for a device
        /// that goes on in raw bytes (firmware transfer).
        /// </summary>
        public Action<string, NetworkStream> Raw;

        private NetworkStream _lastStream;

        public LoopbackStick()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop);
            _acceptThread.IsBackground = true;
            _acceptThread.Start();
        }

        public string PortName
        {
            get { return "tcp://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public static string Frame(string code, ushort handle, string data)
        {
            string body = code + handle.ToString("X4") + data;
            return Header + body + CRC16.GetCRC16(body) + "\r\n";
        }

        public static string Ack(ushort handle, string ackCode)
        {
            return Frame("0000", handle, ackCode);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                        Connections++;
                    }
                    Thread reader = new Thread(() => ReadLoop(client));
                    reader.IsBackground = true;
                    reader.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReadLoop(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            _lastStream = stream;
            StringBuilder buffer = new StringBuilder();
            byte[] bytes = new byte[1024];
            try
            {
                int read;
                while ((read = stream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    buffer.Append(Encoding.ASCII.GetString(bytes, 0, read));
                    int end;
                    while ((end = buffer.ToString().IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        string frame = buffer.ToString(0, end + 2);
                        buffer.Remove(0, end + 2);
                        lock (Frames)
                        {
                            Frames.Add(frame);
                        }
                        string body = frame.Substring(Header.Length, frame.Length - Header.Length - 6);
                        ushort handle = ++_handle;
                        foreach (string answer in Answer(body.Substring(0, 4), body.Substring(4), handle))
                        {
                            byte[] reply = Encoding.ASCII.GetBytes(answer);
                            stream.Write(reply, 0, reply.Length);
                            Thread.Sleep(5);
                        }
                        if (Raw != null)
                            Raw(body.Substring(0, 4), stream);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends an unsolicited frame on the latest connection.
        /// </summary>
        public void Send(string frame)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(frame);
            _lastStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                    client.Close();
            }
        }
    }
}
