using Valnelix.Dal;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that asks its coordinator (NC) until it answers, every 5 seconds.
	/// </summary>
	public class WaitForNCOnlineThread : NetworkThreadClass {

		public static void StartThread(PWNetwork netw) {
			if (GetThread(typeof(WaitForNCOnlineThread), netw) == null) {
				new WaitForNCOnlineThread(netw);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(WaitForNCOnlineThread), netw) != null;
		}

		public static bool IsAnyRunning {
			get { return IsAnyRunning(typeof(WaitForNCOnlineThread)); }
		}

		public WaitForNCOnlineThread(PWNetwork netw)
			: base(netw) {
			_interval = 5000;
		}

		protected override bool _subthread() {
			PWModule nc = _network.NC;
			if (nc.Id == 0) {
				nc = ScanPortsThread.FindNC(_network);
			}
			// Ends when the NC answered.
			return !(nc != null && nc.Id > 0 && QueryNodeThread.QueryNodeDirect(nc, 3, 0));
		}
	}
}
