// Part of the servers stand-in: the Smile P1 gateway (HTTP, XML) that reads the simulated smart meter, as SmileP1Thread asks it for its beacon, meter modules, cumulative logs and telegrams.
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ServersStandIn
{
	/// <summary>
	/// GET /configuration/beacon                       product, version, REST root, addresses
	/// GET /core/smartmeter/modules                    the electricity and gas module with their
	///                                                 current counters (one cumulative log per
	///                                                 type and tariff) and powers (point logs)
	/// GET /core/smartmeter/modules/cumulative_logs?from=yyyyMMddHHmm[ss]&amp;to=yyyyMMddHHmmss (UTC)
	///                                                 the counters at each whole hour between
	/// GET /core/smartmeter/telegrams?from=..&amp;to=..    the meter's telegrams (DSMR 3, one kept per
	///                                                 minute) between
	/// The module ids and meter serials follow from the gateway's id.
	/// </summary>
	public class SmileGateway
	{
		public const string RestRoot = "/core";

		private readonly string id;
		private readonly P1Meter meter;
		private readonly string electricityId;
		private readonly string gasId;
		private readonly string electricitySerial;
		private readonly string gasSerial;

		public HttpHost Host { get; private set; }

		public SmileGateway(int port, string id, double historyHours)
		{
			this.id = id;
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(id));
			meter = new P1Meter(BitConverter.ToInt32(hash, 0), DateTime.UtcNow.AddHours(-historyHours));
			electricityId = Hex(id + "/electricity");
			gasId = Hex(id + "/gas");
			electricitySerial = "E" + Digits(hash, 0, 13);
			gasSerial = "G" + Digits(hash, 6, 16);
			Host = new HttpHost("smile", port, Serve);
		}

		private void Serve(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
			XmlDocument doc;
			switch (path)
			{
				case "/configuration/beacon":
					doc = Beacon();
					break;
				case RestRoot + "/smartmeter/modules":
					doc = Modules();
					break;
				case RestRoot + "/smartmeter/modules/cumulative_logs":
					doc = CumulativeLogs(Time(ctx, "from"), Time(ctx, "to"));
					break;
				case RestRoot + "/smartmeter/telegrams":
					doc = Telegrams(Time(ctx, "from"), Time(ctx, "to"));
					break;
				default:
					HttpHost.Reply(ctx, 404, "text/plain", "Not found.");
					return;
			}
			HttpHost.Reply(ctx, 200, "text/xml", doc.OuterXml);
		}

		private static DateTime Time(HttpListenerContext ctx, string name)
		{
			string value = ctx.Request.QueryString[name];
			DateTime t;
			if (value != null && DateTime.TryParseExact(value, new string[] { "yyyyMMddHHmmss", "yyyyMMddHHmm" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t))
				return t;
			throw new ArgumentException("'" + name + "' is missing or not a time.");
		}

		private XmlDocument Beacon()
		{
			var doc = new XmlDocument();
			XmlElement beacon = Add(doc, "beacon");
			Add(beacon, "server_timestamp", HttpHost.IsoDate(DateTime.Now));
			Add(beacon, "product", "smile");
			Add(beacon, "version", typeof(SmileGateway).Assembly.GetName().Version.ToString());
			Add(beacon, "rest_root", RestRoot);
			Add(beacon, "lan_ip", "127.0.0.1");
			Add(beacon, "wifi_ip", "");
			Add(beacon, "smile_id", id);
			return doc;
		}

		private XmlDocument Modules()
		{
			DateTime now = DateTime.UtcNow;
			P1Meter.Reading r = meter.At(now);
			var doc = new XmlDocument();
			XmlElement modules = Add(doc, "modules");

			XmlElement logs = Add(Module(modules, electricityId), "cumulative_logs");
			Counter(logs, "electricity_consumed", "Wh", r.Time, "nl_offpeak", r.ImportOffpeakWh);
			Counter(logs, "electricity_consumed", "Wh", r.Time, "nl_peak", r.ImportPeakWh);
			Counter(logs, "electricity_produced", "Wh", r.Time, "nl_offpeak", r.ExportOffpeakWh);
			Counter(logs, "electricity_produced", "Wh", r.Time, "nl_peak", r.ExportPeakWh);
			XmlElement points = Add((XmlElement)logs.ParentNode, "point_logs");
			Counter(points, "electricity_consumed", "W", r.Time, null, r.ImportW);
			Counter(points, "electricity_produced", "W", r.Time, null, r.ExportW);

			// The gas meter reports once an hour.
			DateTime hour = WholeHour(now);
			P1Meter.Reading g = meter.At(hour) ?? meter.At(meter.Installed);
			logs = Add(Module(modules, gasId), "cumulative_logs");
			Counter(logs, "gas_consumed", "m3", g.Time, null, g.GasM3);
			return doc;
		}

		private XmlElement Module(XmlElement modules, string moduleId)
		{
			XmlElement module = Add(modules, "module");
			module.SetAttribute("id", moduleId);
			return module;
		}

		/// <summary>
		/// One log of the current value of a type (and tariff), over the meter's life so far.
		/// </summary>
		private XmlElement Counter(XmlElement parent, string type, string unit, DateTime time, string tariff, double value)
		{
			XmlElement log = Add(parent, parent.Name == "point_logs" ? "point_log" : "cumulative_log");
			Add(log, "type", type);
			Add(log, "unit", unit);
			XmlElement period = Period(log, meter.Installed, time);
			Measurement(period, time, tariff, value);
			return log;
		}

		private XmlDocument CumulativeLogs(DateTime from, DateTime to)
		{
			var doc = new XmlDocument();
			XmlElement modules = Add(doc, "modules");
			XmlElement electricity = Module(modules, electricityId);
			XmlElement consumed = Log(electricity, "electricity_consumed", "Wh", from, to);
			XmlElement produced = Log(electricity, "electricity_produced", "Wh", from, to);
			XmlElement gas = Log(Module(modules, gasId), "gas_consumed", "m3", from, to);
			DateTime first = from < meter.Installed ? meter.Installed : from;
			if (WholeHour(first) < first)
				first = WholeHour(first).AddHours(1);
			for (DateTime hour = first; hour <= to && hour <= DateTime.UtcNow; hour = hour.AddHours(1))
			{
				P1Meter.Reading r = meter.At(hour);
				Measurement(consumed, hour, "nl_offpeak", r.ImportOffpeakWh);
				Measurement(consumed, hour, "nl_peak", r.ImportPeakWh);
				Measurement(produced, hour, "nl_offpeak", r.ExportOffpeakWh);
				Measurement(produced, hour, "nl_peak", r.ExportPeakWh);
				Measurement(gas, hour, null, r.GasM3);
			}
			return doc;
		}

		/// <summary>
		/// A cumulative log of a module over a period; gives the period element.
		/// </summary>
		private XmlElement Log(XmlElement module, string type, string unit, DateTime from, DateTime to)
		{
			XmlElement logs = module.SelectSingleNode("cumulative_logs") as XmlElement ?? Add(module, "cumulative_logs");
			XmlElement log = Add(logs, "cumulative_log");
			Add(log, "type", type);
			Add(log, "unit", unit);
			return Period(log, from, to);
		}

		private XmlDocument Telegrams(DateTime from, DateTime to)
		{
			var doc = new XmlDocument();
			XmlElement telegrams = Add(doc, "telegrams");
			DateTime first = from < meter.Installed ? meter.Installed : from;
			first = new DateTime(first.Ticks + (TimeSpan.TicksPerMinute - first.Ticks % TimeSpan.TicksPerMinute) % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
			for (DateTime t = first; t <= to && t <= DateTime.UtcNow; t = t.AddMinutes(1))
			{
				XmlElement telegram = Add(telegrams, "telegram", Telegram(meter.At(t)));
				telegram.SetAttribute("log_date", HttpHost.IsoDate(t));
			}
			return doc;
		}

		/// <summary>
		/// The meter's telegram at a reading (DSMR 3: electricity in kWh per tariff, the gas
		/// reading of the last whole hour).
		/// </summary>
		private string Telegram(P1Meter.Reading r)
		{
			DateTime hour = WholeHour(r.Time);
			P1Meter.Reading g = meter.At(hour) ?? r;
			var ci = CultureInfo.InvariantCulture;
			var sb = new StringBuilder();
			sb.Append("/XMX5XMXABCE").Append(electricitySerial.Substring(1, 9)).Append("\n\n");
			sb.AppendFormat("0-0:96.1.1({0})\n", HexText(electricitySerial));
			sb.AppendFormat(ci, "1-0:1.8.1({0:00000.000}*kWh)\n", r.ImportOffpeakWh / 1000);
			sb.AppendFormat(ci, "1-0:1.8.2({0:00000.000}*kWh)\n", r.ImportPeakWh / 1000);
			sb.AppendFormat(ci, "1-0:2.8.1({0:00000.000}*kWh)\n", r.ExportOffpeakWh / 1000);
			sb.AppendFormat(ci, "1-0:2.8.2({0:00000.000}*kWh)\n", r.ExportPeakWh / 1000);
			sb.AppendFormat("0-0:96.14.0({0})\n", P1Meter.IsOffpeak(r.Time) ? "0001" : "0002");
			sb.AppendFormat(ci, "1-0:1.7.0({0:0000.00}*kW)\n", r.ImportW / 1000);
			sb.AppendFormat(ci, "1-0:2.7.0({0:0000.00}*kW)\n", r.ExportW / 1000);
			sb.Append("0-0:17.0.0(0999.00*kW)\n0-0:96.3.10(1)\n0-0:96.13.1()\n0-0:96.13.0()\n");
			sb.Append("0-1:24.1.0(3)\n");
			sb.AppendFormat("0-1:96.1.0({0})\n", HexText(gasSerial));
			sb.AppendFormat("0-1:24.3.0({0:yyMMddHHmmss})(00)(60)(1)(0-1:24.2.1)(m3)\n", hour.ToLocalTime());
			sb.AppendFormat(ci, "({0:00000.000})\n", g.GasM3);
			sb.Append("0-1:24.4.0(1)\n!");
			return sb.ToString();
		}

		private static XmlElement Period(XmlElement log, DateTime start, DateTime end)
		{
			XmlElement period = Add(log, "period");
			period.SetAttribute("start_date", HttpHost.IsoDate(start));
			period.SetAttribute("end_date", HttpHost.IsoDate(end));
			return period;
		}

		private static void Measurement(XmlElement period, DateTime time, string tariff, double value)
		{
			XmlElement m = Add(period, "measurement", value.ToString("0.###", CultureInfo.InvariantCulture));
			m.SetAttribute("log_date", HttpHost.IsoDate(time));
			if (tariff != null)
			{
				// The modules list names the tariff "tariff_type", the logs "tariff_indicator".
				m.SetAttribute("tariff_type", tariff);
				m.SetAttribute("tariff_indicator", tariff);
			}
		}

		private static DateTime WholeHour(DateTime utc)
		{
			return new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, 0, 0, DateTimeKind.Utc);
		}

		private static XmlElement Add(XmlDocument doc, string name)
		{
			XmlElement elmt = doc.CreateElement(name);
			doc.AppendChild(elmt);
			return elmt;
		}

		private static XmlElement Add(XmlElement parent, string name, string text = null)
		{
			XmlElement elmt = parent.OwnerDocument.CreateElement(name);
			if (text != null)
				elmt.InnerText = text;
			parent.AppendChild(elmt);
			return elmt;
		}

		private static string Hex(string text)
		{
			var sb = new StringBuilder();
			foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)))
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		private static string HexText(string text)
		{
			var sb = new StringBuilder();
			foreach (char c in text)
				sb.Append(((int)c).ToString("X2"));
			return sb.ToString();
		}

		private static string Digits(byte[] hash, int start, int count)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < count; i++)
				sb.Append((char)('0' + hash[(start + i) % hash.Length] % 10));
			return sb.ToString();
		}
	}
}
