using System;
using System.IO;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Debug
{
	/// <summary>
	/// Trace lines of the ports, modules and servers: "time source direction text", written to
	/// trace.log in PWSettings.TracingFolder while tracing is on (PWSettings.IsTracingToFile).
	/// </summary>
	public static class Tracing
	{
		private static readonly object _lock = new object();

		public static void Trace(string source, string direction, string fmt, params object[] args)
		{
			if (!PWSettings.IsTracingToFile) return;
			try
			{
				string text = args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
				lock (_lock)
				{
					File.AppendAllText(Path.Combine(PWSettings.TracingFolder, "trace.log"),
						string.Format("{0} {1} {2} {3}{4}", PWFormat.ISODateTimeString(DateTime.Now), source, direction, text, Environment.NewLine));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
