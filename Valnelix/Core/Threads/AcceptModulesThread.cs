using System;
using System.Collections.Generic;

using Valnelix.Dal;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that lets modules join: all modules, or only the allowed ones
	/// (AddAllowed), and counts the allowed modules that are not online yet.
	/// </summary>
	public class AcceptModulesThread : NetworkThreadClass {

		private List<string> _allowed = new List<string>();
		private bool _onlyAllowed;

		public static void StartThread(PWNetwork netw) {
			StartThread(netw, false);
		}

		/// <summary>With onlyAllowed only the modules given by AddAllowed may join.</summary>
		public static void StartThread(PWNetwork netw, bool onlyAllowed) {
			if (GetThread(typeof(AcceptModulesThread), netw) == null) {
				new AcceptModulesThread(netw, onlyAllowed);
			}
		}

		public static void StopThread(PWNetwork netw) {
			StopThread(typeof(AcceptModulesThread), netw);
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(AcceptModulesThread), netw) != null;
		}

		public static void AddAllowed(PWNetwork netw, string mac) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			if (thread != null) {
				lock (thread._allowed) {
					if (!thread._allowed.Contains(mac)) {
						thread._allowed.Add(mac);
					}
				}
			}
		}

		/// <summary>True while a thread of the network lets the module join.</summary>
		public static bool IsAllowed(PWNetwork netw, string mac) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			if (thread == null) {
				return false;
			}
			lock (thread._allowed) {
				return !thread._onlyAllowed || thread._allowed.Contains(mac);
			}
		}

		public static int GetNotYetOnlineModulesCount(PWNetwork netw) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			if (thread == null) {
				return 0;
			}
			int count = 0;
			lock (thread._allowed) {
				foreach (string mac in thread._allowed) {
					PWModule mod = PWModule.GetByAddress(mac);
					if (mod.Id == 0 || !mod.Online) {
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>Seconds since the thread of the network started; 0 without one.</summary>
		public static double GetThreadAge(PWNetwork netw) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			return thread == null ? 0 : DateTime.Now.Subtract(thread._started).TotalSeconds;
		}

		public AcceptModulesThread(PWNetwork netw, bool onlyAllowed)
			: base(netw) {
			_onlyAllowed = onlyAllowed;
			_interval = 5000;
		}

		protected override bool _initThread() {
			PWIO.SendAllowModulesToJoinRequest(_network, true);
			return true;
		}

		/// <summary>Asks the allowed modules that are not online yet (or not stored) whether they are there.</summary>
		protected override bool _subthread() {
			List<string> macs;
			lock (_allowed) {
				macs = new List<string>(_allowed);
			}
			foreach (string mac in macs) {
				PWModule mod = PWModule.GetByAddress(mac);
				if (_stopThread) {
					break;
				}
				if (mod.Id > 0 && !mod.Online && !mod.IsSED) {
					QueryNodeThread.QueryNodeInfoDirect(mod, 3, 0);
				} else if (mod.Id == 0) {
					// A member of the network that doesn't join again answers a direct query.
					QueryNodeThread.QueryNetworkMemberDirect(_network, mac, 3, 0);
				}
			}
			return true;
		}

		public override void Stop() {
			PWIO.SendAllowModulesToJoinRequest(_network, false);
			base.Stop();
		}
	}
}
