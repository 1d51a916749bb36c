using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Valnelix.Settings;

namespace Valnelix.Util
{
	/// <summary>
	/// The process register that the programs share: for each program id its start info, process
	/// id, database, heartbeat and stop request. Each id is one file of name=value lines in a
	/// folder of the user's local application data, so that every program of the user sees it.
	/// </summary>
	public static class PWProcess
	{
		private static readonly object _lock = new object();

		/// <summary>
		/// Set while the program shuts down; long loops end early.
		/// </summary>
		public static bool IsTerminating { get; set; }

		public static string RegisterFolder
		{
			get
			{
				string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.REGSUBPATH), "Processes");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		private static string RegisterFile(string id)
		{
			return Path.Combine(RegisterFolder, PWFile.CleanName(id) + ".reg");
		}

		private static Dictionary<string, string> ReadRegister(string id)
		{
			string file = RegisterFile(id);
			for (int retry = 0; ; retry++)
			{
				try
				{
					if (!File.Exists(file)) return null;
					Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (string line in File.ReadAllLines(file))
					{
						int eq = line.IndexOf('=');
						if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
					}
					return values;
				}
				catch (IOException)
				{
					// Another program is writing the entry.
					if (retry > 10) throw;
					Thread.Sleep(20);
				}
			}
		}

		private static void WriteRegister(string id, Dictionary<string, string> values)
		{
			string file = RegisterFile(id);
			string temp = file + "." + Process.GetCurrentProcess().Id + ".tmp";
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values)
			{
				lines.Add(kv.Key + "=" + (kv.Value ?? "").Replace("\r", " ").Replace("\n", " "));
			}
			File.WriteAllLines(temp, lines.ToArray());
			if (File.Exists(file)) File.Delete(file);
			File.Move(temp, file);
		}

		/// <summary>
		/// Registers the running program under id, with what it takes to start it again.
		/// </summary>
		public static void Register(string id, string args, string workdir, string database)
		{
			if (string.IsNullOrEmpty(id)) return;
			Assembly entry = Assembly.GetEntryAssembly();
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			values["FileName"] = entry != null ? entry.Location : Process.GetCurrentProcess().MainModule.FileName;
			values["Arguments"] = args;
			values["WorkingDirectory"] = Path.GetFullPath(string.IsNullOrEmpty(workdir) ? "." : workdir);
			values["Database"] = database;
			values["Pid"] = Process.GetCurrentProcess().Id.ToString();
			values["HeartBeat"] = DateTime.UtcNow.Ticks.ToString();
			values["Stop"] = ((int)PWStop.None).ToString();
			lock (_lock)
			{
				WriteRegister(id, values);
			}
		}

		/// <summary>
		/// Removes the entry of id, but only when this process made it.
		/// </summary>
		public static void Unregister(string id)
		{
			if (string.IsNullOrEmpty(id)) return;
			lock (_lock)
			{
				Dictionary<string, string> values = ReadRegister(id);
				if (values != null && GetPid(values) == Process.GetCurrentProcess().Id)
				{
					File.Delete(RegisterFile(id));
				}
			}
		}

		public static bool IsRegistered(string id)
		{
			return !string.IsNullOrEmpty(id) && ReadRegister(id) != null;
		}

		/// <summary>
		/// The ids of all registered programs.
		/// </summary>
		public static List<string> GetRegisteredIds()
		{
			List<string> ids = new List<string>();
			foreach (string file in Directory.GetFiles(RegisterFolder, "*.reg"))
			{
				ids.Add(Path.GetFileNameWithoutExtension(file));
			}
			return ids;
		}

		public static object GetRegisterValue(string id, string name)
		{
			Dictionary<string, string> values = ReadRegister(id);
			string value;
			return (values != null && values.TryGetValue(name, out value)) ? value : null;
		}

		/// <summary>
		/// Sets one value of a registered program; an id that isn't registered is left alone.
		/// Enums are kept as their number.
		/// </summary>
		public static void SetRegisterValue(string id, string name, object value)
		{
			if (string.IsNullOrEmpty(id)) return;
			lock (_lock)
			{
				Dictionary<string, string> values = ReadRegister(id);
				if (values == null) return;
				values[name] = value == null ? "" : (value is Enum ? Convert.ToInt32(value).ToString() : value.ToString());
				WriteRegister(id, values);
			}
		}

		/// <summary>
		/// A registered program tells that it is alive.
		/// </summary>
		public static void HeartBeat(string id)
		{
			SetRegisterValue(id, "HeartBeat", DateTime.UtcNow.Ticks);
		}

		/// <summary>
		/// Seconds since the last heartbeat of id; int.MaxValue when it isn't registered.
		/// </summary>
		public static int GetHeartBeatAge(string id)
		{
			long ticks;
			object value = GetRegisterValue(id, "HeartBeat");
			if (value == null || !long.TryParse(value.ToString(), out ticks))
			{
				return int.MaxValue;
			}
			return (int)Math.Min(int.MaxValue, (DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc)).TotalSeconds);
		}

		public static bool StopRequested(string id)
		{
			int stop;
			object value = GetRegisterValue(id, "Stop");
			return value != null && int.TryParse(value.ToString(), out stop) && stop != (int)PWStop.None;
		}

		/// <summary>
		/// What it takes to start the registered program again; null when id isn't registered.
		/// </summary>
		public static ProcessStartInfo GetStartInfo(string id)
		{
			Dictionary<string, string> values = string.IsNullOrEmpty(id) ? null : ReadRegister(id);
			if (values == null || !values.ContainsKey("FileName")) return null;
			ProcessStartInfo si = new ProcessStartInfo(values["FileName"], values.ContainsKey("Arguments") ? values["Arguments"] : "");
			if (values.ContainsKey("WorkingDirectory")) si.WorkingDirectory = values["WorkingDirectory"];
			si.UseShellExecute = false;
			return si;
		}

		/// <summary>
		/// Starts a program; under Mono an .exe runs through the Mono runtime.
		/// </summary>
		public static Process StartProgram(ProcessStartInfo si)
		{
			if (si == null) return null;
			if (Type.GetType("Mono.Runtime") != null && si.FileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
			{
				ProcessStartInfo mono = new ProcessStartInfo("mono", "\"" + si.FileName + "\" " + si.Arguments);
				mono.WorkingDirectory = si.WorkingDirectory;
				mono.UseShellExecute = false;
				si = mono;
			}
			return Process.Start(si);
		}

		private static int GetPid(Dictionary<string, string> values)
		{
			int pid;
			string value;
			return (values.TryGetValue("Pid", out value) && int.TryParse(value, out pid)) ? pid : 0;
		}

		/// <summary>
		/// Asks the program of id to stop and waits up to ten seconds for it; then it is ended.
		/// Its entry is removed.
		/// </summary>
		public static void StopApplication(string id)
		{
			Dictionary<string, string> values = ReadRegister(id);
			if (values == null) return;
			SetRegisterValue(id, "Stop", PWStop.ThisInstance);
			int pid = GetPid(values);
			if (pid > 0 && pid != Process.GetCurrentProcess().Id)
			{
				try
				{
					Process p = Process.GetProcessById(pid);
					if (!p.WaitForExit(10000))
					{
						p.Kill();
						p.WaitForExit(5000);
					}
				}
				catch (ArgumentException)
				{
					// Not running any more.
				}
			}
			lock (_lock)
			{
				try { File.Delete(RegisterFile(id)); } catch (IOException) { }
			}
		}

		/// <summary>
		/// Appends a line with the time to a log; {0} in the file name is the date. A path that
		/// names no folder (it starts with "\\") is not written, as on Windows.
		/// </summary>
		public static void dbgWrite(string logpathFormat, string fmt, params object[] args)
		{
			try
			{
				if (string.IsNullOrEmpty(logpathFormat) || logpathFormat.StartsWith("\\\\")) return;
				string file = string.Format(logpathFormat, DateTime.Now.ToString("yyyyMMdd"));
				lock (_lock)
				{
					File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + string.Format(fmt, args) + Environment.NewLine);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
