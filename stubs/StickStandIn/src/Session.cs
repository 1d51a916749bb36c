// Stand-in for the USB stick: one connection of the IO stack's TCP interface, framing, XMODEM and the sleeping nodes' wake-ups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StickStandIn
{
	internal class Session
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private readonly TcpClient _client;
		private readonly NetworkStream _stream;
		private readonly Stick _stick;
		private readonly object _writeLock = new object();
		private readonly Dictionary<Module, List<Action>> _pending = new Dictionary<Module, List<Action>>();
		private readonly Dictionary<Module, DateTime> _nextWake = new Dictionary<Module, DateTime>();
		private ushort _handle;
		private bool _closed;
		private Action<byte[]> _xmodemDone;
		private MemoryStream _image;
		private byte _lastBlock;

		public Session(TcpClient client, Stick stick)
		{
			_client = client;
			_stream = client.GetStream();
			_stick = stick;
		}

		public void Run()
		{
			var wake = new Thread(WakeLoop) { IsBackground = true };
			wake.Start();
			var buffer = new StringBuilder();
			byte[] chunk = new byte[4096];
			try
			{
				int n;
				while ((n = _stream.Read(chunk, 0, chunk.Length)) > 0)
				{
					for (int i = 0; i < n; i++)
					{
						if (_xmodemDone != null) XModemByte(chunk[i]);
						else buffer.Append((char)chunk[i]);
					}
					Frames(buffer);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			_closed = true;
			_client.Close();
			Log("connection closed");
		}

		/// <summary>Takes every complete request frame out of the buffer.</summary>
		private void Frames(StringBuilder buffer)
		{
			while (true)
			{
				string text = buffer.ToString();
				int start = text.IndexOf(Wire.Header, StringComparison.Ordinal);
				// Keep what may be the start of a header cut off by the connection.
				if (start < 0) { buffer.Remove(0, Math.Max(0, buffer.Length - Wire.Header.Length + 1)); return; }
				int end = text.IndexOf(Wire.Trailer, start, StringComparison.Ordinal);
				if (end < 0) { buffer.Remove(0, start); return; }
				string body = text.Substring(start + Wire.Header.Length, end - start - Wire.Header.Length);
				buffer.Remove(0, end + Wire.Trailer.Length);
				if (body.Length < 8) continue;
				string code = body.Substring(0, 4), data = body.Substring(4, body.Length - 8), crc = body.Substring(body.Length - 4);
				ushort handle = NextHandle();
				Log("<- " + code + " " + data);
				if (crc != Wire.Crc16(code + data))
				{
					Ack(handle, "HN_COMMAND_INVALID");
					continue;
				}
				_stick.Handle(this, handle, code, data);
			}
		}

		private void Send(string frame)
		{
			Write(Latin1.GetBytes(frame));
			Log("-> " + frame.Substring(4, frame.Length - 6));
		}

		private void Write(byte[] bytes)
		{
			lock (_writeLock)
			{
				if (_closed) return;
				try { _stream.Write(bytes, 0, bytes.Length); _stream.Flush(); }
				catch (IOException) { _closed = true; }
				catch (ObjectDisposedException) { _closed = true; }
			}
		}

		/// <summary>The stick's ack of a request (code 0000: the ack code).</summary>
		public void Ack(ushort handle, string ack)
		{
			Send(Wire.Frame(Codes.Code("IAckReply", new Version(1, 0)), handle, Wire.H16(Codes.Ack(ack))));
		}

		/// <summary>A node's own ack, in the layout of the ack its firmware speaks.</summary>
		public void NodeAck(Module m, ushort handle, string ack)
		{
			string code = Codes.Code("IAckReply", m.CommandVersion);
			bool macFirst = Codes.Implementation("IAckReply", m.CommandVersion) == "PWAckReplyV2_5";
			Send(Wire.Frame(code, handle, macFirst ? Wire.H64(m.Mac) + Wire.H16(Codes.Ack(ack)) : Wire.H16(Codes.Ack(ack)) + Wire.H64(m.Mac)));
		}

		/// <summary>A module's reply to the request with this handle.</summary>
		public void Reply(Module m, string iface, ushort handle, string data)
		{
			Send(Wire.Frame(Codes.Code(iface, m.CommandVersion), handle, data));
		}

		/// <summary>A message the network sends on its own (awake, join request, sense report), with a new handle.</summary>
		public void Unsolicited(Module m, string iface, string data)
		{
			Send(Wire.Frame(Codes.Code(iface, m.CommandVersion), NextHandle(), data));
		}

		public ushort NextHandle()
		{
			lock (_writeLock) return ++_handle;
		}

		/// <summary>Keeps an answer of a sleeping node until it wakes.</summary>
		public void WhenAwake(Module m, Action answer)
		{
			lock (_pending)
			{
				if (!_pending.ContainsKey(m)) _pending[m] = new List<Action>();
				_pending[m].Add(answer);
			}
		}

		/// <summary>Every sleeping node wakes at its interval, announces itself and answers what waited for it.</summary>
		private void WakeLoop()
		{
			DateTime start = DateTime.UtcNow;
			var first = new HashSet<Module>();
			int n = 0;
			foreach (Module m in _stick.Modules.Values)
				if (m.IsSed) { _nextWake[m] = start.AddSeconds(1 + n++); first.Add(m); }
			while (!_closed)
			{
				Thread.Sleep(200);
				if (_xmodemDone != null) continue;
				foreach (Module m in new List<Module>(_nextWake.Keys))
				{
					if (DateTime.UtcNow < _nextWake[m]) continue;
					_nextWake[m] = DateTime.UtcNow.AddSeconds(m.WakeInterval);
					_stick.Wake(this, m, first.Remove(m));
					if (!m.Joined) continue;
					List<Action> todo;
					lock (_pending)
					{
						if (!_pending.TryGetValue(m, out todo)) continue;
						_pending.Remove(m);
					}
					foreach (Action a in todo) a();
				}
			}
		}

		/// <summary>Receives a firmware image by XMODEM (checksum mode): NAK to start, ACK per good block, ACK on EOT.</summary>
		public void ReceiveXModem(Action<byte[]> done)
		{
			_image = new MemoryStream();
			_lastBlock = 0;
			_xmodemDone = done;
			new Thread(() =>
			{
				// The receiver asks for the first block until it comes.
				for (int i = 0; i < 20 && _xmodemDone != null && _image.Length == 0; i++)
				{
					Thread.Sleep(i == 0 ? 300 : 3000);
					if (_xmodemDone != null && _image.Length == 0) Write(new byte[] { 0x15 });
				}
			}) { IsBackground = true }.Start();
		}

		private readonly List<byte> _block = new List<byte>();

		private void XModemByte(byte b)
		{
			if (_block.Count == 0 && b == 0x04)
			{
				Write(new byte[] { 0x06 });
				Action<byte[]> done = _xmodemDone;
				_xmodemDone = null;
				done(_image.ToArray());
				Log("image received, " + _image.Length + " bytes");
				return;
			}
			if (_block.Count == 0 && b == 0x18)
			{
				_xmodemDone = null;
				Log("image transfer cancelled");
				return;
			}
			if (_block.Count == 0 && b != 0x01) return;
			_block.Add(b);
			if (_block.Count < 132) return;
			byte sum = 0;
			for (int k = 3; k < 131; k++) sum += _block[k];
			bool good = _block[1] == (byte)(0xFF - _block[2]) && sum == _block[131];
			if (good && _block[1] != _lastBlock)
			{
				_image.Write(_block.ToArray(), 3, 128);
				_lastBlock = _block[1];
			}
			_block.Clear();
			Write(new byte[] { (byte)(good ? 0x06 : 0x15) });
		}

		private static void Log(string text)
		{
			if (Program.Verbose) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text.Replace('\x05', '.').Replace('\x03', '.'));
		}
	}
}
