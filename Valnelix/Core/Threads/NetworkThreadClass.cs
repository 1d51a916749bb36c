using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Base of the threads that serve one network each: at most one thread of a type per network.
	/// The thread runs _subthread() in a loop, every second or when kicked, while it returns true.
	/// </summary>
	public abstract class NetworkThreadClass : PWThread {

		/// <summary>
		/// Thread type, then network Id, then the thread: one entry per type and network.
		/// </summary>
		private static Dictionary<Type, Dictionary<int, NetworkThreadClass>> _threads = new Dictionary<Type, Dictionary<int, NetworkThreadClass>>();

		protected PWNetwork _network;

		protected int _interval = 1000;

		public static PWThread GetThread(Type type, PWNetwork netw) {
			if (netw == null) {
				return null;
			}
			lock (_threads) {
				Dictionary<int, NetworkThreadClass> l;
				NetworkThreadClass thread;
				// A dead thread left in the map counts as no thread, so a new one can be started
				// for the network.
				if (_threads.TryGetValue(type, out l) && l.TryGetValue(netw.Id, out thread) && thread.IsAlive) {
					return thread;
				}
			}
			return null;
		}

		/// <summary>True while a thread of the type serves any network.</summary>
		public static bool IsAnyRunning(Type type) {
			lock (_threads) {
				Dictionary<int, NetworkThreadClass> l;
				if (_threads.TryGetValue(type, out l)) {
					foreach (NetworkThreadClass thread in l.Values) {
						if (thread.IsAlive) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>When the thread started.</summary>
		protected DateTime _started = DateTime.Now;

		public static void StopThread(Type type, PWNetwork netw) {
			PWThread thread = GetThread(type, netw);
			if (thread != null) {
				thread.Stop();
			}
		}

		public static void PauseThread(Type type, PWNetwork netw) {
			PWThread thread = GetThread(type, netw);
			if (thread != null) {
				thread.Pause(-1);
			}
		}

		public static void ResumeThread(Type type, PWNetwork netw) {
			PWThread thread = GetThread(type, netw);
			if (thread != null) {
				thread.Resume();
			}
		}

		public static void StopThreads(Type type) {
			List<NetworkThreadClass> threads;
			lock (_threads) {
				Dictionary<int, NetworkThreadClass> l;
				if (!_threads.TryGetValue(type, out l)) {
					return;
				}
				threads = new List<NetworkThreadClass>(l.Values);
			}
			foreach (NetworkThreadClass thread in threads) {
				thread.Stop();
			}
		}

		protected NetworkThreadClass(PWNetwork netw) {
			_network = netw;
			lock (_threads) {
				Dictionary<int, NetworkThreadClass> l;
				if (!_threads.TryGetValue(GetType(), out l)) {
					_threads[GetType()] = l = new Dictionary<int, NetworkThreadClass>();
				}
				// This replaces any earlier thread of the type for the network. It is registered
				// before Start so GetThread finds it at once.
				l[netw.Id] = this;
			}
			// Start runs inside the base constructor, before any body of the derived constructor.
			// Fields a subclass sets in its constructor may still be unset when the thread first
			// runs.
			Start();
		}

		protected virtual bool _initThread() {
			return true;
		}

		protected abstract bool _subthread();

		protected override void _Thread() {
			try {
				if (!_initThread()) {
					return;
				}
				while (!_stopThread && !PWProcess.IsTerminating) {
					CheckPause(GetType().Name);
					// Returning false ends the thread. An exception also ends it, and is kept in
					// _exception.
					if (!_subthread()) {
						break;
					}
					Wait(_interval);
				}
			} catch (Exception ex) {
				_exception = ex;
				PWCore.dbgWrite("{0} {1}: {2}", GetType().Name, _network.Name, ex.Message);
			} finally {
				lock (_threads) {
					Dictionary<int, NetworkThreadClass> l;
					NetworkThreadClass thread;
					// Removes the entry only if it is still this thread, so a newer thread
					// registered for the same network stays.
					if (_threads.TryGetValue(GetType(), out l) && l.TryGetValue(_network.Id, out thread) && thread == this) {
						l.Remove(_network.Id);
					}
				}
			}
		}
	}
}
