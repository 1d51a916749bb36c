// Stand-in for the outside servers the Core threads and the update wizard talk to (machines these tests can't have): the vendor portal, the Smile P1 gateway and the PWFP-3PRLG pulse logger, each on its own port of 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;

namespace ServersStandIn
{
	/// <summary>
	/// Usage: ServersStandIn.exe PARTY ... [PARTY ...]   (PORT 0 takes a free port)
	///   portal PORT UPDATEFOLDER KEEPFOLDER
	///       the vendor portal: licence validation always refused; update files from UPDATEFOLDER
	///       (software/..., firmware/TYPE[/HWVERSION]/...); uploads and crash reports kept in
	///       KEEPFOLDER. Point PWSettings.ValidationUrl (and UpdateUrl, UploadUrl) at
	///       http://127.0.0.1:PORT
	///   smile PORT SMILEID [history=HOURS]
	///       the Smile P1 gateway with a simulated smart meter installed HOURS (24) ago; the
	///       gateway's host in the database (PWGateway "smilep1" SMILEID) is 127.0.0.1:PORT
	///   logger PORT MAC [interval=MINUTES] [history=HOURS] [maxindex=N] [announce=GROUP:UDPPORT]
	///       the pulse logger, logging every MINUTES (15) since HOURS (24) ago in a ring of N
	///       (8192) entries; it answers announce queries on GROUP:UDPPORT (PWFPAnnounce's
	///       MulticastAddress and MulticastPort, 224.0.0.1:4096 unless they are changed)
	/// For each party the first line written is "NAME listening on 127.0.0.1:PORT".
	/// </summary>
	public static class Program
	{
		private static readonly object output = new object();

		public static int Main(string[] args)
		{
			try
			{
				int i = 0;
				int parties = 0;
				while (i < args.Length)
				{
					string party = args[i++];
					var positional = new List<string>();
					var options = new Dictionary<string, string>();
					while (i < args.Length && args[i] != "portal" && args[i] != "smile" && args[i] != "logger")
					{
						string arg = args[i++];
						int eq = arg.IndexOf('=');
						if (eq > 0)
							options[arg.Substring(0, eq)] = arg.Substring(eq + 1);
						else
							positional.Add(arg);
					}
					Start(party, positional, options);
					parties++;
				}
				if (parties == 0)
					throw new ArgumentException("no party named");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: ServersStandIn.exe portal PORT UPDATEFOLDER KEEPFOLDER | smile PORT SMILEID [history=HOURS] | logger PORT MAC [interval=MINUTES] [history=HOURS] [maxindex=N] [announce=GROUP:UDPPORT] ...");
				return 2;
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		private static void Start(string party, List<string> args, Dictionary<string, string> options)
		{
			switch (party)
			{
				case "portal":
					Need(party, args, 3);
					var portal = new Portal(int.Parse(args[0]), args[1], args[2]);
					Listening(party, portal.Host.Port, "");
					break;
				case "smile":
					Need(party, args, 2);
					var smile = new SmileGateway(int.Parse(args[0]), args[1], Option(options, "history", 24));
					Listening(party, smile.Host.Port, "");
					break;
				case "logger":
					Need(party, args, 2);
					IPEndPoint group = new IPEndPoint(IPAddress.Parse("224.0.0.1"), 4096);
					string announce;
					if (options.TryGetValue("announce", out announce))
					{
						string[] parts = announce.Split(':');
						group = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
					}
					var logger = new PulseLogger(int.Parse(args[0]), args[1], (int)Option(options, "interval", 15), Option(options, "history", 24), (int)Option(options, "maxindex", 8192), group);
					Listening(party, logger.Host.Port, string.Format(" (announce {0})", group));
					break;
				default:
					throw new ArgumentException("unknown party '" + party + "'");
			}
		}

		private static void Need(string party, List<string> args, int count)
		{
			if (args.Count != count)
				throw new ArgumentException(string.Format("{0} takes {1} values", party, count));
		}

		private static double Option(Dictionary<string, string> options, string name, double value)
		{
			string text;
			return options.TryGetValue(name, out text) ? double.Parse(text, CultureInfo.InvariantCulture) : value;
		}

		private static void Listening(string party, int port, string extra)
		{
			Log("{0} listening on 127.0.0.1:{1}{2}", party, port, extra);
		}

		public static void Log(string format, params object[] args)
		{
			lock (output)
			{
				Console.WriteLine(format, args);
				Console.Out.Flush();
			}
		}
	}
}
