using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valnelix.Net;

namespace Valnelix.Tests.Net
{
    /// <summary>
    /// A temp folder and a free loopback port for a test's own server.
    /// </summary>
    public class Loopback : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance, so tests running side by side never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "valnelix-net-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public HttpServer Server;

        public Loopback()
        {
            Directory.CreateDirectory(Dir);
            // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so the
            // test's own server can bind that number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
        }

        public string Url(string path)
        {
            return string.Format("http://127.0.0.1:{0}/{1}", Port, path);
        }

        public void Serve(HttpServer.RequestHandler handler)
        {
            Server = new HttpServer(Port, null, handler, null, 2);
        }

        public static bool Answer(HttpListenerContext ctx, string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            // The length is set before the first write, because that write sends the headers.
            ctx.Response.ContentLength64 = buffer.Length;
            ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
            return true;
        }

        public void Dispose()
        {
            // Server is null when Serve was never called. The server is stopped before its folder
            // is deleted.
            if (Server != null) Server.Quit();
            Directory.Delete(Dir, true);
        }
    }
}
