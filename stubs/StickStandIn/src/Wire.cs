// Stand-in for the USB stick: the wire format the project's IO stack (008) writes and reads, taken from its code.
using System;
using System.Globalization;
using System.Text;

namespace StickStandIn
{
	/// <summary>
	/// Frames, CRC and field encoding as the IO stack's request protocols and reply classes use them:
	/// ENQ ENQ ETX ETX, command code (4 hex), data, CRC16 (4 hex), CR LF. The host's CRC covers code and
	/// data; the stick's frames carry the request's network handle after the code, inside the CRC.
	/// </summary>
	internal static class Wire
	{
		public const string Header = "\x05\x05\x03\x03";
		public const string Trailer = "\r\n";

		/// <summary>Seconds since this date give the 8 hex chars of a date field (firmware timestamps, as the IO stack's ParseData reads them).</summary>
		public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Hours since this date give an absolute hour (the old log layout and the Sense log).</summary>
		public static readonly DateTime AbsHourEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>CRC-16, polynomial 0x1021, start 0, over the ASCII text, as 4 upper-case hex chars.</summary>
		public static string Crc16(string text)
		{
			ushort crc = 0;
			foreach (char c in text)
			{
				crc ^= (ushort)((byte)c << 8);
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
				}
			}
			return crc.ToString("X4");
		}

		/// <summary>A device to host frame of base version 2: code, network handle, data, CRC over all three.</summary>
		public static string Frame(string code, ushort handle, string data)
		{
			string body = code + H16(handle) + data;
			return Header + body + Crc16(body) + Trailer;
		}

		public static string H8(int v) { return ((byte)v).ToString("X2"); }
		public static string H16(int v) { return ((ushort)v).ToString("X4"); }
		public static string H32(uint v) { return v.ToString("X8"); }
		public static string H64(ulong v) { return v.ToString("X16"); }
		public static string Date(DateTime v) { return H32((uint)(v - Epoch).TotalSeconds); }
		public static uint AbsHour(DateTime v) { return (uint)(v - AbsHourEpoch).TotalHours; }
	}

	/// <summary>Reads the fields of a request's data left to right, as the IO stack's BuildData wrote them.</summary>
	internal class FieldReader
	{
		private readonly string _data;
		private int _pos;

		public FieldReader(string data) { _data = data ?? ""; }

		public bool More { get { return _pos < _data.Length; } }

		private ulong Take(int chars)
		{
			if (_pos + chars > _data.Length) throw new FormatException("request data too short");
			ulong v = ulong.Parse(_data.Substring(_pos, chars), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			_pos += chars;
			return v;
		}

		public ulong Mac() { return Take(16); }
		public uint U32() { return (uint)Take(8); }
		public ushort U16() { return (ushort)Take(4); }
		public byte U8() { return (byte)Take(2); }
		public bool Bool() { return Take(2) != 0; }
	}

	/// <summary>Builds reply data in field order.</summary>
	internal class FieldWriter
	{
		private readonly StringBuilder _sb = new StringBuilder();

		public FieldWriter Mac(ulong v) { _sb.Append(Wire.H64(v)); return this; }
		public FieldWriter U32(uint v) { _sb.Append(Wire.H32(v)); return this; }
		public FieldWriter U16(int v) { _sb.Append(Wire.H16(v)); return this; }
		public FieldWriter U8(int v) { _sb.Append(Wire.H8(v)); return this; }
		public FieldWriter Bool(bool v) { _sb.Append(v ? "01" : "00"); return this; }
		public FieldWriter Float(float v) { _sb.Append(Wire.H32(BitConverter.ToUInt32(BitConverter.GetBytes(v), 0))); return this; }
		public FieldWriter Date(DateTime v) { _sb.Append(Wire.Date(v)); return this; }
		public FieldWriter Text(string v) { _sb.Append(v); return this; }

		public override string ToString() { return _sb.ToString(); }
	}
}
