using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that lets modules join while it runs and waits for the allowed
	/// modules (AddAllowed) to come online: powered ones are pinged in turn, sleeping ones come
	/// online when they wake and announce themselves (with sedsOnly only those are waited for).
	/// </summary>
	public class AcceptModulesThread : NetworkThreadClass {

		private List<string> _allowed = new List<string>();
		private bool _sedsOnly;
		private DateTime _started = DateTime.Now;

		public static void StartThread(PWNetwork netw) {
			StartThread(netw, false);
		}

		public static void StartThread(PWNetwork netw, bool sedsOnly) {
			if (GetThread(typeof(AcceptModulesThread), netw) == null) {
				new AcceptModulesThread(netw, sedsOnly);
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
			if (thread == null) {
				return;
			}
			lock (thread._allowed) {
				if (!thread._allowed.Contains(mac)) {
					thread._allowed.Add(mac);
				}
			}
			thread.Kick();
		}

		/// <summary>The allowed modules that are not online yet; 0 when the thread does not run.</summary>
		public static int GetNotYetOnlineModulesCount(PWNetwork netw) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			return thread == null ? 0 : thread.NotYetOnline().Count;
		}

		/// <summary>Seconds since the thread started; 0 when it does not run.</summary>
		public static int GetThreadAge(PWNetwork netw) {
			AcceptModulesThread thread = GetThread(typeof(AcceptModulesThread), netw) as AcceptModulesThread;
			return thread == null ? 0 : (int)DateTime.Now.Subtract(thread._started).TotalSeconds;
		}

		public AcceptModulesThread(PWNetwork netw, bool sedsOnly)
			: base(netw) {
			_sedsOnly = sedsOnly;
			_interval = 2000;
		}

		private List<PWModule> NotYetOnline() {
			List<PWModule> l = new List<PWModule>();
			lock (_allowed) {
				foreach (string mac in _allowed) {
					PWModule mod = PWModule.GetByAddress(mac);
					if (!mod.Online) {
						l.Add(mod);
					}
				}
			}
			return l;
		}

		protected override bool _initThread() {
			PWIO.SendAllowModulesToJoinRequest(_network, true);
			return true;
		}

		protected override bool _subthread() {
			foreach (PWModule mod in NotYetOnline()) {
				if (_stopThread) {
					break;
				}
				if (!mod.IsSED && !_sedsOnly) {
					QueryNodeThread.QueryNodeDirect(mod, 3, 0);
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
