// Stand-in for the USB stick: one simulated module (the stick, a Circle+, a Circle, a Switch, a Sense or a Scan) and its state.
using System;
using System.Collections.Generic;

namespace StickStandIn
{
	internal enum Kind { Stick, CirclePlus, Circle, Switch, Sense, Scan }

	/// <summary>
	/// A module's state: relay, load and pulse counters, clock, flash log with its addresses, firmware,
	/// calibration, network membership. Every answer is worked out from it.
	/// </summary>
	internal class Module
	{
		/// <summary>First flash address of the log; entries are 32 bytes, 4 records of 8 bytes.</summary>
		public const uint LogStart = 0x44000;
		public const uint LogEnd = 0x72FF8;

		public readonly ulong Mac;
		public readonly Kind Kind;
		public DateTime Firmware;
		public string PartNo;
		public byte HzCode = 133;
		public bool RelayClosed = true;
		/// <summary>Raw meter pulses per second drawn while the relay is closed.</summary>
		public double Load;
		public float GainA, GainB, OffsetTotal, OffsetNoise;
		public TimeSpan ClockOffset;
		public ushort ScheduleCrc;
		public ulong Features;
		public bool Joined = true;
		/// <summary>Sleeping end devices: seconds between wake-ups, seconds awake.</summary>
		public int WakeInterval = 15, AwakeTime = 2;
		public DateTime AwakeUntil;
		public int Wakes;
		public byte ResetDelay;
		public byte ScanSensitivity, ScanDaylightOverride, ScanSwitchDelay;
		public DateTime ResidingImage;

		/// <summary>Written log records, 16 hex chars each; record n sits at LogStart + 8n.</summary>
		public readonly List<string> Records = new List<string>();
		private double _hourPulses, _totalPulses;
		private DateTime _lastTick, _hourStart;
		private readonly object _lock = new object();

		public Module(ulong mac, Kind kind, string partNo)
		{
			Mac = mac;
			Kind = kind;
			// A build a little after the newest firmware the code table lists for the type.
			Firmware = Codes.NewestFirmware(kind).AddDays(20 + (int)(mac & 0xF)).AddSeconds(mac & 0xFFF);
			PartNo = partNo;
		}

		/// <summary>The command group version the firmware speaks.</summary>
		public Version CommandVersion { get { return Codes.Versions(Kind, Firmware)[1]; } }

		public bool IsSed { get { return Kind == Kind.Switch || Kind == Kind.Sense || Kind == Kind.Scan; } }
		public bool HasRelay { get { return Kind == Kind.Circle || Kind == Kind.CirclePlus; } }

		/// <summary>The module's own clock.</summary>
		public DateTime Clock { get { return DateTime.UtcNow + ClockOffset; } }

		/// <summary>Address of the log entry being written now.</summary>
		public uint LogAddress
		{
			get { lock (_lock) { Advance(); return LogStart + (uint)(Records.Count / 4) * 32; } }
		}

		/// <summary>Fills the log with the given hours of history, then runs on in real time.</summary>
		public void StartLog(int hours)
		{
			DateTime now = DateTime.UtcNow;
			DateTime hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddHours(-hours);
			for (int i = 0; i < hours; i++, hour = hour.AddHours(1))
			{
				// Usage follows the time of day: more in the evening than at night.
				double pulses = Load * 3600 * (1 + 0.5 * Math.Sin((hour.Hour - 12) * Math.PI / 12));
				HourRecord(hour, pulses);
				// A Scan saw someone come at 10 past and leave at 40 past (PWScanLoggedAction 1 and 0, with a light level).
				if (Kind == Kind.Scan) { AddRecord(hour.AddMinutes(10), 1u << 16 | 300); AddRecord(hour.AddMinutes(40), 300); }
			}
			_hourStart = hour;
			_lastTick = now;
		}

		/// <summary>Counts the pulses of the time passed and writes a record at every full hour.</summary>
		private void Advance()
		{
			DateTime now = DateTime.UtcNow;
			if (_lastTick == DateTime.MinValue) { _lastTick = now; _hourStart = now.Date.AddHours(now.Hour); }
			while (_hourStart.AddHours(1) <= now)
			{
				DateTime end = _hourStart.AddHours(1);
				Count(end);
				HourRecord(_hourStart, _hourPulses);
				_hourPulses = 0;
				_hourStart = end;
			}
			Count(now);
		}

		private void Count(DateTime until)
		{
			double p = RelayClosed && HasRelay ? Load * (until - _lastTick).TotalSeconds : 0;
			_hourPulses += p;
			_totalPulses += p;
			_lastTick = until;
		}

		/// <summary>What a module logs each hour: a Circle the pulses counted (stamped at the hour's end, as firmware after mid 2009 does), a Sense humidity and temperature.</summary>
		private void HourRecord(DateTime hour, double pulses)
		{
			if (HasRelay) AddRecord(hour.AddHours(1), (uint)pulses);
			else if (Kind == Kind.Sense) AddRecord(hour, (uint)(RawHumidity(hour + ClockOffset) << 16 | RawTemperature(hour + ClockOffset)));
		}

		/// <summary>One record: Circle and Scan as year, month, minutes and content; Sense as absolute hour and content.</summary>
		private void AddRecord(DateTime at, uint content)
		{
			DateTime t = at + ClockOffset;
			// A full log area is erased and written again from its start.
			if (Records.Count >= (LogEnd + 8 - LogStart) / 8) Records.Clear();
			if (Kind == Kind.Sense)
				Records.Add(Wire.H32(Wire.AbsHour(t)) + Wire.H32(content));
			else
				Records.Add(new FieldWriter().U8(t.Year - 2000).U8(t.Month).U16(((t.Day - 1) * 24 + t.Hour) * 60 + t.Minute).U32(content).ToString());
		}

		/// <summary>Adds a record for an event (a Scan detection) at the module's clock.</summary>
		public void LogEvent(uint content)
		{
			lock (_lock)
			{
				Advance();
				AddRecord(DateTime.UtcNow, content);
			}
		}

		/// <summary>The 32-byte log entry at an address as 64 hex chars; unwritten flash reads FF.</summary>
		public string ReadEntry(uint address)
		{
			lock (_lock)
			{
				Advance();
				int first = (int)((address - LogStart) / 8);
				string s = "";
				for (int i = first; i < first + 4; i++)
					s += i >= 0 && i < Records.Count ? Records[i] : new string('F', 16);
				return s;
			}
		}

		/// <summary>Sets the clock; a log reset erases the log, which starts again at its first address.</summary>
		public void SetClock(DateTime clock, bool resetLog)
		{
			lock (_lock)
			{
				Advance();
				ClockOffset = clock - DateTime.UtcNow;
				if (resetLog) Records.Clear();
			}
		}

		public void SetRelay(bool closed)
		{
			lock (_lock)
			{
				Advance();
				RelayClosed = closed;
			}
		}

		/// <summary>Raw pulses counted over the last seconds.</summary>
		public short Pulses(int seconds)
		{
			lock (_lock)
			{
				Advance();
				return (short)(RelayClosed && HasRelay ? Math.Round(Load * seconds) : 0);
			}
		}

		public uint HourPulses
		{
			get { lock (_lock) { Advance(); return (uint)_hourPulses; } }
		}

		public uint TotalPulses
		{
			get { lock (_lock) { Advance(); return (uint)_totalPulses; } }
		}

		/// <summary>Sense raw values (as the IO stack's SenseValuesCalculator reads them): temperature and humidity follow the time of day.</summary>
		public static ushort RawTemperature(DateTime t)
		{
			double c = 20 + 3 * Math.Sin((t.TimeOfDay.TotalHours - 9) * Math.PI / 12);
			return (ushort)((c + 46.85) * 65536 / 175.72);
		}

		public static ushort RawHumidity(DateTime t)
		{
			double rh = 50 - 10 * Math.Sin((t.TimeOfDay.TotalHours - 9) * Math.PI / 12);
			return (ushort)((rh + 6) * 65536 / 125);
		}

		/// <summary>Scan light level: daylight from 6 to 18 h of the module's clock.</summary>
		public ushort LightLevel
		{
			get { double h = Clock.TimeOfDay.TotalHours; return (ushort)(h < 6 || h > 18 ? 20 : 20 + 900 * Math.Sin((h - 6) * Math.PI / 12)); }
		}
	}
}
