using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that asks its modules for their info in turn, so that relay state,
	/// log address and firmware stay fresh; preferred appliances (those on screen) go first.
	/// </summary>
	internal class NodeInfoThread : NetworkThreadClass {

		private static List<PWAppliance> _preferedAppliances = new List<PWAppliance>();

		private List<PWModule> _queue = new List<PWModule>();
		private bool _withSEDs;

		public static void StartThread(PWNetwork netw, bool restart) {
			StartThread(netw, restart, true);
		}

		/// <summary>Starts the thread of the network; restart stops a running one first.</summary>
		public static void StartThread(PWNetwork netw, bool restart, bool withSEDs) {
			if (restart) {
				StopThread(netw);
			}
			if (GetThread(typeof(NodeInfoThread), netw) == null) {
				new NodeInfoThread(netw, withSEDs);
			}
		}

		public static void StopThread(PWNetwork netw) {
			StopThread(typeof(NodeInfoThread), netw);
		}

		public static void SetPreferedAppliances(IList<PWAppliance> appliances) {
			lock (_preferedAppliances) {
				_preferedAppliances.Clear();
				_preferedAppliances.AddRange(appliances);
			}
		}

		public NodeInfoThread(PWNetwork netw, bool withSEDs)
			: base(netw) {
			_withSEDs = withSEDs;
			_interval = Constant.NODE_INFO_REFRESH_INTERVAL_PER_NODE_SECONDS * 1000;
		}

		protected override bool _subthread() {
			if (_network.IsUpdatingFirmware) {
				return true;
			}
			if (_queue.Count == 0) {
				lock (_preferedAppliances) {
					foreach (PWAppliance appl in _preferedAppliances) {
						if (appl.Module != null && appl.Module.Network != null && appl.Module.Network.Id == _network.Id) {
							_queue.Add(appl.Module);
						}
					}
				}
				foreach (PWModule m in _network.Modules) {
					if (!_queue.Contains(m)) {
						_queue.Add(m);
					}
				}
			}
			while (_queue.Count > 0) {
				PWModule mod = _queue[0];
				_queue.RemoveAt(0);
				if (mod.IsDeleted || (mod.IsSED && (!_withSEDs || !mod.Alive))) {
					continue;
				}
				QueryNodeThread.QueryNodeInfoDirect(mod, 3, 0);
				break;
			}
			return true;
		}
	}
}
