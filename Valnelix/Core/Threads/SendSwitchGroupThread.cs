using System.Collections.Generic;

using Valnelix.Dal;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network for the modules whose switch groups (broadcast groups) changed. The
	/// IO stack has no request that stores a group in a module; a group is switched by its
	/// broadcast when it is switched, so the thread marks the modules' groups as sent.
	/// </summary>
	internal class SendSwitchGroupThread : NetworkThreadClass {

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
			Valnelix.Util.PWThread thread = GetThread(typeof(SendSwitchGroupThread), netw);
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
				foreach (PWModule mod in _modules) {
					mod.SendBroadcastGroups = false;
				}
				_modules.Clear();
			}
			return true;
		}
	}
}
