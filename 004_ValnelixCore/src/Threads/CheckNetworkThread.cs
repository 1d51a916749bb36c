using System;
using Valnelix.Util;

namespace Valnelix.Core.Threads {
	/// <summary>
	/// Background thread that opens the networks of the configured ports every 30 seconds until
	/// one is open; with startThreads the core's threads are started then. At most one instance.
	/// </summary>
	public class CheckNetworkThread : PWThread {

		private static CheckNetworkThread _instance;

		private bool _startThreads;

		public static bool IsRunning {
			get {
				return _instance != null && _instance.IsAlive;
			}
		}

		public static void StartThread(bool startThreads) {
			if (!IsRunning) {
				_instance = new CheckNetworkThread(startThreads);
			}
		}

		internal CheckNetworkThread(bool startThreads) {
			_startThreads = startThreads;
			Start();
		}

		protected override void _Thread() {
			while (!_stopThread && !PWProcess.IsTerminating) {
				PWCore.OpenAllNetworks();
				if (PWCore.OpenNetworks.Count > 0) {
					if (_startThreads) {
						PWCore.StartThreads();
					}
					return;
				}
				Wait(30000);
			}
		}
	}
}
