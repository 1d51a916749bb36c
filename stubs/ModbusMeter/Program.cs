// Stand-in for a Modbus TCP energy meter behind an Ethernet module (a device these machines lack): listens on 127.0.0.1 and answers Modbus TCP "read holding registers" (function 3) from simulated meters whose load, solar production and energy counters change over time.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusMeterStandIn
{
	/// <summary>
	/// Usage: ModbusMeterStandIn.exe PORT [UNIT ...]   (PORT 0 takes a free port; units default to 1)
	///
	/// Each unit id is one meter. Its holding registers, read as the project's ModbusUtil reads
	/// them (big-endian, high word first):
	///   0-1  energy usage (import)        UInt32, 0.01 kWh  (multiplier 0.01)
	///   2-3  power usage (import)         UInt32, W         (multiplier 0.001, gives kW)
	///   4-5  energy production (export)   UInt32, 0.01 kWh  (multiplier 0.01)
	///   6-7  power production (export)    UInt32, W         (multiplier 0.001, gives kW)
	/// Error replies (function | 0x80, exception code): 1 other function, 2 register outside 0-7,
	/// 3 register count 0 or over 125, 0x0B unknown unit id (the gateway's target did not answer).
	/// The first line written is "listening on 127.0.0.1:PORT".
	/// </summary>
	public static class Program
	{
		public const int RegisterCount = 8;

		private static readonly Dictionary<byte, SimulatedMeter> meters = new Dictionary<byte, SimulatedMeter>();

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: ModbusMeterStandIn.exe PORT [UNIT ...]");
				return 2;
			}
			for (int i = 1; i < args.Length; i++)
			{
				byte unit = byte.Parse(args[i]);
				meters[unit] = new SimulatedMeter(unit);
			}
			if (meters.Count == 0)
				meters[1] = new SimulatedMeter(1);

			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			Console.Out.Flush();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				var thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Reads requests from one connection; a request may arrive in pieces or several in one
		/// read, so bytes are gathered until the length in the header is complete. Each reply goes
		/// out in one write, as the module's code reads a reply in one read.
		/// </summary>
		private static void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					var pending = new List<byte>();
					var buffer = new byte[1024];
					while (true)
					{
						int read = stream.Read(buffer, 0, buffer.Length);
						if (read <= 0)
							return;
						for (int i = 0; i < read; i++)
							pending.Add(buffer[i]);
						while (pending.Count >= 6)
						{
							int length = (pending[4] << 8) | pending[5];
							if (pending.Count < 6 + length)
								break;
							byte[] request = pending.GetRange(0, 6 + length).ToArray();
							pending.RemoveRange(0, 6 + length);
							byte[] reply = Answer(request);
							if (reply != null)
								stream.Write(reply, 0, reply.Length);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The reply to one request (header of 6 bytes, then unit id, function and data), or null
		/// for a request too short to answer.
		/// </summary>
		public static byte[] Answer(byte[] request)
		{
			if (request.Length < 8)
				return null;
			byte unit = request[6];
			byte function = request[7];
			SimulatedMeter meter;
			lock (meters)
				meters.TryGetValue(unit, out meter);
			if (meter == null)
				return Reply(request, unit, (byte)(function | 0x80), new byte[] { 0x0B });
			if (function != 0x03)
				return Reply(request, unit, (byte)(function | 0x80), new byte[] { 0x01 });
			if (request.Length < 12)
				return Reply(request, unit, 0x83, new byte[] { 0x03 });
			int register = (request[8] << 8) | request[9];
			int count = (request[10] << 8) | request[11];
			if (count < 1 || count > 125)
				return Reply(request, unit, 0x83, new byte[] { 0x03 });
			if (register + count > RegisterCount)
				return Reply(request, unit, 0x83, new byte[] { 0x02 });

			ushort[] registers = meter.ReadRegisters();
			var data = new byte[1 + count * 2];
			data[0] = (byte)(count * 2);
			for (int i = 0; i < count; i++)
			{
				data[1 + i * 2] = (byte)(registers[register + i] >> 8);
				data[2 + i * 2] = (byte)registers[register + i];
			}
			Console.WriteLine("unit {0}: read {1} register(s) from {2}", unit, count, register);
			Console.Out.Flush();
			return Reply(request, unit, 0x03, data);
		}

		/// <summary>
		/// A reply with the request's transaction and protocol ids and the length of what follows.
		/// </summary>
		private static byte[] Reply(byte[] request, byte unit, byte function, byte[] data)
		{
			var reply = new byte[8 + data.Length];
			reply[0] = request[0];
			reply[1] = request[1];
			reply[2] = request[2];
			reply[3] = request[3];
			int length = 2 + data.Length;
			reply[4] = (byte)(length >> 8);
			reply[5] = (byte)length;
			reply[6] = unit;
			reply[7] = function;
			Array.Copy(data, 0, reply, 8, data.Length);
			return reply;
		}
	}
}
