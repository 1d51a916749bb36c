using System;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Links the stick (MC) to the network of the NC again, e.g. after the MC was reset: asks the
	/// stick for the networks it hears and claims the one of the NC with the existing (or the
	/// public) key. Without retry it gives up after three tries, with retry after five minutes.
	/// </summary>
	public class GetOwnershipThread : NetworkThreadClass {

		private string _ncMac;
		private bool _existingKey;
		private bool _retry;
		private int _tries;
		private DateTime _end = DateTime.Now.AddMinutes(5);

		public static void StartThread(PWNetwork netw, string ncMac, bool existingKey, bool retry) {
			if (GetThread(typeof(GetOwnershipThread), netw) == null) {
				new GetOwnershipThread(netw, ncMac, existingKey, retry);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(GetOwnershipThread), netw) != null;
		}

		public GetOwnershipThread(PWNetwork netw, string ncMac, bool existingKey, bool retry)
			: base(netw) {
			_ncMac = ncMac;
			_existingKey = existingKey;
			_retry = retry;
			_interval = 5000;
		}

		protected override bool _subthread() {
			if (_ncMac == null || _network.MC == null) {
				return false;
			}
			PWNetworkInterface ionetw = PWIO.GetInterface(_network);
			if (ionetw != null && ClaimNetwork(ionetw)) {
				return false;
			}
			_tries++;
			return _retry ? DateTime.Now < _end : _tries < 3;
		}

		private bool ClaimNetwork(PWNetworkInterface ionetw) {
			ApiCommand info = new ApiCommand(ApiCommand.APICOMMAND.NETWORK_INFO, _network.MC);
			info.ApiHandle = ionetw.SendPublicNetworkInfoRequest(info, ApiCommand.ApiResultHandler, PWRequestPriority.High);
			if (!info.Wait(20000) || !info.IsSuccess || !(info.Result is PWPublicNetworkInfoResult)) {
				return false;
			}
			ulong nc = PWModule.GetByAddress(_ncMac).MACId;
			foreach (PWPublicNetworkInfo pni in ((PWPublicNetworkInfoResult)info.Result).NetworkInfo) {
				if (pni.NCMacId != nc) {
					continue;
				}
				ApiCommand own = new ApiCommand(ApiCommand.APICOMMAND.NETWORK_INFO, _network.MC);
				own.ApiHandle = ionetw.SendNCOwnershipRequest(own, ApiCommand.ApiResultHandler, PWRequestPriority.High, pni, _existingKey ? PWOwnershipKey.Existing : PWOwnershipKey.Public);
				PWOwnershipResult result = own.Wait(20000) && own.IsSuccess ? own.Result as PWOwnershipResult : null;
				return result != null && result.Allowed;
			}
			return false;
		}
	}
}
