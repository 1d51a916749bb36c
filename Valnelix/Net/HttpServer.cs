using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Valnelix.Net
{
	/// <summary>
	/// A small HTTP server on HttpListener: it listens as soon as it is made, gives every
	/// visitor a session id (cookie) and hands each request to the request handler, with
	/// Basic authentication when an authentication handler is given.
	/// </summary>
	public class HttpServer
	{
		public delegate bool AuthenticationHandler(HttpListenerContext ctx);
		public delegate bool RequestHandler(HttpListenerContext ctx, string sessionid);
		public delegate bool ErrorHandler(HttpListenerContext ctx, string sessionid);

		private const string SESSIONCOOKIE = "PWSESSIONID";

		private HttpListener _listener;
		private AuthenticationHandler _auth;
		private RequestHandler _request;
		private ErrorHandler _error;
		private Thread[] _workers;

		public string Realm = "";
		public string LastStatus = "Stopped";
		public Exception LastException;

		public HttpServer(int port, AuthenticationHandler auth, RequestHandler request, ErrorHandler error, int threads)
		{
			_auth = auth;
			_request = request;
			_error = error;
			try
			{
				_listener = new HttpListener();
				// The * prefix binds every host name. On Windows this needs admin rights or a URL
				// reservation; otherwise Start throws and LastStatus becomes "Error".
				_listener.Prefixes.Add(string.Format("http://*:{0}/", port));
				// Anonymous too, so that the handler decides (e.g. local /sys/ pages pass).
				_listener.AuthenticationSchemes = auth != null ? AuthenticationSchemes.Basic | AuthenticationSchemes.Anonymous : AuthenticationSchemes.Anonymous;
				_listener.Start();
				LastStatus = "Running";
				// There is at least one worker even when threads is 0 or negative. Each worker
				// blocks in GetContext, so this is the number of requests handled at the same
				// time.
				_workers = new Thread[Math.Max(1, threads)];
				for (int i = 0; i < _workers.Length; i++)
				{
					_workers[i] = new Thread(Work);
					_workers[i].IsBackground = true;
					_workers[i].Name = "HttpServer " + i;
					_workers[i].Start();
				}
			}
			catch (Exception ex)
			{
				// The constructor never throws. After constructing, check IsRunning or LastStatus.
				LastException = ex;
				LastStatus = "Error";
			}
		}

		public bool IsRunning
		{
			get { return _listener != null && _listener.IsListening; }
		}

		public void Quit()
		{
			try
			{
				if (_listener != null && _listener.IsListening)
					_listener.Stop();
				_listener.Close();
			}
			catch (Exception ex)
			{
				LastException = ex;
			}
			LastStatus = "Stopped";
		}

		private void Work()
		{
			while (IsRunning)
			{
				HttpListenerContext ctx;
				try
				{
					// GetContext throws once the listener is stopped or closed, and that ends this
					// worker.
					ctx = _listener.GetContext();
				}
				catch (Exception)
				{
					// Stopped
					return;
				}
				Handle(ctx);
			}
		}

		private void Handle(HttpListenerContext ctx)
		{
			try
			{
				Cookie cookie = ctx.Request.Cookies[SESSIONCOOKIE];
				// The id is a GUID written as 32 hex digits without dashes. A cookie is sent only
				// when the request had none.
				string sessionid = cookie != null && cookie.Value.Length > 0 ? cookie.Value : Guid.NewGuid().ToString("N");
				if (cookie == null)
					ctx.Response.AppendCookie(new Cookie(SESSIONCOOKIE, sessionid, "/"));

				bool allowed = true;
				if (_auth != null)
				{
					// An authentication handler that throws counts as a refusal.
					try { allowed = _auth(ctx); }
					catch (Exception) { allowed = false; }
				}
				if (!allowed)
				{
					ctx.Response.StatusCode = 401;
					// This challenge makes browsers ask for Basic credentials.
					ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
					Answer(ctx, "401 Unauthorized");
				}
				else if (!_request(ctx, sessionid))
				{
					// A status of 400 or more set by the request handler is kept. Otherwise, a
					// false return becomes 404.
					if (ctx.Response.StatusCode < 400)
						ctx.Response.StatusCode = 404;
					// The error handler may write its own page. When it is absent or returns
					// false, the status number is sent as plain text.
					if (_error == null || !_error(ctx, sessionid))
						Answer(ctx, ctx.Response.StatusCode.ToString());
				}
			}
			catch (Exception ex)
			{
				LastException = ex;
				// Setting the status fails once the headers are sent, so that failure is ignored.
				try { ctx.Response.StatusCode = 500; }
				catch (Exception) { }
			}
			finally
			{
				// The response is always closed so the client is not left waiting.
				try { ctx.Response.Close(); }
				catch (Exception) { }
			}
		}

		private static void Answer(HttpListenerContext ctx, string text)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(text);
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			// ContentLength64 must be set before anything is written to the output stream.
			ctx.Response.ContentLength64 = buffer.Length;
			ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
		}
	}
}
