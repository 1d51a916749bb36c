/*
 * Runs one session on a serial module network and keeps its state in static fields. Init hooks the
 * library's log and awake-announce events, scanPorts and scanPort probe ports and record
 * interfaces in _networks, and SelectNetwork opens one as _ionetw and queries its gateway and NC
 * module. Background threads then read the node list, work through reset lists and info queues,
 * and read module logs in turns. The handlers and threads share the queues and lists, and _status
 * holds the latest status or error text. Init must run before events arrive, and SelectNetwork
 * must set _ionetw before any thread starts, because each thread body checks _ionetw first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Core.Gateways;
using Valnelix.Debug;
using Valnelix.Core;

namespace NorlaVan
{
   internal static class Core
   {
		/// <summary>
		/// Handlers and threads overwrite this freely, so it holds whichever message was written
		/// last.
		/// </summary>
		internal static string _status = "";
      internal static string _partcnt = "";
		/// <summary>
		/// The selected interface, or null when none is selected; each thread body returns at once
		/// while it is null.
		/// </summary>
		internal static PWNetworkInterface _ionetw = null;
		internal static bool _readNodeListThreadIsRunning = false;
      internal static bool _getNodeInfoThreadIsRunning = false;
      internal static bool _getNodeLogThreadIsRunning = false;
		/// <summary>
		/// Keyed by the device name given to scanPort; SelectNetwork also looks up its mac argument
		/// here.
		/// </summary>
		internal static Dictionary<string, PWNetworkInterface> _networks = new Dictionary<string, PWNetworkInterface>();
      internal static Queue<Module> _requestInfoQueue = new Queue<Module>();
      /// <summary>
      /// Filled by Instance_AnnounceAwake and drained by getNodeInfoThread; both sides lock on the
      /// queue itself.
      /// </summary>
      internal static Queue<Module> _awakeAnnounceQueue = new Queue<Module>();
		/// <summary>
		/// Modules of type Sed or higher wait here until their next awake announce before being
		/// reset; _resetList is reset on getNodeInfoThread's next pass.
		/// </summary>
		internal static List<Module> _SedResetList = new List<Module>();
		internal static List<Module> _resetList = new List<Module>();
		private static Thread _readNodeListThread;
		private static Thread _getNodeInfoThread;
      private static Thread _getNodeLogThread;

		internal static void Init()
		{
			// The guard subscribes the handlers only once; a second subscription would run each
			// handler twice per event.
			if (_initDone) { return; }
			_status = "Please select port";
			Valnelix.IO.GlobalSettings.WriteRawDataToDebug = true;
			Valnelix.IO.GlobalSettings.WriteCommandStateChangesToDebug = false;
			PWNetworks.Instance.LogMessage += new EventHandler<PWLogMessageEventArgs>(Instance_OnLogMessage);
			PWNetworks.Instance.AnnounceAwake += new EventHandler<PWAnnounceAwakeEventArgs>(Instance_AnnounceAwake);
			_initDone = true;
		}

		/// <summary>
		/// Handles an awake announce in three ways: it sends a pending Sed reset, queues the module
		/// for a fast info request if it has been silent more than 60 s, and moves it into the log
		/// fast lane if it is registered for log reading. For example, with LastContact 90 s ago
		/// the module is queued with LastAnnounce set to now.
		/// </summary>
		private static void Instance_AnnounceAwake(object sender, PWAnnounceAwakeEventArgs e)
		{
			Module mod = Module.Get(e.Module.Module);
			// The pending reset is sent now because the module is awake and can receive it.
			if (_SedResetList.Contains(mod))
			{
				_SedResetList.Remove(mod);
				Cmd.ResetModule(mod, mod.ResetDelay, 1);
			}
         lock (_awakeAnnounceQueue)
         {
         if (!_awakeAnnounceQueue.Contains(mod))
			{
				if (DateTime.Now.Subtract(mod.LastContact).TotalSeconds > 60)
				{
               mod.LastAnnounce = DateTime.Now;
               _awakeAnnounceQueue.Enqueue(mod);
				}
			}
         }
         // Both log locks are held so the membership check and the enqueue see one consistent
         // state; getNodeLogThread takes these locks one at a time, never nested.
         lock (_logmodulesQueue)
         {
            lock (_logSedQueue)
            {
         if (!_logSedQueue.Contains(mod) && _logmodulesQueue.Contains(mod))
			{
            _logSedQueue.Enqueue(mod);
			}
            }
         }
		}

		/// <summary>
		/// Drops the port, all known networks and modules, and the Cmd info queue, and returns to
		/// the "select port" state.
		/// </summary>
		internal static void Clear()
		{
			if (_ionetw != null) { _ionetw.CloseSerialPort(); }
			_ionetw = null;
			_networks.Clear();
			Module.List.Clear();
			_readNodeListThreadIsRunning = false;
			Cmd._requestInfoQueue.Clear();
			_status = "Select port";
         _partcnt = "";
			Thread.Sleep(500);
		}

		/// <summary>
		/// Status-type messages replace _status; send and receive traffic is only traced when
		/// several networks are enabled and one of the trace options is set.
		/// </summary>
		private static void Instance_OnLogMessage(object sender, PWLogMessageEventArgs e)
		{
			PWNetworkInterface ionetw = sender as PWNetworkInterface;
			if (ionetw == null) { return; }
			try
			{
				switch (e.MessageType)
				{
					case PWMessageType.Error:
					case PWMessageType.Warning:
					case PWMessageType.Info:
					case PWMessageType.Debug:
					case PWMessageType.Verbose:
						_status = string.Format("{1}: {0}", e.Message, e.MessageType);
						return;
					case PWMessageType.Receive:
					case PWMessageType.Send:
						if (PWApplication.F_MultipleNetworks)
						{   // Port trace option, DiagMode option?
							if (PWSettings.TracePorts || PWSettings.DiagMode || PWSettings.TraceToWindow)
							{
								string txt = " ??? ";
								switch (e.MessageType)
								{
									case PWMessageType.Receive: txt = " ->  "; break;
									case PWMessageType.Send: txt = "  <- "; break;

								}
								// Window tracing happens on its own; the formatting below is only
								// needed for port trace or diag mode.
								if (PWApplication.F_MultipleNetworks && PWSettings.TraceToWindow) { Tracing.Trace(ionetw.PortName, txt, e.Message); }
								if (!PWSettings.TracePorts && !PWSettings.DiagMode) { return; }
								string[] lines = e.Message.Replace('\u0003', '.').Replace('\u0005', '.').Replace("\r", "").Split('\n');
								if (lines.Length == 0) { return; }
								StringBuilder sb = new StringBuilder(lines.Length);
								sb.AppendFormat("{0}{1}{2}\n", DateTime.Now.ToLongTimeString(), txt, lines[0]);
								for (int i = 1; i < lines.Length; i++) { if (lines[i].Trim().Length > 0) { sb.AppendFormat("        {0}{1}\n", txt, lines[i]); } }
								string message = sb.ToString();
								if (PWSettings.DiagMode) { Trace.Write(message); }
							}
						}
						return;
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// If Cmd.ScanPort finds an interface, it is stored under the device name and its port is
		/// closed, so SelectNetwork can reopen it later. The return value is the current _ionetw,
		/// so callers find the scanned interface in _networks.
		/// </summary>
		internal static PWNetworkInterface scanPort(string device)
		{
			try
			{
				PWNetworkInterface ifa = Cmd.ScanPort(device);
				if(ifa != null)
				{
					_networks[device] = ifa;
					ifa.CloseSerialPort();
				}
			}
			catch (Exception e) { _status = string.Format("{0}: {1}", device, e.Message); }
			return _ionetw;
		}

		/// <summary>
		/// Uses the configured port names, or the working port names when none are configured. The
		/// returned dictionary is the shared one, so entries from earlier scans stay in it.
		/// </summary>
		internal static Dictionary<string, PWNetworkInterface> scanPorts()
		{
			List<string> ports = PWSettings.ComPortNames;
			if (ports.Count == 0)
			{
				ports = VcpInfo.GetWorkingPortNames();
			}
			foreach (string device in ports)
			{
				scanPort(device);
			}
			return _networks;
		}

		/// <summary>
		/// Collects connection strings of "slp" gateways, skipping ignored gateways, repeated
		/// strings and nodes without a network. Any exception stops the loop and returns what was
		/// collected so far.
		/// </summary>
		internal static List<string> ReadGatewaysFromdatabase()
		{
			List<string> ret = new List<string>();
			try
			{
				if (!PWCore.IsOpen) { PWCore.InitDatabase(); }
				foreach (PWGateway gw in PWGateway.ListByType("slp"))
				{
					StretchLite slNode = StretchLite.Get(gw);
					if(!gw.Ignore && !ret.Contains(slNode.ConnectionString) && slNode.Network != null) { ret.Add(slNode.ConnectionString); }
				}
			}
			catch (Exception) { }
			return ret;
		}

		/// <summary>
		/// A known mac first becomes the current interface and is then closed; otherwise the
		/// current interface is closed. Either way _ionetw ends up null.
		/// </summary>
		internal static void CloseNetwork(string mac)
		{
			try
			{
				if (mac != null && _networks.ContainsKey(mac)) { _ionetw = _networks[mac]; }
				if (_ionetw != null) { _ionetw.CloseSerialPort(); }
				_ionetw = null;
			}
			catch (Exception e) { _status = string.Format("{0}: {1}", mac, e.Message); }
		}

      /// <summary>
      /// A known mac reuses its stored interface; otherwise the current one is closed and port name
      /// is rescanned and selected. After the port opens in connected mode, the gateway module is
      /// queried, and the NC module too if the stack is up. Returns null when no interface is found
      /// or the port will not open.
      /// </summary>
      internal static PWNetworkInterface SelectNetwork(string mac, string name)
		{
			try
			{
				if (mac != null && _networks.ContainsKey(mac)) { _ionetw = _networks[mac]; }
				else
				{
					if (_ionetw != null) { _ionetw.CloseSerialPort(); }
					_ionetw = null;
					scanPort(name);
					if (name != null && _networks.ContainsKey(name)) { _ionetw = _networks[name]; }
				}
				if (_ionetw == null) { return null; }
				if (!_ionetw.OpenSerialPort())
				{
					MessageBox.Show(String.Format("Cannot open port {0}", name), "NorlaVan", MessageBoxButtons.OK, MessageBoxIcon.Error);
					_ionetw = null;
					return null;
				}
				_status = "";
				Module mod = Module.Get(_ionetw);
				_ionetw.SetSendingMode(PWSendingMode.Connected);
				RequestFullInfo(mod);
				Cmd.RequestModuleInfoAndWait(_ionetw, 2);
				if (_ionetw.StackIsUp)
				{
					mod = Module.Get(_ionetw.NCModule);
					RequestFullInfo(mod);
				}
				else { _status = "Stack is down."; }
			}
			catch (Exception e) { _status = string.Format("{0}: {1}", mac, e.Message); }
			return _ionetw;
		}

		/// <summary>
		/// Requests NC info until it is online, asking the user after each failed attempt. If the
		/// user declines, the user may load the node list from the database instead, and no thread
		/// is started. _ionetw must be set before this is called.
		/// </summary>
		internal static void StartNodeListThread()
		{
			Module mod = Module.Get(_ionetw.NCModule);
			while (!mod.IsOnline)
			{
				RequestFullInfo(mod);
				if (!mod.IsOnline && MessageBox.Show("NC offline, retry?", "NorlaVan", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
				{
					if (MessageBox.Show("Read node list from database?", "NorlaVan", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes )
					{
						ReadNodeListFromdatabase();
					}
					return;
				}
			}
			// Marked as background so it does not keep the process alive.
			_readNodeListThread = new Thread(new ThreadStart(readNodeListThread));
			_readNodeListThread.IsBackground = true;
			_readNodeListThread.Start();
		}

		/// <summary>
		/// Looks up the network whose address is the gateway module's name; an Id of 0 means it was
		/// not found. Each stored MAC is added to the interface and queued for an info request.
		/// </summary>
		internal static void ReadNodeListFromdatabase()
		{
			if (!PWCore.IsOpen) { PWCore.InitDatabase(); }
			PWNetwork nw = PWNetwork.GetByAddress(Module.Get(_ionetw).Name);
			if (nw.Id == 0) { MessageBox.Show(String.Format("Unknown network '{0}' in database '{1}'.", nw.Name, PWSettings.DatabasePath), "NorlaVan", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
			foreach (PWModule pwmod in nw.Modules)
			{ // Read modules from database
				PWModuleInterface ifaceModule = _ionetw.AddModuleByMacId(pwmod.MACId);
				Module mod = Module.Get(ifaceModule);
				Cmd.RequestModuleInfo(mod);
			}
		}

		internal static void StartNodeInfoThread()
		{
			_getNodeInfoThread = new Thread(new ThreadStart(getNodeInfoThread));
			_getNodeInfoThread.IsBackground = true;
			_getNodeInfoThread.Start();
		}

      internal static void StartNodeLogThread()
      {
         // Returns if a log thread has already marked itself running.
         if (_getNodeLogThreadIsRunning) { return; }
         _getNodeLogThread = new Thread(new ThreadStart(getNodeLogThread));
         _getNodeLogThread.IsBackground = true;
         _getNodeLogThread.Start();
      }
      
      /// <summary>
      /// While the flag is set, getNodeInfoThread leaves the Cmd request queue alone. After the
      /// checks, the gateway and NC are queried; only if the NC answers are the node list and each
      /// node's info and features requested.
      /// </summary>
      private static void readNodeListThread()
		{
			_readNodeListThreadIsRunning = true;
			try
			{
				if (_ionetw == null) { _status = "No network selected"; return; }
				if (!_ionetw.IsPortOpen) { _status = "Port is closed"; return; }
				if (!_ionetw.StackIsUp) { _status = "Stack is down"; return; }
				Cmd nw = Cmd.RequestModuleInfoAndWait(_ionetw, 2);
				Cmd nc = Cmd.RequestModuleInfoAndWait(_ionetw.NCModule, 5);
				if (nc.IsSuccess)
				{
					_status = "Reading node list...";
					List<Module> ModuleList = Cmd.RequestNodeList(_ionetw);

					foreach (Module mod in ModuleList)
					{
                  Cmd.RequestModuleInfo(mod);
						Cmd.RequestModuleFeatures(mod, 2);
					}
				}
			}
			catch (Exception e) { _status = string.Format("{0}: {1}", _ionetw.PortName, e.Message); }
			finally { _readNodeListThreadIsRunning = false; }
		}

		/// <summary>
		/// Features, and for PWNRInterface modules the missing calibration and power info, are only
		/// requested after the info request succeeds; _status is cleared either way.
		/// </summary>
		private static void RequestFullInfo(Module mod)
		{
			PWModuleInterface ifmod = mod.IoMod;
			Cmd cmd = Cmd.RequestModuleInfoAndWait(mod, 3);
			if (cmd.IsSuccess)
			{
				Cmd.RequestModuleFeatures(mod, 2);
				if (ifmod.Specialized is PWNRInterface)
				{
					if ((ifmod.Specialized as PWNRInterface).Calibration == null) { Cmd.RequestModuleCalibrationInfoAndWait(mod, 3); }
					Cmd.RequestModulePowerInfo(mod, 3);
				}
			}
			_status = "";
		}

      /// <summary>
      /// Every 100 ms, pending resets are sent, then awake announces are served ahead of the Cmd
      /// info queue. The Cmd queue is skipped while the node list thread runs, but announces are
      /// always served.
      /// </summary>
      private static void getNodeInfoThread()
		{
			_getNodeInfoThreadIsRunning = true;
			try
			{
				if (_ionetw == null) { _status = "No network selected"; return; }
				if (!_ionetw.IsPortOpen) { _status = "Port is closed"; return; }
				if (!_ionetw.StackIsUp) { _status = "Stack is down"; return; }
				do
				{
					Module mod = null;
					// Walking backwards means RemoveAt never shifts an entry that has not been
					// visited yet.
					for (int i = _resetList.Count - 1; i >= 0; i--)
					{
						mod = _resetList[i];
						_resetList.RemoveAt(i);
						Cmd.ResetModule(mod, mod.ResetDelay, 1);
					}
					while ((!_readNodeListThreadIsRunning && Cmd._requestInfoQueue.Count > 0) || _awakeAnnounceQueue.Count > 0)
					{
						try
						{
							mod = null;
							lock (_awakeAnnounceQueue) { if (_awakeAnnounceQueue.Count > 0) { mod = _awakeAnnounceQueue.Dequeue(); } }
							if (mod != null)
							{
								// An announce older than 4 s is dropped; continue goes back to the
								// while condition.
								if (DateTime.Now.Subtract(mod.LastAnnounce).TotalSeconds > 4) { continue; }
								Cmd.RequestModuleInfoFast(mod, 1);
							}
							else
							{
								mod = Cmd._requestInfoQueue.Dequeue();
								Cmd.RequestModuleInfo(mod, 2);
								Cmd.RequestModuleFeatures(mod, 2);
							}
							_status = "";
						}
						catch (Exception e)
						{
							_status = string.Format("{0}: {1}", mod == null ? "" : mod.Name, e.Message);
						}
					}
					Thread.Sleep(100);
				}
				while (_getNodeInfoThreadIsRunning);
			}
			catch (Exception e) { _status = string.Format("{0}: {1}", "GetNodeInfoThread", e.Message); }
			finally { _getNodeInfoThreadIsRunning = false; }
		}

		private static bool _initDone = false;

      /// <summary>
      /// Modules registered for log reads, served in turns by taking the head and re-adding at the
      /// tail; _logSedQueue holds registered modules that just announced awake, and these are
      /// served first.
      /// </summary>
      private static List<Module> _logmodulesQueue = new List<Module>();
      private static Queue<Module> _logSedQueue = new Queue<Module>();
      /// <summary>
      /// A negative logstart unregisters the module and returns -1. Otherwise the module is added
      /// once, its range is set, and the number of registered modules is returned. For example, (m,
      /// 10, 3) reads entries 10, 11 and 12 and then drops m.
      /// </summary>
      public static int AddLogModule(Module mod, int logstart, int logcount)
      {
         lock (_logmodulesQueue)
         {
            if (logstart < 0)
            {
               _logmodulesQueue.Remove(mod);
               return -1;
            }
            if (!_logmodulesQueue.Contains(mod)) { _logmodulesQueue.Add(mod); }
            mod.LogRetreiveStart = logstart;
            mod.LogRetreiveCount = logcount;
            return _logmodulesQueue.Count;
         }
      }
      
      /// <summary>
      /// Each pass handles one module. Sense and Scan modules taken from the head are not read but
      /// are re-added at the tail, so they are only read when they come through _logSedQueue after
      /// an awake announce.
      /// </summary>
      public static void getNodeLogThread()
      {
         _getNodeLogThreadIsRunning = true;
         try
         {
            if (_ionetw == null) { _status = "No network selected"; return; }
            if (!_ionetw.IsPortOpen) { _status = "Port is closed"; return; }
            if (!_ionetw.StackIsUp) { _status = "Stack is down"; return; }
            do
            {
               Module mod = null;
               bool activeInLogQueue = true;
               try
               {
                  // Idles when nothing is registered.
                  if (_logmodulesQueue.Count == 0) { Thread.Sleep(200); }
                  else
                  {
                     bool skipModule = false;
                     lock (_logSedQueue)
                     {
                        if (_logSedQueue.Count > 0) { mod = _logSedQueue.Dequeue(); }
                     }
                     lock (_logmodulesQueue)
                     {
                        if (mod == null)
                        {
                           mod = _logmodulesQueue[0];
                           _logmodulesQueue.RemoveAt(0);
                           if (mod.Type == (int)Valnelix.IO.DataTypes.PWModuleType.Sense || mod.Type == (int)Valnelix.IO.DataTypes.PWModuleType.Scan) { skipModule = true; }
                        }
                        else { _logmodulesQueue.Remove(mod); }
                     }
                     // An offline module gets one wait for info, and its online state is checked
                     // again.
                     if (!skipModule && !mod.IsOnline) { Cmd.RequestModuleInfoAndWait(mod, 1); }
                     if (!skipModule && mod.IsOnline)
                     {
                        // The range only advances on success, so a failed read retries the same
                        // entry on the module's next turn; start 10 and count 3 become 11 and 2.
                        if (Cmd.ReadModuleLogAndWait(mod, 0, mod.LogRetreiveStart, 3))
                        {
                           mod.LogRetreiveStart += 1;
                           mod.LogRetreiveCount -= 1;
                        }
                        if (mod.LogRetreiveCount <= 0) { activeInLogQueue = false; }
                     }
                  }
               }
               catch (Exception e)
               {
                  // On abort the thread returns without re-adding the module.
                  if (e is ThreadAbortException) { return; }
                  _status = string.Format("{0}: {1}", "GetNodeLogThread", e.Message);
               }
               // The module goes back to the tail unless its count is used up; this also happens
               // after an exception.
               if (activeInLogQueue && mod != null)
               {
                  lock (_logmodulesQueue) { _logmodulesQueue.Add(mod); }
               }
            }
            while (_getNodeLogThreadIsRunning);
         }
         catch (Exception e) { _status = string.Format("{0}: {1}", "GetNodeLogThread", e.Message); }
         finally { _getNodeLogThreadIsRunning = false; }
      }
      
      /// <summary>
      /// Stops the web server, detaches the settings handlers and closes the data source.
      /// </summary>
      public static void Close()
		{
			PWApplication.StopWebServer();
			PWSettings.Get -= new PWSettings.GetHandler(PWSettings_Get);
			PWSettings.Set -= new PWSettings.SetHandler(PWSettings_Set);
			PWClassObject.CloseDataSource();
		}

      public static bool IsOpen { get { return PWDBObject.isOpen; } }
      /// <summary>
      /// Returns false without storing anything while the database is closed or has no settings
      /// root.
      /// </summary>
      private static bool PWSettings_Set(string name, object value)
      {
         if (!IsOpen || PWSetting.Root == null) { return false; }
         PWSetting pwset = PWSetting.GetByName(name);
         pwset.Value = value;
         return true;
      }

      private static object PWSettings_Get(string name)
      {
         if (!IsOpen || PWSetting.Root == null) { return null; }
         return PWSetting.GetByName(name).Value;
      }

      /// <summary>
      /// The delay is stored on the module for the later reset. Sed and higher types wait in
      /// _SedResetList for Instance_AnnounceAwake, and other types wait in _resetList for
      /// getNodeInfoThread; repeat calls never add duplicates.
      /// </summary>
      internal static void ResetModule(Module mod, int delay)
		{
			mod.ResetDelay = delay;
			if (mod.Type >= (int)PWModuleType.Sed)
			{ // Must add sed to Sed reset queue to reset on awake announce
				if (!_SedResetList.Contains(mod)) { _SedResetList.Add(mod); }
			}
			else { if (!_resetList.Contains(mod)) { _resetList.Add(mod); } }
		}
	}
}
