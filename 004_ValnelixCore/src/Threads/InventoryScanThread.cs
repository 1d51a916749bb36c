using System;
using System.Collections.Generic;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One pass per network: reads the NC's node table, stores each node as a module of the
	/// network and asks it for its info. The MC, the NC and the nodes found are collected in
	/// AllFoundModules (over all networks, until ClearFoundModules).
	/// </summary>
	public class InventoryScanThread : NetworkThreadClass {

		private static List<PWModule> _found = new List<PWModule>();

		public static void StartThread(PWNetwork netw) {
			if (GetThread(typeof(InventoryScanThread), netw) == null) {
				new InventoryScanThread(netw);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(InventoryScanThread), netw) != null;
		}

		public static bool IsAnyRunning {
			get { return IsAnyThreadRunning(typeof(InventoryScanThread)); }
		}

		public static List<PWModule> AllFoundModules {
			get {
				lock (_found) {
					return new List<PWModule>(_found);
				}
			}
		}

		public static void ClearFoundModules() {
			lock (_found) {
				_found.Clear();
			}
		}

		public InventoryScanThread(PWNetwork netw)
			: base(netw) {
		}

		private static void AddFound(PWModule mod) {
			lock (_found) {
				if (!_found.Contains(mod)) {
					_found.Add(mod);
				}
			}
		}

		protected override bool _subthread() {
			PWNetworkInterface ionetw = PWIO.GetInterface(_network);
			PWNCInterface nc = ionetw == null || ionetw.NCModule == null ? null : ionetw.NCModule.Specialized as PWNCInterface;
			AddFound(_network.MC);
			if (nc == null) {
				return false;
			}
			AddFound(_network.NC);
			ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.NETWORK_INFO, _network.NC);
			cmd.ApiHandle = nc.SendPopulateModulesRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High);
			if (!cmd.Wait(60000) || !cmd.IsSuccess || !(cmd.Result is PWPopulateCommandResult)) {
				return false;
			}
			foreach (ulong mac in ((PWPopulateCommandResult)cmd.Result).ModuleTable.Values) {
				if (_stopThread) {
					break;
				}
				PWModule mod = PWIO.GetModule(mac);
				PWModuleInterface iomod = ionetw.GetModuleByMacId(mac) ?? ionetw.AddModuleByMacId(mac);
				if (iomod.ModuleInfo == null) {
					ApiCommand info = new ApiCommand(ApiCommand.APICOMMAND.MODULE_INFO, mod);
					info.ApiHandle = iomod.SendModuleInfoRequest(info, ApiCommand.ApiResultHandler, PWRequestPriority.High);
					info.Wait(10000);
				}
				if (mod.Id == 0 && iomod.ModuleInfo != null) {
					mod.Type = (int)iomod.ModuleType;
				}
				mod.Store();
				if (mod.Network == null || mod.Network.Id != _network.Id) {
					_network.AddModule(mod);
				}
				if (iomod.ModuleInfo != null) {
					QueryNodeThread.QueryNodeInfoDirect(mod, iomod, 10, 0);
					PWIO.UpdateModule(mod, DateTime.Now);
				}
				AddFound(mod);
			}
			return false;
		}
	}
}
