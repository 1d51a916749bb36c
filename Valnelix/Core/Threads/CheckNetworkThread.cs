using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.IO.Utilities;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Looks for a stick every 30 seconds, on the ports of PWSettings.ComPortNames (or all USB
	/// serial ports), until a network is open.
	/// </summary>
	internal class CheckNetworkThread : PWThread {

		private static CheckNetworkThread _instance;
		private bool _allownew;

		public static bool IsRunning {
			get {
				try {
					return _instance != null && _instance.IsAlive;
				} catch (Exception) {
					return false;
				}
			}
		}

		public static void StartThread(bool allownew) {
			if (!IsRunning) {
				new CheckNetworkThread(allownew);
			}
		}

		public static void StopThread() {
			if (IsRunning) {
				_instance.Stop();
			}
			// The static is cleared even when Stop was not called, so a later StartThread is never
			// blocked by a finished thread.
			_instance = null;
		}

		internal CheckNetworkThread(bool allownew) {
			// Set before Start, so IsRunning is already true when the constructor returns and a
			// second StartThread does nothing.
			_instance = this;
			_allownew = allownew;
			Start();
		}

		protected override void _Thread() {
			try {
				// Rechecked every round: once any network is open the thread ends by itself, even
				// if this thread did not open it.
				while (!_stopThread && PWCore.OpenNetworks.Count == 0) {
					List<string> ports = PWSettings.ComPortNames.Count > 0 ? PWSettings.ComPortNames : VcpInfo.GetWorkingPortNames();
					foreach (string port in ports) {
						// Ports are tried in order and the rest of the round is skipped after the
						// first port that yields a network.
						PWNetwork netw = ScanPortsThread.ScanPort(port, _allownew);
						if (netw != null) {
							break;
						}
					}
					Wait(30 * 1000);
				}
			} catch (Exception ex) {
				PWCore.dbgWrite("CheckNetworkThread: {0}", ex.Message);
			} finally {
				// Clearing it here lets StartThread create a new thread after this one ends,
				// whether by stop, open network or exception.
				_instance = null;
			}
		}
	}
}
