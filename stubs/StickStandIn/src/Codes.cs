// Stand-in for the USB stick: the IO stack's command code table (008 Protocol_overview), ack codes and module type numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace StickStandIn
{
	/// <summary>
	/// Reads the IO stack's own code table (embedded at build time from Valnelix/IO/Properties):
	/// "C;code;interface;from command group version;implementation" and
	/// "F;module type;firmware timestamp;base version;command group version".
	/// </summary>
	internal static class Codes
	{
		private class Row
		{
			public string Code, Interface, Implementation;
			public Version From;
		}

		private static readonly List<Row> Rows = new List<Row>();
		private static readonly Dictionary<string, SortedDictionary<DateTime, Version[]>> Firmwares = new Dictionary<string, SortedDictionary<DateTime, Version[]>>();

		/// <summary>The values of the IO stack's AckCode enum.</summary>
		private static readonly Dictionary<string, ushort> Acks = new Dictionary<string, ushort>
		{
			{ "HN_OK", 0x00C1 },
			{ "HN_EMBER_STACK_ERROR", 0x00C2 },
			{ "HN_COMMAND_NOT_ALLOWED", 0x00C3 },
			{ "HN_COMMAND_INVALID", 0x00C4 },
			{ "HN_FLASH_ERASED", 0x00C5 },
			{ "HN_PUBLIC_NETWORK_INFO_COMPLETE", 0x00C6 },
			{ "HN_ACKREQUESTSELFREMOVALFROMNETWORK", 0x00C7 },
			{ "HN_ACKSETSCANPARAMS_ACK", 0x00C8 },
			{ "HN_ACKSETSCANPARAMS_NACK", 0x00C9 },
		};

		static Codes()
		{
			using (Stream s = typeof(Codes).Assembly.GetManifestResourceStream("Protocol_overview"))
			using (var reader = new StreamReader(s))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] f = line.Trim().Split(';');
					if (f.Length != 5) continue;
					// Class names are given under Valnelix.IO.Commands; the last part names them here.
					if (f[0] == "C")
						Rows.Add(new Row { Code = f[1], Interface = f[2].Substring(f[2].LastIndexOf('.') + 1), From = new Version(f[3]), Implementation = f[4].Substring(f[4].LastIndexOf('.') + 1) });
					else if (f[0] == "F")
					{
						if (!Firmwares.ContainsKey(f[1])) Firmwares[f[1]] = new SortedDictionary<DateTime, Version[]>();
						DateTime stamp = DateTime.SpecifyKind(DateTime.ParseExact(f[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTimeKind.Utc);
						Firmwares[f[1]][stamp] = new[] { new Version(f[3]), new Version(f[4]) };
					}
				}
			}
		}

		/// <summary>The interfaces the code stands for (a request from the host).</summary>
		public static IEnumerable<string> Names(string code)
		{
			foreach (Row r in Rows)
				if (r.Code == code) yield return r.Interface;
		}

		/// <summary>The row for an interface that a module of the given command group version uses: the highest at or below it, else the oldest.</summary>
		private static Row Find(string iface, Version version)
		{
			Row best = null, oldest = null;
			foreach (Row r in Rows)
			{
				if (r.Interface != iface) continue;
				if (oldest == null || r.From < oldest.From) oldest = r;
				if (r.From <= version && (best == null || r.From > best.From)) best = r;
			}
			if (best == null && oldest == null) throw new KeyNotFoundException(iface);
			return best ?? oldest;
		}

		public static string Code(string iface, Version version) { return Find(iface, version).Code; }

		public static string Implementation(string iface, Version version) { return Find(iface, version).Implementation; }

		public static ushort Ack(string name) { return Acks[name]; }

		/// <summary>The newest firmware the table lists for a module type.</summary>
		public static DateTime NewestFirmware(Kind kind)
		{
			DateTime newest = DateTime.MinValue;
			foreach (DateTime d in Firmwares[TypeName(kind)].Keys) newest = d;
			return newest;
		}

		/// <summary>Base and command group version of a firmware: those of the last listed timestamp at or before it.</summary>
		public static Version[] Versions(Kind kind, DateTime firmware)
		{
			Version[] found = null;
			foreach (KeyValuePair<DateTime, Version[]> p in Firmwares[TypeName(kind)])
				if (p.Key <= firmware || found == null) found = p.Value;
			return found;
		}

		/// <summary>The module type, as the IO stack's PWModuleType names and numbers it.</summary>
		public static string TypeName(Kind kind)
		{
			switch (kind)
			{
				case Kind.Stick: return "MC";
				case Kind.CirclePlus: return "NC";
				case Kind.Circle: return "NR";
				case Kind.Switch: return "SEDSwitch";
				case Kind.Scan: return "SEDScan";
				default: return "SEDSense";
			}
		}

		public static byte TypeNumber(Kind kind)
		{
			switch (kind)
			{
				case Kind.Stick: return 0;
				case Kind.CirclePlus: return 1;
				case Kind.Circle: return 2;
				case Kind.Switch: return 3;
				case Kind.Scan: return 6;
				default: return 5;
			}
		}
	}
}
