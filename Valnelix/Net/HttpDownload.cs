using System;
using System.IO;
using System.Net;


namespace Valnelix.Net
{

	/// <summary>
	/// Downloads a file from an HTTP server, showing a progress bar
	/// </summary>
	public class HttpDownload
	{
		/// <summary>
		/// The indicator is optional; each handler below checks it for null before use.
		/// </summary>
		private Valnelix.Util.IPWPercentageIndicator _Indicator;
		private HttpDownloadReceiveDataEventArgs _eventArgs;
		private int _receiveWindow = (4096);	// 4k

		private string _outputFileName = "";
		public HttpDownload()
		{

		}

		public HttpDownload(Valnelix.Util.IPWPercentageIndicator pvIndicator)
		{
			_Indicator = pvIndicator;

			// Only this constructor hooks the indicator handlers, so the parameterless one leaves
			// all events without subscribers.
			OnDataReceived += new DataReceivedEventHandler(HttpDownload_OnDataReceived);
			OnDownloadCancelled += new DownloadCancelledEventHandler(HttpDownload_OnDownloadCancelled);
			OnDownloadDone +=new DownloadDoneEventHandler(HttpDownload_OnDownloadDone);

		}

		private void HttpDownload_OnDownloadDone(object sender, EventArgs e)
		{
			if (_Indicator != null)
			{
				_Indicator.SetPercentage(100);
			}
		}

		private void HttpDownload_OnDownloadCancelled(object sender, EventArgs e)
		{
			if (_Indicator != null)
			{
				_Indicator.SetPercentage(0);
			}
		}

		private void HttpDownload_OnDataReceived(object sender, HttpDownloadReceiveDataEventArgs e)
		{
			if (_Indicator != null)
			{
				// This is the percentage of bytes received out of the response's ContentLength;
				// for example, 2048 of 8192 bytes gives 25.
				_Indicator.SetPercentage((int)Math.Round((((double)e.CurrentByteCount / (double)e.TotalBytes) * 100)));
			}

		}

		/// <summary>
		/// The receive window, which is also used when sending progress updates
		/// </summary>
		public int ReceiveWindow
		{
			get
			{
				return _receiveWindow;
			}
			set
			{
				_receiveWindow = value;
			}
		}

		#region Events
		/// <summary>
		/// Called with each chunk received
		/// </summary>
		public event DataReceivedEventHandler OnDataReceived;

		/// <summary>
		/// Called if the cancel() method is called
		/// </summary>
		public event DownloadCancelledEventHandler OnDownloadCancelled;

		/// <summary>
		/// Called when a download has completed successfully
		/// </summary>
		public event DownloadDoneEventHandler OnDownloadDone;


		#endregion

		#region Public methods

		/// <summary>
		/// Cancels an asyncronous download
		/// </summary>
		public void Cancel()
		{
			// this sets a flag for the background thread to check
			if (_eventArgs != null) 
			{
				_eventArgs.Cancel = true;
			}
		}

		/// <summary>
		/// Downloads a file
		/// </summary>
		/// <param name="url">URL to download</param>
		/// <param name="dest">Destination (local) path.  Any existing file will be over written</param>
		public void Download(string url, string dest)
		{
			_outputFileName = dest;
			// The destination is held in a field and read after the transfer, so each instance
			// runs one download at a time.
			Download(url, true);
		}

		public void Download(string url)
		{
			Download(url, false);
		}


		private void Download(string url, bool outputFile)
		{
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream stream = null;

            // This creates an empty temp file. The body is written into it and then either moved
            // to the destination or deleted.
            string tempFile = System.IO.Path.GetTempFileName();
            bool completed = false;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";

                response = (HttpWebResponse)request.GetResponse();

                long contentLength = response.ContentLength;

                // The buffer size is fixed from ReceiveWindow for the whole download, and each
                // read raises one progress event.
                byte[] readData = new byte[_receiveWindow];

                // A fresh args object is made for every download. Cancel() only sets the flag on
                // the current object, so a cancel issued before this line is dropped.
                _eventArgs = new HttpDownloadReceiveDataEventArgs();
                _eventArgs.TotalBytes = contentLength;

                int receivedBytes = 0;
                int dataReceived = 0;

                Stream responseStream = response.GetResponseStream();
                using (BinaryReader binaryReader = new BinaryReader(responseStream))

                using (stream = System.IO.File.Open(tempFile, FileMode.Create))
                {
                    while ((receivedBytes = binaryReader.Read(readData, 0, readData.Length)) > 0)
                    {
                        stream.Write(readData, 0, receivedBytes);
                        dataReceived += receivedBytes;

                        if (OnDataReceived != null)
                        {
                            _eventArgs.CurrentByteCount = dataReceived;
                            // The whole reusable buffer is passed, not a copy. Its length is the
                            // receive window, and the next read overwrites it.
                            _eventArgs.CurrentChunk = readData;
                            OnDataReceived(this, _eventArgs);
                        }

                        // The flag is checked after the write and the event, so a handler that
                        // sets Cancel stops the loop after the current chunk.
                        if (_eventArgs.Cancel)
                        {
                            break;
                        }
                    }
                }
                completed = true;
            }
            catch (WebException e)
            {
                // The finally block still closes the files and removes the temp file before the
                // wrapped exception leaves.
                throw new HttpDownloadException(e.Message);
            }
            catch (IOException e)
            {
                throw new HttpDownloadException(e.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                stream = null;

                if (response != null)
                {
                    response.Close();
                }

                // The temp file survives only if the loop finished, a destination was given and no
                // cancel was set. In every other case it is removed here, so the move below is
                // skipped.
                if ((!completed || !outputFile || _eventArgs.Cancel) && File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            if (_eventArgs.Cancel)
            {
                if (OnDownloadCancelled != null)
                {
                    OnDownloadCancelled(this, new EventArgs());
                }
                return;
            }
            else if (OnDataReceived != null && !_eventArgs.Cancel)
            {
                // One more progress event is raised with the final counts once the transfer ends
                // without a cancel.
                OnDataReceived(this, _eventArgs);
            }

            if (outputFile && File.Exists(tempFile))
            {
                // File.Move throws if the target exists, so any existing destination is removed
                // first.
                if (File.Exists(_outputFileName)) File.Delete(_outputFileName);
                File.Move(tempFile, _outputFileName);
            }

            if (OnDownloadDone != null)
            {
                // Done is set only when a done handler is subscribed.
                _eventArgs.Done = true;
                OnDownloadDone(this, new EventArgs());
            }

        }
	#endregion

	#region Delegates
		public class HttpDownloadReceiveDataEventArgs : EventArgs 
		{

			public long CurrentByteCount;
			public long TotalBytes;
			public byte[] CurrentChunk;
			public bool Done;
			public bool Cancel;
		}

		public delegate void DataReceivedEventHandler(object sender, HttpDownloadReceiveDataEventArgs e);

		public delegate void DownloadCancelledEventHandler(object sender, EventArgs e);

		public delegate void DownloadDoneEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Exception type to indicate download errors
		/// </summary>
		public class HttpDownloadException : Exception
		{
			public HttpDownloadException() : base() 
			{			
			}
			public HttpDownloadException(string message) : base(message)
			{
			}

			public HttpDownloadException(string message, Exception innerException):
				base(message, innerException)
			{
			}
			
		}
		#endregion
	}
}
