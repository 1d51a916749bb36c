// Part of the servers stand-in: the PWFP-3PRLG pulse logger (three pulse counters logged at a fixed interval), its HTTP pages NodeInfo.cgi and log.cgi and its UDP answer to the announce query.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ServersStandIn
{
	/// <summary>
	/// The logger counts the pulses of three meters (channel 1 electricity at 1000 pulses/kWh,
	/// channel 2 solar production at 1000 pulses/kWh, channel 3 water at a pulse per litre) and
	/// writes the three counters every interval into a ring of MaxLogIndex entries (index 1 ..
	/// MaxLogIndex, then 1 again). It was switched on some hours ago, so a history is there, and
	/// it keeps logging while it runs.
	///   GET /NodeInfo.cgi          type, MAC, firmware date, clock, interval, current and last index
	///   GET /log.cgi?Index=n       the entry at index n (ReadStatus Success), or a failure
	/// UDP: it listens to the announce group and answers a query ("PWFP", or its own MAC) with its
	/// mcastinfo, sent from 127.0.0.1 to the asker's address at the announce port; the IP it gives
	/// is 127.0.0.1 and the port of its HTTP pages is the third field of AI.
	/// </summary>
	public class PulseLogger
	{
		public const string Type = "PWFP-3PRLG";

		private readonly string mac;
		private readonly int interval;
		private readonly int maxIndex;
		private readonly DateTime installed;
		private readonly DateTime firmware;
		private readonly Random random;
		private readonly List<int[]> entries = new List<int[]>();

		public HttpHost Host { get; private set; }
		public IPEndPoint Group { get; private set; }

		public PulseLogger(int port, string mac, int intervalMinutes, double historyHours, int maxIndex, IPEndPoint group)
		{
			this.mac = mac.ToUpperInvariant();
			interval = intervalMinutes;
			this.maxIndex = maxIndex;
			random = new Random(this.mac.GetHashCode());
			DateTime start = DateTime.UtcNow.AddHours(-historyHours);
			long step = TimeSpan.TicksPerMinute * interval;
			installed = new DateTime(start.Ticks - start.Ticks % step, DateTimeKind.Utc);
			firmware = System.IO.File.GetLastWriteTimeUtc(typeof(PulseLogger).Assembly.Location);
			entries.Add(new int[] { 0, random.Next(100000), random.Next(50000), random.Next(200000) });
			Host = new HttpHost("logger", port, Serve);
			Group = group;
			if (group != null)
			{
				var thread = new Thread(Announce);
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// The number of entries written so far (entry n was written at installed + n intervals).
		/// </summary>
		private int Count()
		{
			int count = (int)((DateTime.UtcNow - installed).Ticks / (TimeSpan.TicksPerMinute * interval));
			lock (entries)
			{
				while (entries.Count <= count)
				{
					int[] last = entries[entries.Count - 1];
					DateTime local = installed.AddMinutes(interval * entries.Count).ToLocalTime();
					double hour = local.Hour + local.Minute / 60.0;
					double kw = 0.2 + ((hour >= 17 && hour < 23) ? 0.4 : 0) + random.NextDouble() * 0.5;
					double solar = (hour > 8 && hour < 17) ? 2.5 * Math.Sin(Math.PI * (hour - 8) / 9) * (0.6 + 0.4 * random.NextDouble()) : 0;
					double litres = (hour >= 7 && hour < 9) || (hour >= 18 && hour < 21) ? random.Next(60) : random.Next(5);
					entries.Add(new int[] { 0, last[1] + (int)(kw * interval / 60 * 1000), last[2] + (int)(solar * interval / 60 * 1000), last[3] + (int)(litres * interval / 15) });
				}
			}
			return count;
		}

		private int CurrentIndex(int count)
		{
			return count == 0 ? 0 : (count - 1) % maxIndex + 1;
		}

		private void Serve(HttpListenerContext ctx)
		{
			var ci = CultureInfo.InvariantCulture;
			string path = ctx.Request.Url.AbsolutePath;
			int count = Count();
			var sb = new StringBuilder();
			if (path == "/NodeInfo.cgi")
			{
				sb.Append("<NodeInfo>");
				sb.AppendFormat("<Type>{0}</Type><MAC>{1}</MAC>", Type, mac);
				sb.AppendFormat("<FWVersion>{0}</FWVersion>", HttpHost.IsoDate(firmware));
				sb.AppendFormat("<ClockInfo>{0}</ClockInfo>", HttpHost.IsoDate(DateTime.Now));
				sb.AppendFormat(ci, "<LogInterval>{0}</LogInterval><CurrentLogIndex>{1}</CurrentLogIndex><MaxLogIndex>{2}</MaxLogIndex>", interval, CurrentIndex(count), maxIndex);
				sb.Append("</NodeInfo>");
			}
			else if (path == "/log.cgi")
			{
				int index;
				int.TryParse(ctx.Request.QueryString["Index"], out index);
				int current = CurrentIndex(count);
				// The entry last written at this place of the ring.
				int n = (index < 1 || index > maxIndex || count == 0) ? 0 : count - (current - index + (index > current ? maxIndex : 0));
				sb.Append("<ReadLogResponse>");
				if (n < 1)
				{
					sb.AppendFormat(ci, "<ReadStatus>Failure</ReadStatus><IndexNo>{0}</IndexNo>", index);
				}
				else
				{
					int[] entry;
					lock (entries)
						entry = entries[n];
					sb.Append("<ReadStatus>Success</ReadStatus>");
					sb.AppendFormat("<LogDate>{0}</LogDate>", HttpHost.IsoDate(installed.AddMinutes(interval * n)));
					sb.AppendFormat(ci, "<IndexNo>{0}</IndexNo><PulseEntry1>{1}</PulseEntry1><PulseEntry2>{2}</PulseEntry2><PulseEntry3>{3}</PulseEntry3>", index, entry[1], entry[2], entry[3]);
				}
				sb.Append("</ReadLogResponse>");
			}
			else
			{
				HttpHost.Reply(ctx, 404, "text/plain", "Not found.");
				return;
			}
			HttpHost.Reply(ctx, 200, "text/xml", sb.ToString());
		}

		/// <summary>
		/// Joins the announce group on every interface the client asks from (those that are up,
		/// loopback aside) and answers each query for it.
		/// </summary>
		private void Announce()
		{
			try
			{
				var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				socket.Bind(new IPEndPoint(Group.Address, Group.Port));
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
						continue;
					foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(address.Address))
							continue;
						try
						{
							socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group.Address, address.Address));
						}
						catch (SocketException e)
						{
							Program.Log("logger: cannot join {0} on {1}: {2}", Group.Address, address.Address, e.Message);
						}
					}
				}
				var reply = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				reply.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				byte[] mcastinfo = Encoding.ASCII.GetBytes(string.Format("<mcastinfo><Type>{0}</Type><MAC>{1}</MAC><IP>127.0.0.1</IP><AI>{2}:{3}:{4}</AI></mcastinfo>", Type, mac, "3PRLG", interval, Host.Port));
				var buffer = new byte[1024];
				while (true)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int read = socket.ReceiveFrom(buffer, ref from);
					string query = Encoding.ASCII.GetString(buffer, 0, read).Trim();
					if (query != "PWFP" && query.ToUpperInvariant() != mac)
						continue;
					var asker = new IPEndPoint(((IPEndPoint)from).Address, Group.Port);
					Program.Log("logger: query '{0}' from {1}, answered to {2}", query, from, asker);
					reply.SendTo(mcastinfo, asker);
				}
			}
			catch (Exception e)
			{
				Program.Log("logger: announce stopped: {0}", e.Message);
			}
		}
	}
}
