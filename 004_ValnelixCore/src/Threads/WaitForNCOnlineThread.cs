using System;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that waits until the network's NC (Circle+) answers again, e.g.
	/// after the stick or the NC were reset; it gives up after five minutes.
	/// </summary>
	public class WaitForNCOnlineThread : NetworkThreadClass {

		private DateTime _end = DateTime.Now.AddMinutes(5);

		public static void StartThread(PWNetwork netw) {
			if (GetThread(typeof(WaitForNCOnlineThread), netw) == null) {
				new WaitForNCOnlineThread(netw);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(WaitForNCOnlineThread), netw) != null;
		}

		public static bool IsAnyRunning {
			get { return IsAnyThreadRunning(typeof(WaitForNCOnlineThread)); }
		}

		public WaitForNCOnlineThread(PWNetwork netw)
			: base(netw) {
			_interval = 5000;
		}

		protected override bool _subthread() {
			PWModule nc = _network.NC;
			if (nc.Id == 0 || !PWIO.GetInterface(_network).StackIsUp) {
				// The stick tells again whether its stack is up and which NC it has.
				PWIO.CheckStackStatus(_network);
				nc = ScanPortsThread.FindNC(_network);
			} else if (!nc.Online) {
				QueryNodeThread.QueryNodeDirect(nc, 5, 0);
			}
			return (nc == null || !nc.Online) && DateTime.Now < _end;
		}
	}
}
