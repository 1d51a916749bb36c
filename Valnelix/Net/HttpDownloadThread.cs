using System;
using System.Threading;
using Valnelix.Debug;
using Valnelix.Util;

namespace Valnelix.Net
{
	/// <summary>
	/// Runs one HttpDownload at a time in the background; the indicator shows its progress
	/// and reaches 100 when the file is there.
	/// </summary>
	public class HttpDownloadThread
	{
		private IPWPercentageIndicator _indicator;
		private Thread _thread;

		public HttpDownloadThread(IPWPercentageIndicator indicator)
		{
			_indicator = indicator;
		}

		public bool IsAlive
		{
			get { return _thread != null && _thread.IsAlive; }
		}

		public void Download(string url, string file)
		{
			_thread = new Thread(delegate()
			{
				try
				{
					new HttpDownload(_indicator).Download(url, file);
				}
				catch (Exception ex)
				{
					Tracing.Trace("Http", "ERR", "Download of {0} failed: {1}", url, ex.Message);
				}
			});
			_thread.IsBackground = true;
			_thread.Name = "HttpDownload";
			_thread.Start();
		}
	}
}
