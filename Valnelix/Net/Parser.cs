using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;

namespace Valnelix.Net
{
	/// <summary>
	/// Base of the page parsers: the output buffer, the 120 seconds a script may run, the
	/// script's folder, the session variables (kept per session id between requests) and the
	/// cache of preprocessed scripts.
	/// </summary>
	public class Parser
	{
		public const int TIMEOUT = 120000;

		private static Dictionary<string, Dictionary<string, object>> _sessions = new Dictionary<string, Dictionary<string, object>>();
		private static Dictionary<string, string> _cache = new Dictionary<string, string>();

		protected StringBuilder _output = new StringBuilder(1000);
		protected Timer _timeout;
		protected Dictionary<string, object> _sessionvars;
		protected HttpListenerContext _context;

		public Parser(HttpListenerContext ctx, string sessionid, string root, string scriptpath)
		{
			_context = ctx;
			SessionId = sessionid;
			Root = root;
			Path = System.IO.Path.GetDirectoryName(scriptpath);
			_sessionvars = GetSessionVars(sessionid);
			_timeout = new Timer(TIMEOUT);
			_timeout.AutoReset = false;
			_timeout.Elapsed += delegate(object sender, ElapsedEventArgs e) { TimedOut = true; };
			_timeout.Start();
		}

		public string SessionId { get; private set; }
		public string Root { get; private set; }
		/// <summary>
		/// The folder of the script; includes are relative to it.
		/// </summary>
		public string Path { get; set; }
		public bool TimedOut { get; set; }

		public static Dictionary<string, object> GetSessionVars(string sessionid)
		{
			lock (_sessions)
			{
				Dictionary<string, object> vars;
				if (!_sessions.TryGetValue(sessionid ?? "", out vars))
				{
					vars = new Dictionary<string, object>();
					_sessions[sessionid ?? ""] = vars;
				}
				return vars;
			}
		}

		/// <summary>
		/// Gives the script another 120 seconds.
		/// </summary>
		public void ResetTimer()
		{
			_timeout.Stop();
			_timeout.Start();
		}

		public virtual string GetTrace()
		{
			return "";
		}

		public virtual void SetCompatibilityFlag(string flag, bool on)
		{
		}

		public virtual bool RunScript(string script)
		{
			return false;
		}

		public virtual bool ParseFastScript(string script)
		{
			return false;
		}

		public virtual void Exit()
		{
			_timeout.Stop();
		}

		/// <summary>
		/// Runs a script file (e.g. the cached one) and ends the run.
		/// </summary>
		public void Run(string script)
		{
			try
			{
				RunScript(script);
			}
			finally
			{
				Exit();
			}
		}

		public void Write(string text)
		{
			_output.Append(text);
		}

		public void Write(string text, string text2)
		{
			_output.Append(text).Append(text2);
		}

		public void Write(string script, Exception ex)
		{
			_output.AppendFormat("\r\n<hr>\r\nError in '{0}': {1}\r\n", script, ex.Message);
		}

		public string Flush()
		{
			string text = _output.ToString();
			_output.Length = 0;
			return text;
		}

		public virtual string Preprocess(string source)
		{
			return source;
		}

		/// <summary>
		/// The cached copy of a script, or null when there is none or the script is newer.
		/// </summary>
		public string getCachedPath(string scriptpath)
		{
			lock (_cache)
			{
				string cache;
				if (_cache.TryGetValue(scriptpath, out cache) && File.Exists(cache)
					&& File.GetLastWriteTimeUtc(cache) >= File.GetLastWriteTimeUtc(scriptpath))
					return cache;
				return null;
			}
		}

		public string SetCache(string scriptpath, string sessionid, string source)
		{
			string cache = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pte_" + Valnelix.Util.PWBin.MD5(scriptpath) + ".cache");
			File.WriteAllText(cache, source);
			lock (_cache)
			{
				_cache[scriptpath] = cache;
			}
			return cache;
		}

		public static void ClearCache(string scriptpath)
		{
			lock (_cache)
			{
				_cache.Remove(scriptpath);
			}
		}
	}
}
