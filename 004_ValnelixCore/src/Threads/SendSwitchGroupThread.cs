using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network for the modules whose switch groups are to be sent
	/// (PWModule.SendBroadcastGroups). The IO stack has no request that stores a group in a
	/// module: groups are switched from here (PWCore.SwitchGroup), so a module's groups count as
	/// sent once it is online.
	/// </summary>
	public class SendSwitchGroupThread : NetworkThreadClass {

		private List<PWModule> _modules = new List<PWModule>();

		public static void AddModule(PWModule mod) {
			if (mod == null || mod.Network == null) {
				return;
			}
			mod.SendBroadcastGroups = true;
			SendSwitchGroupThread thread = GetThread(typeof(SendSwitchGroupThread), mod.Network) as SendSwitchGroupThread;
			if (thread == null) {
				thread = new SendSwitchGroupThread(mod.Network);
			}
			lock (thread._modules) {
				if (!thread._modules.Contains(mod)) {
					thread._modules.Add(mod);
				}
			}
		}

		public static void KickThread(PWNetwork netw) {
			PWThread thread = GetThread(typeof(SendSwitchGroupThread), netw);
			if (thread != null) {
				thread.Kick();
			}
		}

		public static int ModulesToSendCount(PWNetwork netw) {
			SendSwitchGroupThread thread = GetThread(typeof(SendSwitchGroupThread), netw) as SendSwitchGroupThread;
			if (thread == null) {
				return 0;
			}
			lock (thread._modules) {
				return thread._modules.Count;
			}
		}

		public SendSwitchGroupThread(PWNetwork netw)
			: base(netw) {
		}

		protected override bool _subthread() {
			lock (_modules) {
				foreach (PWModule mod in _modules.FindAll(m => m.Online)) {
					mod.SendBroadcastGroups = false;
					_modules.Remove(mod);
				}
			}
			return true;
		}
	}
}
