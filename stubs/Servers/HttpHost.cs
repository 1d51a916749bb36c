// Part of the servers stand-in: a small HTTP server on 127.0.0.1 that hands each request to the party (portal, gateway, logger) it was started for.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ServersStandIn
{
	/// <summary>
	/// Listens on 127.0.0.1:port (port 0 takes a free port) and runs the handler for every
	/// request on a pool thread. A handler that throws gives a 500 reply.
	/// </summary>
	public class HttpHost
	{
		public delegate void Handler(HttpListenerContext ctx);

		private readonly HttpListener listener = new HttpListener();
		private readonly Handler handler;
		private readonly string name;

		public int Port { get; private set; }

		public HttpHost(string name, int port, Handler handler)
		{
			this.name = name;
			this.handler = handler;
			if (port == 0)
			{
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			Port = port;
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			var thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Serve(ctx); });
			}
		}

		private void Serve(HttpListenerContext ctx)
		{
			try
			{
				Program.Log("{0}: {1} {2}", name, ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery);
				handler(ctx);
			}
			catch (Exception e)
			{
				Program.Log("{0}: error {1}", name, e.Message);
				try
				{
					Reply(ctx, 500, "text/plain", e.Message);
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				try
				{
					ctx.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		public static string ReadBody(HttpListenerContext ctx)
		{
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		public static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
		{
			Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(text));
		}

		public static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] data)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = contentType;
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Dates as the parties write them: local time with its offset, which DateTime.Parse reads
		/// back to the same moment.
		/// </summary>
		public static string IsoDate(DateTime dt)
		{
			return dt.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz");
		}
	}
}
