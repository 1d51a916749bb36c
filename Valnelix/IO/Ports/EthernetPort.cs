using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net.Sockets;
using System.Text;

namespace Valnelix.IO.Ports
{
	[ToolboxBitmap(typeof(EthernetPort), "EthernetPort.EthernetPort.bmp")]
	[MonitoringDescription("EthernetPortDesc")]
	[Designer(typeof(EthernetPortDesigner))]
	[DesignerCategory("Component")]
	public class EthernetPort : Component
	{
		#region Declarations
		public const int InfiniteTimeout = -1;

		/// <summary>
		/// Owns only the designer container created by InitializeComponent; the socket and stream
		/// are released by Close, not by Dispose.
		/// </summary>
		private IContainer components = null;
		protected TcpClient _client;
		/// <summary>
		/// Null until a constructor or the ReadBufferSize setter allocates it; the char Read stages
		/// bytes here, so its length bounds offset plus count there.
		/// </summary>
		protected byte[] _readBuffer = null;
		protected byte[] _writeBuffer = null;

		[Browsable(true), Category("Data")]
		public event EthernetDataReceivedEventHandler DataReceived = null;
		[Browsable(true), Category("Data")]
		public event EthernetDataSentEventHandler DataSent = null;
		[Browsable(true), Category("Error")]
		public event EthernetErrorReceivedEventHandler ErrorReceived = null;
		[Browsable(true), Category("Error")]
		public event EthernetTimeoutOccuredEventHandler TimeoutOccured = null;
		#endregion

		#region Hidden Properties
		/// <summary>
		/// Gets the underlying NetworkStream for the ethernet port.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public NetworkStream BaseStream { get; protected set; }
		/// <summary>
		/// Gets the number of bytes available to read 
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BytesToRead { get; protected set; }
		/// <summary>
		/// Gets the number of bytes queued to be written. 
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BytesToWrite { get; protected set; }
		#endregion

		#region Visible Properties
		/// <summary>
		/// Gets or sets the hostname or IP address to connect to.
		/// </summary>
		[Browsable(true), Category("Connection"), DefaultValue("localhost"), MonitoringDescription("Hostname")]
		public string Hostname { get; set; }
		#endregion

		#region Hidden Properties
		/// <summary>
		/// Gets a value indicating whether the ethernet port is connected.
		/// </summary>
		[Browsable(false)]
		public bool IsOpen
		{
			get { return (_client != null && _client.Connected); }
		}
		#endregion

		#region Visible Properties
		/// <summary>
		/// Gets or sets the value that is used when a new line is received.
		/// </summary>
		[Browsable(false), DefaultValue("\n"), MonitoringDescription("NewLine")]
		public string NewLine { get; set; }
		/// <summary>
		/// Gets or sets the TCP port to connect to.
		/// </summary>
		[Browsable(true), Category("Connection"), DefaultValue(80), MonitoringDescription("Port")]
		public int Port { get; set; }
		/// <summary>
		/// Gets or sets the size of the internal receive buffer.
		/// </summary>
		[Browsable(true), Category("Buffer"), DefaultValue(4096), MonitoringDescription("ReadBufferSize")]
		public int ReadBufferSize
		{
			// Falls back to the same 4096 the parameterless constructor allocates, so the designer
			// shows the default before any buffer exists.
			get { if (_readBuffer != null) { return _readBuffer.Length; } return 4096; }
			// Replaces the buffer with a new zeroed array of the given size; any bytes staged in
			// the old one are dropped.
			set { _readBuffer = new byte[value]; }
		}
		/// <summary>
		/// Gets or sets how long to wait for data to appear.
		/// </summary>
		[Browsable(true), Category("Timeout"), DefaultValue(InfiniteTimeout), MonitoringDescription("ReadTimeout")]
		public int ReadTimeout
		{
			// Before Open there is no stream, so the getter reports InfiniteTimeout and the setter
			// below drops the value; set timeouts only after Open.
			get { if (BaseStream != null) { return BaseStream.ReadTimeout; } return InfiniteTimeout; }
			set { if (BaseStream != null) { BaseStream.ReadTimeout = value; } }
		}
		/// <summary>
		/// Gets or sets how long to wait for a response.
		/// </summary>
		[Browsable(true), Category("Timeout"), DefaultValue(0), MonitoringDescription("CommandTimeout")]
		public int CommandTimeout { get; set; }
		/// <summary>
		/// Gets or sets the size of the internal write buffer.
		/// </summary>
		[Browsable(true), Category("Buffer"), DefaultValue(2048), MonitoringDescription("WriteBufferSize")]
		public int WriteBufferSize
		{
			get { if (_writeBuffer != null) { return _writeBuffer.Length; } return 2048; }
			set { _writeBuffer = new byte[value]; }
		}
		/// <summary>
		/// Gets or sets how long to wait for data to be sent.
		/// </summary>
		[Browsable(true), Category("Timeout"), DefaultValue(InfiniteTimeout), MonitoringDescription("WriteTimeout")]
		public int WriteTimeout
		{
			get { if (BaseStream != null) { return BaseStream.WriteTimeout; } return InfiniteTimeout; }
			set { if (BaseStream != null) { BaseStream.WriteTimeout = value; } }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Order matters: the chained constructor sets Hostname and Port first, then this body sets
		/// NewLine, CommandTimeout and both buffers. Only this constructor does so.
		/// </summary>
		public EthernetPort()
			: this("localhost", 80)
		{
			InitializeComponent();

			NewLine = "\n";
			CommandTimeout = 0;
			_readBuffer = new byte[4096];
			_writeBuffer = new byte[2048];
		}

		/// <summary>
		/// Leaves Hostname, Port, NewLine and both buffers unset, so NewLine is null and the char
		/// Read has no staging buffer until ReadBufferSize is assigned.
		/// </summary>
		public EthernetPort(IContainer container)
		{
			container.Add(this);

			InitializeComponent();
		}

		public EthernetPort(string hostname)
			: this(hostname, 80)
		{
		}

		/// <summary>
		/// Sets the endpoint and the read buffer; NewLine and the write buffer stay unset unless
		/// reached through the parameterless constructor.
		/// </summary>
		public EthernetPort(string hostname, int port)
		{
			Hostname = hostname;
			Port = port;
			_readBuffer = new byte[4096];

		}
		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Close the control in a managed way.
		/// </summary>
		public void Close()
		{
			// The stream is closed before the client that produced it. BaseStream keeps its
			// reference afterwards, and IsOpen reports false once the client is closed.
			if (BaseStream != null)
			{
				BaseStream.Close();
			}

			if (_client != null)
			{
				_client.Close();
			}
		}

		/// <summary>
		/// clears the input buffer
		/// </summary>
		public void DiscardInBuffer()
		{
			// Only zeroes the staging array; bytes already waiting on the socket are not touched.
			if (_readBuffer == null) { return; }
			for (int i = 0; i < _readBuffer.Length; i++)
			{
				_readBuffer[i] = 0;
			}
		}

		/// <summary>
		/// clears the output buffer
		/// </summary>
		public void DiscardOutBuffer()
		{
			if (_writeBuffer == null) { return; }
			for (int i = 0; i < _writeBuffer.Length; i++)
			{
				_writeBuffer[i] = 0;
			}
		}

		/// <summary>
		/// Opens the control to a managed object.
		/// </summary>
		public void Open()
		{
			// Connects synchronously and throws on an unresolvable host or refused connection; a
			// second call replaces the client without closing the first.
			_client = new TcpClient(Hostname, Port);
			BaseStream = _client.GetStream();
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			// A closed port reads as zero bytes, which matches an end-of-stream result from the
			// stream.
			if (!IsOpen) { return 0; }
			return BaseStream.Read(buffer, offset, count);
		}

		/// <summary>
		/// Read a number of characters from the EthernetPort into the specified char array.
		/// </summary>
		/// <param name="buffer">Where to store the value</param>
		/// <param name="offset">The value show indicates the location in the array to begin reading in</param>
		/// <param name="count">The number of bytes to be read</param>
		/// <returns>the number of bytes read</returns>
		public int Read(char[] buffer, int offset, int count)
		{
			if (!IsOpen) { return 0; }
			// The same offset is used in the staging buffer and in the char array, so offset plus
			// count must fit both. Example: offset 10, count 20 reads into staging bytes 10 to 29
			// and writes chars 10 to 29.
			int bytesRead = BaseStream.Read(_readBuffer, offset, count);
			if (buffer != null)
			{
				// Each byte becomes one char; ASCII decoding turns bytes above 127 into '?'.
				Encoding.ASCII.GetChars(_readBuffer, offset, bytesRead, buffer, offset);
			}
			return bytesRead;
		}

		/// <summary>
		/// Synchronously reads one byte from the EthernetPort or until the TimeOut is reached.
		/// </summary>
		/// <returns>The byte, cast to an Int32, or -1 if the end of the stream has been read.</returns>
		public int ReadByte()
		{
			if (!IsOpen) { return -1; }
			return BaseStream.ReadByte();
		}

		/// <summary>
		/// Synchronously reads one Char from the EthernetPort or until the TimeOut is reached.
		/// </summary>
		public int ReadChar()
		{
			if (!IsOpen) { return -1; }
			return BaseStream.ReadByte();
		}

		/// <summary>
		/// Reads bytes until the end of the stream is reached.
		/// </summary>
		public string ReadExisting()
		{
			// Returns only at end of stream or on an exception; a ReadTimeout surfaces as an
			// IOException rather than a partial result. Each byte is cast straight to a char, with
			// no decoding.
			string totalData = string.Empty;

			while (true)
			{
				int returnCode = BaseStream.ReadByte();
				if (returnCode < 0) { break; }
				totalData += (char)returnCode;
			}
			return totalData;
		}

		/// <summary>
		/// Synchronously reads one line from the EthernetPort or until the TimeOut is reached.
		/// </summary>
		public string ReadLine()
		{
			// Unlike Read and ReadByte, this does not check IsOpen and fails before Open. The
			// returned text keeps the terminator.
			string totalData = string.Empty;

			do
			{
				int returnCode = BaseStream.ReadByte();
				if (returnCode < 0) { break; }
				totalData += (char)returnCode;

				// check if we are been given the NewLine to leave the scan buffer
				if (totalData.Length >= 0 && totalData.Substring(totalData.Length - 1, 1) == NewLine)
				{
					break;
				}
				// buffer the last two characters as well, just in case they send a \r\n
				else if (totalData.Length >= 2 && totalData.Substring(totalData.Length - 2, 2) == NewLine)
				{
					break;
				}
			}
			while (true);

			// return the data all up to the last point in the data when the newline has been seen
			return totalData;
		}

		/// <summary>
		/// Reads everything up to the specified point
		/// </summary>
		public string ReadTo(string value)
		{
			// The marker is included in the result. At end of stream whatever was read is
			// returned, with or without the marker.
			string totalData = string.Empty;

			do
			{				
				int returnCode = BaseStream.ReadByte();
				if (returnCode < 0) { break; }
				totalData += (char)returnCode;

				// check if we have been given the value to leave the scan buffer
				if (totalData.Length >= value.Length &&
					totalData.Substring(totalData.Length - value.Length, value.Length) == value)
				{
					break;
				}
			}
			while (true);

			// return the data all up to the last point in the data when the value has been seen
			return totalData;
		}

		/// <summary>
		/// Write a string to the EthernetPort.
		/// </summary>
		/// <param name="text">String containing data to write.</param>
		public void Write(object tag, string text)
		{
			// Chars outside ASCII are sent as '?'.
			byte[] buffer = Encoding.ASCII.GetBytes(text);
			Write(tag, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Write a certain byte array to the specified EthernetPort.
		/// </summary>
		/// <param name="buffer">Byte array containing data to write</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the EthernetPort.</param>
		/// <param name="count">The number of bytes to write.</param>
		public void Write(object tag, byte[] buffer, int offset, int count)
		{
			if (!IsOpen) { return; }

			try
			{
				// WaitOne returns true when the read completes: a reply arrived in time.
				bool _replied = false;
				IAsyncResult _asyncResult = null;

				// start the write
				NetworkStream stream = BaseStream;
				stream.BeginWrite(buffer, offset, count, delegate(IAsyncResult r)
				{
					try { stream.EndWrite(r); }
					catch (Exception)
					{
						try { OnErrorReceived(this, new EthernetErrorReceivedEventArgs(tag, buffer)); } catch { }
						return;
					}
					ParseDataSent(r);
				}, new EthernetDataSentEventArgs(tag, buffer));

				// define the receieve buffers
				byte[] bufferRead = new byte[ReadBufferSize];

				// start an asynchronous read	
				_asyncResult = BaseStream.BeginRead(bufferRead, 0, ReadBufferSize, ParseDataReceived, new EthernetDataReceivedEventArgs(tag, bufferRead, buffer));

				// wait till the data comes back in
				_replied = _asyncResult.AsyncWaitHandle.WaitOne(CommandTimeout, false);
				// A CommandTimeout of 0 waits for nothing, so it has no timeout to report.
				if (_replied == false && CommandTimeout != 0)
				{
					OnTimeoutOccured(this, new EthernetTimeoutOccuredEventArgs(tag, buffer));
				}
			}
			catch (Exception)
			{
				// Errors thrown while starting the write or read come back as this event with the
				// request bytes, not as exceptions.
				EthernetErrorReceivedEventArgs e = new EthernetErrorReceivedEventArgs(tag, buffer);
				OnErrorReceived(this, e);
			}
		}

		public void Write(object tag, byte[] buffer)
		{
			Write(tag, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Write a certain byte array to the specified EthernetPort.
		/// </summary>
		/// <param name="buffer">Byte array containing data to write</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the EthernetPort.</param>
		/// <param name="count">The number of bytes to write.</param>
		public void Write(object tag, char[] buffer, int offset, int count)
		{
			// The whole array is encoded and then offset and count are applied to the bytes; with
			// ASCII that is one byte per char.
			byte[] byteBuffer = Encoding.ASCII.GetBytes(buffer);
			Write(tag, byteBuffer, offset, count);
		}

		public void Write(object tag, char[] buffer)
		{
			Write(tag, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Write a string to the EthernetPort with the NewLine character
		/// </summary>
		/// <param name="text">String containing data to write.</param>
		public void WriteLine(object tag, string text)
		{
			Write(tag, text + NewLine);
		}
		#endregion

		#region Events
		[Browsable(false)]
		protected void ParseDataReceived(IAsyncResult result)
		{
			try
			{
				if (result.AsyncState.GetType() != typeof(EthernetDataReceivedEventArgs)) { return; }
				// EndRead must be called once per BeginRead; zero means the peer closed the
				// connection.
				int bytesRead = BaseStream.EndRead(result);
				EthernetDataReceivedEventArgs e = (EthernetDataReceivedEventArgs)result.AsyncState;
				// resize the byte array
				byte[] buffer = e.ResponseData;
				// Trims the buffer to the bytes actually received. Example: 4096 allocated, 12
				// read gives a 12-byte ResponseData.
				Array.Resize(ref buffer, bytesRead);
				e.ResponseData = buffer;
				OnDataReceived(this, (EthernetDataReceivedEventArgs)result.AsyncState);
			}
			catch (Exception)
			{
				EthernetDataReceivedEventArgs e = result.AsyncState as EthernetDataReceivedEventArgs;
				try { OnErrorReceived(this, new EthernetErrorReceivedEventArgs(e.Tag, e.RequestData)); } catch { }
			}
		}

		[Browsable(false)]
		protected void ParseDataSent(IAsyncResult result)
		{
			try
			{
				if (result.AsyncState.GetType() != typeof(EthernetDataSentEventArgs)) { return; }
				OnDataSent(this, (EthernetDataSentEventArgs)result.AsyncState);
			}
			catch
			{
			}
		}

		[Browsable(false)]
		protected void ParseErrorReceived(IAsyncResult result)
		{
			// Flush on a NetworkStream has no effect on data already sent.
			BaseStream.Flush();
			if (result.AsyncState.GetType() != typeof(EthernetErrorReceivedEventArgs)) { return; }
			OnErrorReceived(this, (EthernetErrorReceivedEventArgs)result.AsyncState);
		}

		protected virtual void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
		{
			if (DataReceived != null)
				DataReceived(sender, e);
		}

		protected virtual void OnDataSent(object sender, EthernetDataSentEventArgs e)
		{
			if (DataSent != null)
				DataSent(sender, e);
		}

		protected virtual void OnErrorReceived(object sender, EthernetErrorReceivedEventArgs e)
		{
			if (ErrorReceived != null)
				ErrorReceived(sender, e);
		}

		protected virtual void OnTimeoutOccured(object sender, EthernetTimeoutOccuredEventArgs e)
		{
			if (TimeoutOccured != null)
				TimeoutOccured(sender, e);
		}
		#endregion
	}
}
