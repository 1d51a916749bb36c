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
	/// Direct queries of one module, waited for by the calling thread: ping, module info, clock.
	/// The answers go into the module's record.
	/// </summary>
	internal static class QueryNodeThread {

		/// <summary>Pings the module; true when it answered within the seconds, in retries+1 tries.</summary>
		public static bool QueryNodeDirect(PWModule mod, int seconds, int retries) {
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			return iomod != null && QueryNodeDirect(mod, iomod, seconds, retries);
		}

		public static bool QueryNodeDirect(PWModule mod, PWModuleInterface iomod, int seconds, int retries) {
			for (int i = 0; i <= retries; i++) {
				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.PING, mod);
				try {
					cmd.ApiHandle = iomod.SendPingRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High);
				} catch (Exception) {
					return false;
				}
				if (cmd.Wait(seconds * 1000) && cmd.IsSuccess) {
					PWIO.UpdateModule(mod, DateTime.Now);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Pings a module that isn't stored through the network's stick: a member of the network
		/// answers, and is then stored as a module of the network, as one that joined.
		/// </summary>
		public static bool QueryNetworkMemberDirect(PWNetwork netw, string mac, int seconds, int retries) {
			PWNetworkInterface ionetw = PWIO.GetInterface(netw);
			if (ionetw == null) {
				return false;
			}
			PWModule mod = PWIO.GetModule(PWBin.HexStringToUInt64(mac));
			PWModuleInterface iomod = ionetw.AddModuleByMacId(mod.MACId);
			if (!QueryNodeDirect(mod, iomod, seconds, retries)) {
				return false;
			}
			PWIO.AddModule(netw, iomod);
			return true;
		}

		public static bool QueryNodeInfoDirect(PWModule mod, int seconds, int retries) {
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			return iomod != null && QueryNodeInfoDirect(mod, iomod, seconds, retries);
		}

		/// <summary>Asks the module for its info (relay, log address, firmware, protocol) and stores it.</summary>
		public static bool QueryNodeInfoDirect(PWModule mod, PWModuleInterface iomod, int seconds, int retries) {
			for (int i = 0; i <= retries; i++) {
				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.MODULE_INFO, mod);
				try {
					cmd.ApiHandle = iomod.SendModuleInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High);
				} catch (Exception) {
					return false;
				}
				if (cmd.Wait(seconds * 1000) && cmd.IsSuccess && cmd.Result is PWModuleInfoResult) {
					PWModuleInfoResult info = (PWModuleInfoResult)cmd.Result;
					mod.LastInfoDate = DateTime.Now;
					PWIO.UpdateModule(mod, DateTime.Now);
					mod.RelayClosed = !info.RelayOpen;
					// A module that joined before its type was known gets it from its info.
					if (mod.Type == PWModule.TYPE_UNKNOWN && info.ModuleType != PWModuleType.Unknown) {
						mod.Type = (int)info.ModuleType;
					}
					// The flash address of the current log record: 32 bytes per log address from
					// the start of the log area.
					if (info.Flash >= Constant.MIN_LOG_FLASH) {
						mod.LogAddress = (int)((info.Flash - Constant.MIN_LOG_FLASH) >> 5);
					}
					if (info.Timestamp.HasValue) {
						mod.FirmwareVersion = info.Timestamp.Value;
					}
					if (info.Version != null) {
						mod.ProtocolVersion = string.Format("{0}.{1}", info.Version.CommandGroupMajor, info.Version.CommandGroupMinor);
					}
					mod.Store();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the module's clock and sets it when it is more than a minute off; then its schedule
		/// is sent again.
		/// </summary>
		public static void CheckClockAndSchedule(PWModule mod, PWModuleInterface iomod, int seconds, int retries) {
			PWNRInterface nr = iomod == null ? null : iomod.Specialized as PWNRInterface;
			if (nr == null) {
				return;
			}
			for (int i = 0; i <= retries; i++) {
				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.CLOCK, mod);
				cmd.ApiHandle = nr.SendGetClockInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High);
				if (!cmd.Wait(seconds * 1000) || !cmd.IsSuccess || !(cmd.Result is PWClockInfoResult)) {
					continue;
				}
				DateTime clock = ((PWClockInfoResult)cmd.Result).ClockInfo.Value;
				if (Math.Abs(DateTime.Now.Subtract(clock).TotalMinutes) > 1) {
					ApiCommand set = new ApiCommand(ApiCommand.APICOMMAND.CLOCK, mod);
					set.ApiHandle = nr.SendSetYearMonthAndFlashAddressRequest(set, ApiCommand.ApiResultHandler, PWRequestPriority.High, new PWClockInfo(DateTime.Now), false);
					set.Wait(seconds * 1000);
				}
				SendScheduleThread.AddModule(mod);
				return;
			}
		}
	}
}
