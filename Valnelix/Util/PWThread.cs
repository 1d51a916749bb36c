using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Valnelix.Util
{
	// general thread class
	public abstract class PWThread
	{
		/// <summary>
		/// Every registered thread is stopped under the list lock, and only then are the stopping
		/// threads flushed.
		/// </summary>
		public static void StopAll()
		{
			try
			{
				lock (PWThread._threads)
				{
					// stop all threads
					foreach (var thrd in _threads)
					{
						thrd.Stop();
					}
				}
			}
			catch { }
			FlushStoppingThreads();
		}

		public static void FlushStoppingThreads()
		{
			// The loop runs over a copy, so the list may change while threads are being stopped.
			var threads = new List<PWThread>(_stoppingThreads);
			foreach (var thrd in threads)
			{
				try
				{
					thrd.Stop();
					thrd.Stop();
				}
				catch
				{
				}
			}
		}

		public delegate void ExeptionHandler(Object sender, Exception e);

		public delegate void ThreadExitHandler(PWThread pwtrd, Thread systhrd);
		public event ThreadExitHandler OnThreadExit;

		/// <summary>
		/// Both maps are guarded by the lock on _threadsMap, and each one is the reverse of the
		/// other.
		/// </summary>
		static private Dictionary<PWThread, Thread> _threadsMap = new Dictionary<PWThread, Thread>();
		static private Dictionary<Thread, PWThread> _sysThreadsMap = new Dictionary<Thread, PWThread>();
		static private List<PWThread> _threads = new List<PWThread>();		// all threads in use
		static private List<PWThread> _stoppingThreads = new List<PWThread>();		// all stopping threads

		public static void SetExitHandler(Thread thrd, ThreadExitHandler handler)
		{
			lock (_threadsMap)
			{
				PWThread pwthrd;
				if (_sysThreadsMap.TryGetValue(thrd, out pwthrd))
				{
					pwthrd.OnThreadExit += handler;
				}
			}
		}

		protected Thread _thread;	// system thread object
		/// <summary>
		/// It starts signalled, so the first Wait() after Start returns at once and the first
		/// service pass runs immediately.
		/// </summary>
		protected AutoResetEvent _threadTrigger = new AutoResetEvent(true);	// synchronisation event timing the thread service
		protected AutoResetEvent _pauseTrigger = new AutoResetEvent(false);	// synchronisation event for unpausing
		protected int _pauseTimeout;
		protected bool _stopThread;		// stop indicator
		/// <summary>
		/// An AutoResetEvent folds several Set calls into one wake-up, so Kick also counts here and
		/// Wait() consumes the count before blocking.
		/// </summary>
		protected int _sema;			// counter of kicks
		public Exception _exception;

		public PWThread()
		{
			// register this thread
			lock (PWThread._threads)
			{
				PWThread._threads.Add(this);
			}
		}

		~PWThread()
		{
			if (OnThreadExit != null)
			{
				OnThreadExit(this, _threadsMap[this]);
			}
		}

		public bool IsAlive
		{
			get { return (_thread != null && _thread.IsAlive); }
		}

		public virtual bool Start()
		{
			// A running thread is not restarted, and true is returned in that case too.
			if (IsAlive) return true;
			_thread = new Thread(new ThreadStart(this._Thread));
			_thread.IsBackground = true;
			_stopThread = false;

			// The stop flag is cleared and the triggers are reset before the thread starts, so it
			// never sees the state of a previous run.
			_threadTrigger.Set();
			_pauseTrigger.Reset();

			// The maps are filled before the thread starts, so SetExitHandler can find it from the
			// first line of the thread body.
			lock (_threadsMap)
			{
				_threadsMap[this] = _thread;
				_sysThreadsMap[_thread] = this;
			}
			_thread.Start();

			Thread.Sleep(200); // give thread chance to start
			return true;
		}

		public virtual bool Start(Object data)
		{
			if (IsAlive) return true;

			_stopThread = false;
			_thread = new Thread(new ParameterizedThreadStart(this._ParameterizedThread));
			_thread.IsBackground = true;

			_threadTrigger.Set();
			_pauseTrigger.Reset();

			lock (_threadsMap)
			{
				_threadsMap[this] = _thread;
				_sysThreadsMap[_thread] = this;
			}
			_thread.Start(data);

			Thread.Sleep(200); // give thread chance to start
			return true;
		}

		/// <summary>
		/// Arms a pause: the next CheckPause blocks for up to this many milliseconds unless Resume
		/// is called first.
		/// </summary>
		public void Pause(int milliseconds)
		{
			_pauseTimeout = milliseconds;
			_pauseTrigger.Reset();
		}

		public void Resume()
		{
			_pauseTimeout = 100;
			_pauseTrigger.Set();
		}

		/// <summary>
		/// Returns false when stopping or when no pause is armed. Otherwise it returns true only if
		/// Resume ended the wait, and the armed timeout is used up.
		/// </summary>
		public bool CheckPause(string tag)
		{
			if (_stopThread)
			{
				return false;
			}
			if (_pauseTimeout == 0)
			{
				return false;
			}
			var resumed = _pauseTrigger.WaitOne(_pauseTimeout, true);
			_pauseTimeout = 0;
			return resumed;
		}

		/// <summary>
		/// Pending kicks and any earlier signal are discarded first, so only a kick after this call
		/// ends the wait early. It returns false on timeout or when stopping.
		/// </summary>
		public bool Wait(int milliseconds)
		{
			if (_stopThread)
			{
				return false;
			}

			_sema = 0;
			_threadTrigger.Reset();
			return _threadTrigger.WaitOne(milliseconds, true);
		}

		public bool Wait()
		{
			if (_stopThread)
			{
				return false;
			}

			if (_sema > 0)
			{
				_sema--;
				_threadTrigger.Reset();
				return true;
			}
			// Waits without limit, and the event resets itself when it releases the waiter.
			bool signalled = _threadTrigger.WaitOne(-1, false);
			if (signalled && _sema > 0)
			{
				_sema--;
			}
			return signalled;
		}

		public void Clear()
		{
			_sema = 0;
			_threadTrigger.Reset();
		}

		/// <summary>
		/// Signals without counting, so repeated calls before the thread waits merge into one
		/// wake-up.
		/// </summary>
		public bool KickOnce()
		{
			try
			{
				if (!IsAlive) return false;
				_threadTrigger.Set();
				return true;
			}
			catch
			{
			}
			return false;
		}

		public bool Kick()
		{
			try
			{
				if (!IsAlive) return false;
				_sema++;
				_threadTrigger.Set();
				return true;
			}
			catch
			{
			}
			return false;
		}

		public virtual void Stop()
		{
			try
			{
				// nudge thread to real stop 
				_stopThread = true;
				// The flag is set, then the thread is kicked every 10 ms for about one second so a
				// loop blocked in Wait can see it. Only after that is it aborted.
				int count = 100;
				while (IsAlive && --count > 0)
				{
					Kick();
					Thread.Sleep(10);
				}
				if (IsAlive)
				{
					Kick();
					_thread.Abort();
					Thread.Sleep(100);
				}

				// For an instance that was never started the map lookup throws, and the exit
				// handler is skipped.
				try
				{
					if (OnThreadExit != null)
					{
						OnThreadExit(this, _threadsMap[this]);
					}
				}
				catch
				{
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// This is a snapshot of the thread state and can change right after it is read.
		/// </summary>
		public bool Sleeping
		{
			get
			{
				return (_thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin;
			}
		}

		public bool ShouldStop
		{
			get { return _stopThread; }
		}

		/// <summary>
		/// Subclasses put their service loop here. The loop should end when Wait returns false or
		/// ShouldStop is set.
		/// </summary>
		protected virtual void _Thread()
		{
		}

		protected virtual void _ParameterizedThread(Object data)
		{
		}
	}

	public class PWFormattedOnOffDataList : PWFormattedDataList
	{
		public int datacount;
		public SortedDictionary<string, List<PWFormattedOnOffData>> list;
		public int totalminutes;


		public PWFormattedOnOffDataList(PWEnum.LogDataType dtp, int size)
			: base(dtp)
		{
			// Start values are the opposite extremes, so any real date compares earlier than
			// firstdate and later than lastdate.
			firstdate = DateTime.MaxValue;
			lastdate = DateTime.MinValue;
			this.list = new SortedDictionary<string, List<PWFormattedOnOffData>>();
		}

		public PWFormattedOnOffDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp,
			PWEnum.LogDataType dtp) : base(inter, vtp, dtp)
		{
			firstdate = DateTime.MaxValue;
			lastdate = DateTime.MinValue;
			this.list = new SortedDictionary<string, List<PWFormattedOnOffData>>();
		}
	}

	public class PWFormattedOnOffData
	{
		public PWEnum.LogDataType datatype;
		public DateTime ondate;
		public DateTime offdate;
		public int minutes;
		public int index;
		public int special;	// 0 = normal, 1 = stuck ON, 2 = stuck OFF

		public PWFormattedOnOffData(PWEnum.LogDataType dtp)
		{
			datatype = dtp;
			minutes = 0;
			index = -1;
			special = 0;
		}
	}

	public class MacAddress
	{
		protected byte[] _Address { get; set; }

		public MacAddress()
			: this(new byte[6])
		{
		}

		public MacAddress(byte[] address)
		{
			// Any array that is not exactly 6 bytes leaves the address null. Such instances print
			// as null and are equal only to each other.
			if (address != null && address.Length == 6)
			{
				_Address = new byte[6];
				Array.Copy(address, _Address, 6);
			}
		}

		public override bool Equals(object comparand)
		{
			MacAddress other = comparand as MacAddress;
			if (other == null) return false;
			if (_Address == null || other._Address == null) return _Address == other._Address;
			for (int i = 0; i < 6; i++)
			{
				if (_Address[i] != other._Address[i]) return false;
			}
			return true;
		}

		public byte[] GetAddressBytes()
		{
			// The stored array itself is returned, so changes by the caller alter this instance
			// and its hash code.
			return _Address;
		}

		public override int GetHashCode()
		{
			if (_Address == null) return 0;
			int hash = 0;
			foreach (byte b in _Address)
			{
				// Uses the same bytes Equals compares, so equal addresses hash equally.
				hash = hash * 31 + b;
			}
			return hash;
		}

		public static bool IsBroadCast(MacAddress address)
		{
			return (address != null) ? address.Equals(new MacAddress(new byte[] { 255, 255, 255, 255, 255, 255 })) : false;
		}

		public static MacAddress Parse(string macString)
		{
			// Parse fails only if the hex conversion throws. Input of the wrong length gives an
			// instance with a null address, and TryParse still returns true.
			macString = macString.Replace(":", "").Replace("-", "");
			return new MacAddress(PWBin.StrToByteArray(macString));
		}

		public override string ToString()
		{
			return ToString("-");
		}

		public string ToString(string separator)
		{
			return (_Address == null || _Address.Length < 6) ? null : string.Format("{1:X2}{0}{2:X2}{0}{3:X2}{0}{4:X2}{0}{5:X2}{0}{6:X2}", separator, _Address[0], _Address[1], _Address[2], _Address[3], _Address[4], _Address[5]);
		}

		public static bool TryParse(string macString, out MacAddress address)
		{
			address = null;

			if (macString == null)
				return false;
			try
			{
				address = Parse(macString);
				return true;
			}
			catch
			{
			}
			return false;
		}
	}

	public static class PWFile
	{
		public delegate bool IniLineHandler(string section, string arg, string par, object tag);

		public static int WriteUTFString(Stream strm, string s)
		{
			// The BOM flag affects only the preamble. GetBytes writes no BOM, so the stream gets
			// the bare UTF-8 bytes.
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding(true);
			byte[] buf = enc.GetBytes(s);
			strm.Write(buf, 0, buf.Length);
			return buf.Length;
		}

		public static int WriteShiftJisString(Stream strm, string s)
		{
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("shift-jis");
			byte[] buf = enc.GetBytes(s);
			strm.Write(buf, 0, buf.Length);
			return buf.Length;
		}

		public static int WriteEncodedString(Stream strm, string s, string language)
		{
			if (language == "ja")
			{
				return WriteShiftJisString(strm, s);
			}
			else
			{
				return WriteUTFString(strm, s);
			}
		}

		private static byte[] StreamToByteArray(Stream pvStream)
		{
			long lPosition = pvStream.Position;
			pvStream.Position = 0;

			byte[] result = new byte[pvStream.Length];
			pvStream.Read(result, 0, (int)pvStream.Length);

			pvStream.Position = lPosition;

			return result;
		}

		public static string CleanName(string name)
		{
			const string invalidcars = @"\/:;";
			foreach (var ch in invalidcars)
			{
				name = name.Replace(ch, '_');
			}
			return name;
		}

		public static string CorrectPath(string path)
		{
			return path.Replace('/', '\\');
		}

		public static string CreatePath(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}

		public static DirectoryInfo CreatePath(DirectoryInfo dir, string path)
		{
			// The two parts are joined with no separator, so path needs a leading one: "C:\data"
			// with "\logs" gives "C:\data\logs".
			return new DirectoryInfo(CreatePath(dir.FullName + path));
		}

		public static void CopyAll(DirectoryInfo source, DirectoryInfo target, string[] pvExcludeDirNames, bool pvStopOnError)
		{
			foreach (FileInfo fi in source.GetFiles())
			{
				try
				{
					// Existing target files are overwritten. Errors are skipped unless
					// pvStopOnError is set.
					fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
				}
				catch (Exception ex)
				{
					if (pvStopOnError)
					{
						throw ex;
					}
				}
			}

			foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
			{
				// Skips the target when it lies inside the source, so a copy into a subfolder does
				// not recurse into itself.
				bool excludedir = diSourceSubDir.FullName.ToLower() == target.FullName.ToLower();
				foreach (var excl in pvExcludeDirNames)
				{
					if (excl.ToLower() == diSourceSubDir.Name.ToLower())
					{
						excludedir = true;
					}
				}
				if (!excludedir)
				{
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
					// Exclusions match names case-insensitively and apply only to the first level,
					// because the recursion passes an empty list.
					CopyAll(diSourceSubDir, nextTargetSubDir, new string[] { }, pvStopOnError);
				}
			}
		}

		public static void DeleteAll(DirectoryInfo pvDir)
		{
			// Contents are removed but pvDir itself is kept, and any failures are ignored.
			DeleteAllFiles(pvDir);
			if (!pvDir.Exists)
			{
				return;
			}
			foreach (DirectoryInfo di in pvDir.GetDirectories())
			{
				try
				{
					di.Attributes = FileAttributes.Normal;
					DeleteAll(di);
					di.Delete(true);
				}
				catch { }
			}
		}

		public static void CopyAll(string sourceDirectory, string targetDirectory, string[] pvExcludeDirNames, bool pvStopOnError)
		{
			try
			{
				CreatePath(targetDirectory);

				DirectoryInfo source = new DirectoryInfo(sourceDirectory);
				DirectoryInfo target = new DirectoryInfo(targetDirectory);
				CopyAll(source, target, pvExcludeDirNames, pvStopOnError);
			}
			catch (Exception ex)
			{
				if (pvStopOnError)
				{
					throw ex;
				}
			}
		}

		// not throwing exceptions
		public static bool Copy(string srcfile, string dstfile)
		{
			try
			{
				// The destination is removed before the source is checked, so a missing source
				// still leaves no destination. File.Copy is then called without overwrite.
				PWFile.Delete(dstfile);
				if (!File.Exists(srcfile))
				{
					return false;
				}
				File.Copy(srcfile, dstfile);
				return true;
			}
			catch
			{
			}
			return false;
		}

		// not throwing exceptions
		public static bool Move(string srcfile, string dstfile, bool overwrite)
		{
			try
			{
				if (!File.Exists(srcfile))
				{
					return false;
				}
				// Without overwrite an existing destination makes File.Move fail, and false is
				// returned.
				if (overwrite)
				{
					PWFile.Delete(dstfile);
				}
				File.Move(srcfile, dstfile);
				return true;
			}
			catch
			{
			}
			return false;
		}

		public static bool Delete(string file)
		{
			try
			{
				if (!File.Exists(file))
				{
					// A file that is already absent counts as deleted.
					return true;
				}
				File.Delete(file);
				return true;
			}
			catch
			{
			}
			return false;
		}

		// deletes all files in directory. No error checking. Does not delete subdirectories
		private static void DeleteAllFiles(DirectoryInfo pvDir)
		{
			if (!pvDir.Exists)
			{
				return;
			}
			foreach (FileInfo f in pvDir.GetFiles())
			{
				try
				{
					f.Attributes = FileAttributes.Normal;
					f.Delete();
				}
				catch { }
			}
		}

		public static bool ParseIni(string file, IniLineHandler handler, object tag)
		{
			if (file == null || file.Length == 0)
				return false;

			if (!File.Exists(file))
				return false;

			try
			{
				var lines = File.ReadAllLines(file);

				// Lines before the first header belong to section "main". A "[" line without a
				// closing "]" is skipped and keeps the current section.
				string section = "main";

				foreach (string _fline in lines)
				{
					var fline = _fline.Trim();
					if (fline.Length > 0)
					{
						if (fline.StartsWith("["))
						{
							if (fline.EndsWith("]"))
							{
								section = fline.Substring(1, fline.Length - 2);
							}
							continue;
						}
						else
						{
							var arr = fline.Split(new char[] { '=' }, 2);
							// The key is lowercased, and spaces before '=' are kept. A line with
							// no '=' passes an empty value.
							string arg = arr[0].ToLower();
							string par = (arr.Length > 1) ? arr[1].Trim(new char[] { '\'', '"', ' ' }) : "";

							// A handler returning false stops parsing, and the whole call then
							// returns false.
							if (!handler(section, arg, par, tag))
							{
								return false;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}

	public class Constant
	{
		public static DateTime NULLDATE = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static DateTime VALNELIX_EPOCH = new DateTime(2007, 6, 1, 0, 0, 0, DateTimeKind.Utc);
		public static DateTime VALNELIX_FW2EPOCH = new DateTime(2009, 7, 1, 0, 0, 0, DateTimeKind.Utc);
		public static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime VALNELIX_MINDATE = new DateTime(2007, 6, 1, 0, 0, 0, DateTimeKind.Utc);		// if log date is smaller then this date --> invalid
		public static DateTime VALNELIX_VALIDDATE = new DateTime(2007, 10, 1, 0, 0, 0, DateTimeKind.Utc);	// if log date is smaller then this date --> validate with known points
		public static DateTime VALNELIX_IGNOREDATE = new DateTime(2007, 6, 2, 0, 0, 0, DateTimeKind.Utc);   // if log date is smaller then this date, just ignore
		public static DateTime VALNELIX_MAXDATE = new DateTime(2999, 12, 31, 0, 0, 0, DateTimeKind.Utc);

		public const uint MIN_LOG_FLASH = 0x00044000;		// minimal address used for flash logs
		public const uint MAX_LOG_FLASH = 0x00072FF8;

		/// <summary>
		/// The two markers differ from each other and are far below MINIMAL_LOG_VALUE, so neither
		/// can be confused with a real reading.
		/// </summary>
		public const double EMPTY_LOG_VALUE = 1E-9;				// for unused fields in logs
		public const double UNEXISTING_LOG_VALUE = 2E-9;		// for non existing fields in logs
		public const double MINIMAL_LOG_VALUE = 0.001;			
		/// <summary>
		/// Must stay equal to MINIMAL_LOG_VALUE.
		/// </summary>
		public const string MINIMAL_LOG_VALUE_STRING = "0.001";			

		public static int OFFLINE_TIMEOUT_SECONDS = 180;		// timeout for before circle goes offline. <= 0 --> no timeout. Should be longer then KEEP_ALIVE_SECONDS
		public static int	ALIVE_SED_TIMEOUT_SECONDS = 10;		// if no keep alive had been received, then exhaust better... During install keep alive will time out in sync mode!!!

		public static int INFO_EXPIRATION_SECONDS = 60;			// expired info must be refreshed, e.g. in command interface

		public static int NODE_INFO_REFRESH_DELAY_SECONDS = 2;			// delay NODE_INFO_REFRESH_INTERVAL_PER_NODE_SECONDS for the first cycle
		public static int NODE_INFO_REFRESH_INTERVAL_PER_NODE_SECONDS = 3;		// maximum cycle for node info refresh
		public static int NODE_UPDATE_EVENT_INTERVAL_SECONDS = 30;		// for each circle send an update command	
		public static int NODE_LOG_REFRESH_DELAY_SECONDS = 180;			// delay period for first log refresh after circle has been found. In seconds
		public static int NODE_LOG_REFRESH_INTERVAL_SECONDS = 900;		// node log refresh period. In seconds
		public static int NETWORK_STATUS_CHECK_INTERVAL_SECONDS = 60;		// network status refresh period. In seconds
		public static int SCAN_PORTS_INTERVAL_SECONDS = 60;		// port scan period. In seconds
		public static int GET_OWNERSHIP_INTERVAL_SECONDS = 30;	// network ownership refresh period. In seconds

		public static int UPLOAD_DATA_DELAY_MINUTES = 5;		// Valnelix Cloud report delay
		public static int UPLOAD_DATA_INTERVAL_MINUTES = 25;		// Valnelix Cloud report interval
		public static int ANNOUNCE_INTERVAL_MINUTES = 25;	// announce to Valnelix Cloud server every n minutes. Period of 20-30 minutes

		/// <summary>
		/// The feature values are single bits, so they can be combined with OR.
		/// </summary>
		public const int FEATURE_WEBSERVER = 0x0001;
		public const int FEATURE_INTERVAL = 0x0002;
		public const int FEATURE_BIDIRECTIONAL = 0x0004;
		public const int FEATURE_MULTINETWORK = 0x0008;
		public const int FEATURE_EXPORT = 0x0010;
		public const int FEATURE_STRETCHLITE = 0x0020;
	}
}
