using System;
using System.Diagnostics;
using System.IO;
using Valnelix.Settings;

namespace Valnelix.Debug
{
	/// <summary>
	/// Debug output of a program in debug mode: what it writes through System.Diagnostics.Trace and
	/// Debug goes to debug.log in PWSettings.TracingFolder.
	/// </summary>
	public static class Dbg
	{
		private static TextWriterTraceListener _listener;

		public static void Init()
		{
			if (_listener != null) return;
			Directory.CreateDirectory(PWSettings.TracingFolder);
			_listener = new TextWriterTraceListener(Path.Combine(PWSettings.TracingFolder, "debug.log"));
			System.Diagnostics.Trace.Listeners.Add(_listener);
			System.Diagnostics.Trace.AutoFlush = true;
		}
	}
}
