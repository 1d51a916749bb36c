using System;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that links the stick (MC) to the coordinator (NC) with the mac: it
	/// finds the NC's network among the public networks and claims it, with the existing key of an
	/// owned NC or the public key of a new one, every GET_OWNERSHIP_INTERVAL_SECONDS until the
	/// stack is up (at most ten times unless keepTrying).
	/// </summary>
	internal class GetOwnershipThread : NetworkThreadClass {

		private ulong _ncMac;
		private bool _existingKey;
		private bool _keepTrying;
		private int _tries;

		public static void StartThread(PWNetwork netw, string ncMac, bool existingKey, bool keepTrying) {
			if (GetThread(typeof(GetOwnershipThread), netw) == null) {
				new GetOwnershipThread(netw, ncMac, existingKey, keepTrying);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(GetOwnershipThread), netw) != null;
		}

		public GetOwnershipThread(PWNetwork netw, string ncMac, bool existingKey, bool keepTrying)
			: base(netw) {
			_ncMac = PWHexEncoding.HexStringToUInt64(ncMac);
			_existingKey = existingKey;
			_keepTrying = keepTrying;
			_interval = Constant.GET_OWNERSHIP_INTERVAL_SECONDS * 1000;
		}

		protected override bool _subthread() {
			PWNetworkInterface ionetw = PWIO.GetInterface(_network);
			if (ionetw == null || ionetw.StackIsUp) {
				return false;
			}
			if (!_keepTrying && ++_tries > 10) {
				return false;
			}
			ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.NETWORK_INFO, _network.MC);
			cmd.ApiHandle = ionetw.SendPublicNetworkInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High);
			PWPublicNetworkInfoResult networks = cmd.Wait(10000) && cmd.IsSuccess ? cmd.Result as PWPublicNetworkInfoResult : null;
			if (networks == null) {
				return true;
			}
			foreach (PWPublicNetworkInfo info in networks.NetworkInfo) {
				if (info.NCMacId != _ncMac) {
					continue;
				}
				ApiCommand claim = new ApiCommand(ApiCommand.APICOMMAND.OWNERSHIP, _network.MC);
				claim.ApiHandle = ionetw.SendNCOwnershipRequest(claim, ApiCommand.ApiResultHandler, PWRequestPriority.High, info, _existingKey ? PWOwnershipKey.Existing : PWOwnershipKey.Public);
				PWOwnershipResult result = claim.Wait(10000) && claim.IsSuccess ? claim.Result as PWOwnershipResult : null;
				if (result != null && result.Allowed && ionetw.StackIsUp) {
					PWCore.dbgWrite("GetOwnershipThread: {0} linked to NC {1}", _network.Name, PWHexEncoding.UInt64ToHexString(_ncMac));
					return false;
				}
			}
			return true;
		}
	}
}
