using System;
using System.Collections.Generic;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Reads the node table of a network's coordinator (NC) and stores the modules in it as modules
	/// of the network; all modules found go into AllFoundModules.
	/// </summary>
	internal class InventoryScanThread : NetworkThreadClass {

		private static List<PWModule> _found = new List<PWModule>();

		public static void ClearFoundModules() {
			lock (_found) {
				_found.Clear();
			}
		}

		public static IEnumerable<PWModule> AllFoundModules {
			get {
				lock (_found) {
					// A copy, so callers can enumerate it while scans keep adding to the shared
					// list.
					return new List<PWModule>(_found);
				}
			}
		}

		public static void StartThread(PWNetwork netw) {
			if (GetThread(typeof(InventoryScanThread), netw) == null) {
				new InventoryScanThread(netw);
			}
		}

		public static bool IsThreadRunning(PWNetwork netw) {
			return GetThread(typeof(InventoryScanThread), netw) != null;
		}

		public static bool IsAnyRunning {
			get { return IsAnyRunning(typeof(InventoryScanThread)); }
		}

		public InventoryScanThread(PWNetwork netw)
			: base(netw) {
		}

		protected override bool _subthread() {
			AddFound(_network.MC);
			PWModule nc = _network.NC;
			// A coordinator with Id 0 gets no interface lookup, and the scan then ends with only
			// the MC recorded.
			PWModuleInterface iomod = nc.Id > 0 ? PWIO.GetInterface(nc) : null;
			PWNCInterface ncif = iomod == null ? null : iomod.Specialized as PWNCInterface;
			if (ncif == null) {
				return false;
			}
			AddFound(nc);
			ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.NODE_TABLE, nc);
			cmd.ApiHandle = ncif.SendPopulateModulesRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
			// Waits at most 60 s. On timeout or failure the table is null, and only MC and NC are
			// recorded for this pass.
			PWPopulateCommandResult table = cmd.Wait(60000) && cmd.IsSuccess ? cmd.Result as PWPopulateCommandResult : null;
			if (table != null) {
				foreach (ulong mac in table.ModuleTable.Values) {
					// These two values are skipped and never looked up as modules.
					if (mac == 0 || mac == ulong.MaxValue) {
						continue;
					}
					PWModule mod = PWIO.GetModule(mac);
					// AddFound drops modules with Id 0, so a module seen for the first time is
					// stored first.
					if (mod.Id == 0) {
						mod.FirstSeenDate = DateTime.Now;
						mod.Store();
					}
					// Only modules outside this network are added to it; modules already in it are
					// left alone.
					if (mod.Network == null || mod.Network.Id != _network.Id) {
						_network.AddModule(mod);
					}
					AddFound(mod);
				}
			}
			// One pass only.
			return false;
		}

		private static void AddFound(PWModule mod) {
			lock (_found) {
				if (mod.Id > 0 && !_found.Contains(mod)) {
					_found.Add(mod);
				}
			}
		}
	}
}
