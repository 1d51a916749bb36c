// Part of the servers stand-in: the simulated P1 smart meter behind the Smile gateway (electricity both ways on two tariffs, gas), whose counters grow minute by minute.
using System;
using System.Collections.Generic;

namespace ServersStandIn
{
	/// <summary>
	/// A household with solar panels and gas heating behind a Dutch smart meter. From the moment
	/// it was installed the meter adds, minute by minute, what the household imported from the
	/// grid and exported to it, on the off-peak tariff (nights 23-7 and weekends, tariff 1) or the
	/// peak tariff (tariff 2), and the gas burnt. The minutes are worked out up to the moment asked
	/// for, so the counters grow with the clock; every minute is kept for the logs.
	/// </summary>
	public class P1Meter
	{
		public class Reading
		{
			public DateTime Time;            // UTC, start of the next minute
			public double ImportOffpeakWh;
			public double ImportPeakWh;
			public double ExportOffpeakWh;
			public double ExportPeakWh;
			public double GasM3;
			public double ImportW;           // power during the minute before Time
			public double ExportW;
		}

		private readonly Random random;
		private readonly List<Reading> readings = new List<Reading>();
		private double appliance;
		private int applianceMinutes;
		private readonly double basePower;
		private readonly double peakSolar;

		public DateTime Installed { get; private set; }

		public P1Meter(int seed, DateTime installedUtc)
		{
			random = new Random(seed);
			basePower = 150 + random.Next(200);
			peakSolar = 1500 + random.Next(2500);
			Installed = new DateTime(installedUtc.Ticks - installedUtc.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
			readings.Add(new Reading { Time = Installed, ImportOffpeakWh = 1000 * random.Next(2000, 9000), ImportPeakWh = 1000 * random.Next(2000, 9000), ExportOffpeakWh = 1000 * random.Next(100, 900), ExportPeakWh = 1000 * random.Next(500, 3000), GasM3 = random.Next(500, 3000) + random.NextDouble() });
		}

		public static bool IsOffpeak(DateTime utc)
		{
			DateTime local = utc.ToLocalTime();
			return local.DayOfWeek == DayOfWeek.Saturday || local.DayOfWeek == DayOfWeek.Sunday || local.Hour >= 23 || local.Hour < 7;
		}

		/// <summary>
		/// The reading at a moment (the last whole minute before it), or null before the meter
		/// was installed.
		/// </summary>
		public Reading At(DateTime utc)
		{
			if (utc < Installed)
				return null;
			lock (readings)
			{
				DateTime now = DateTime.UtcNow;
				if (utc > now)
					utc = now;
				while (readings[readings.Count - 1].Time.AddMinutes(1) <= utc)
					readings.Add(Next(readings[readings.Count - 1]));
				int index = (int)((utc - Installed).Ticks / TimeSpan.TicksPerMinute);
				return readings[Math.Min(index, readings.Count - 1)];
			}
		}

		private Reading Next(Reading last)
		{
			DateTime time = last.Time.AddMinutes(1);
			DateTime local = last.Time.ToLocalTime();
			double hour = local.Hour + local.Minute / 60.0;

			// Appliances switch on now and then (more in the evening) and run for a while.
			if (applianceMinutes > 0)
				applianceMinutes--;
			else
				appliance = 0;
			if (applianceMinutes == 0 && random.NextDouble() < ((hour >= 17 && hour < 22) ? 0.05 : 0.015))
			{
				appliance = 200 + random.Next(2000);
				applianceMinutes = 2 + random.Next(40);
			}
			double evening = (hour >= 17 && hour < 23) ? 300 : 0;
			double load = basePower + evening + appliance + random.Next(40);
			double solar = (hour > 8 && hour < 17) ? peakSolar * Math.Sin(Math.PI * (hour - 8) / 9) * (0.6 + 0.4 * random.NextDouble()) : 0;
			double heating = (hour >= 6 && hour < 23) ? 0.004 : 0.0008;

			var r = new Reading
			{
				Time = time,
				ImportOffpeakWh = last.ImportOffpeakWh,
				ImportPeakWh = last.ImportPeakWh,
				ExportOffpeakWh = last.ExportOffpeakWh,
				ExportPeakWh = last.ExportPeakWh,
				GasM3 = last.GasM3 + heating * (0.5 + random.NextDouble()),
				ImportW = Math.Max(0, load - solar),
				ExportW = Math.Max(0, solar - load),
			};
			if (IsOffpeak(last.Time))
			{
				r.ImportOffpeakWh += r.ImportW / 60;
				r.ExportOffpeakWh += r.ExportW / 60;
			}
			else
			{
				r.ImportPeakWh += r.ImportW / 60;
				r.ExportPeakWh += r.ExportW / 60;
			}
			return r;
		}
	}
}
