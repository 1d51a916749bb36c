/*
 * Declares the delegate and argument types for the four events EthernetPort raises. Each argument
 * object carries the caller's tag and the bytes given to Write as RequestData, so a handler can
 * match an event to its request. Only received-data arguments also carry reply bytes.
 */
using System;

namespace Valnelix.IO.Ports
{
	public delegate void EthernetDataReceivedEventHandler(object sender, EthernetDataReceivedEventArgs e);
	public delegate void EthernetDataSentEventHandler(object sender, EthernetDataSentEventArgs e);
	public delegate void EthernetErrorReceivedEventHandler(object sender, EthernetErrorReceivedEventArgs e);
	public delegate void EthernetTimeoutOccuredEventHandler(object sender, EthernetTimeoutOccuredEventArgs e);

	public class EthernetDataReceivedEventArgs : EventArgs
	{
		public byte[] RequestData { get; set; }
		/// <summary>
		/// Write allocates this at ReadBufferSize; ParseDataReceived then trims it to the count
		/// EndRead returns, e.g. 4096 down to 12.
		/// </summary>
		public byte[] ResponseData { get; set; }
		/// <summary>
		/// Passed through from Write untouched; never inspected by EthernetPort.
		/// </summary>
		public object Tag;

		/// <summary>
		/// Leaves the tag and both arrays null.
		/// </summary>
		public EthernetDataReceivedEventArgs()
			: this(null, null)
		{
		}

		public EthernetDataReceivedEventArgs(object tag, byte[] responseData)
			: this(tag, responseData, null)
		{
		}

		public EthernetDataReceivedEventArgs(object tag, byte[] responseData, byte[] requestData)
		{
			this.Tag = tag;
			this.ResponseData = responseData;
			this.RequestData = requestData;
		}
	}

	public class EthernetDataSentEventArgs : EventArgs
	{
		public byte[] RequestData { get; set; }
		public object Tag;

		public EthernetDataSentEventArgs()
			: this(null, null)
		{
		}

		public EthernetDataSentEventArgs(object tag, byte[] requestData)
		{
			this.Tag = tag;
			this.RequestData = requestData;
		}
	}

	/// <summary>
	/// Raised when BeginWrite, EndWrite or the reply wait throws.
	/// </summary>
	public class EthernetErrorReceivedEventArgs : EventArgs
	{
		public byte[] RequestData { get; set; }
		public object Tag;

		public EthernetErrorReceivedEventArgs()
			: this(null, null)
		{
		}

		public EthernetErrorReceivedEventArgs(object tag, byte[] requestData)
		{
			this.Tag = tag;
			this.RequestData = requestData;
		}
	}

	/// <summary>
	/// Raised when no reply completes within CommandTimeout milliseconds.
	/// </summary>
	public class EthernetTimeoutOccuredEventArgs : EventArgs
	{
		public byte[] RequestData { get; set; }
		public object Tag;

		public EthernetTimeoutOccuredEventArgs()
			: this(null, null)
		{
		}

		public EthernetTimeoutOccuredEventArgs(object tag, byte[] requestData)
		{
			this.Tag = tag;
			this.RequestData = requestData;
		}
	}
}
