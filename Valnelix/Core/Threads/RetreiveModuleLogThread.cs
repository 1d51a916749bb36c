/*
 * Fetches logged flash entries from one network's modules and turns them into module log entries.
 * Static members keep one such thread per network through the base-class helpers, and the
 * SED-awake event moves a woken module to the front of its network's queue. Each _subthread pass
 * picks one eligible module, lists the addresses between LastCompleteAddress and LogAddress as
 * missing, and requests the first one. ProcessModuleLogResult converts a returned batch per module
 * type, removes its address from the missing list and moves LastCompleteAddress forward.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results.Flash;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Debug;

namespace Valnelix.Core.Threads {
	internal partial class RetreiveModuleLogThread : NetworkThreadClass {

		/// <summary>
		/// Set by the first CreateThread call, so the static awake handler is subscribed only once
		/// for all networks.
		/// </summary>
		private static bool _awakeHandlerSet = false;

		private PWModule _module;

		public static RetreiveModuleLogThread CreateThread(PWNetwork netw) {
			if (!_awakeHandlerSet) {
				PWIO.onSEDAwake += new PWIO.SEDAwakeHandler(PWIO_onSEDAwake);
				_awakeHandlerSet = true;
			}
			RetreiveModuleLogThread thread = GetThread(typeof(RetreiveModuleLogThread), netw) as RetreiveModuleLogThread;
			if (thread == null) {
				thread = new RetreiveModuleLogThread(netw);
			}
			return thread;
		}

		public static bool IsRunning(PWNetwork netw) {
			return (GetThread(typeof(RetreiveModuleLogThread), netw) != null);
		}

		public static void StopThread(PWNetwork netw) {
			StopThread(typeof(RetreiveModuleLogThread), netw);
		}

		public static void PauseThread(PWNetwork netw) {
			PauseThread(typeof(RetreiveModuleLogThread), netw);
		}

		public static void ResumeThread(PWNetwork netw) {
			ResumeThread(typeof(RetreiveModuleLogThread), netw);
		}

		public static void StopThreads() {
			StopThreads(typeof(RetreiveModuleLogThread));
		}

		private static void PWIO_onSEDAwake(PWModule mod, PWWakeupReason reason) {
			InsertModule(mod);
		}

		/// <summary>
		/// Inserting at index 0 makes the module the next one picked. If its network has no running
		/// thread, the call does nothing.
		/// </summary>
		public static void InsertModule(PWModule mod) {
			RetreiveModuleLogThread thread = GetThread(typeof(RetreiveModuleLogThread), mod.Network) as RetreiveModuleLogThread;
			if (thread != null) {
				lock (thread._modulesQueue) {
					thread._modulesQueue.Insert(0, mod);
				}
			}
		}

		/// <summary>
		/// Every access is locked because InsertModule can add to this queue from the awake event
		/// while the thread reads it.
		/// </summary>
		private List<PWModule> _modulesQueue = new List<PWModule>();

		/// <summary>
		/// Requests sent in the previous pass. The next pass cancels any that are still unfinished.
		/// </summary>
		private List<LogDataCommand> _pendingCmds = new List<LogDataCommand>();

		/// <summary>
		/// Maps "MAC-address" keys to the time of the last request, so an address is not asked for
		/// again within five minutes. The map is emptied once it holds more than 200 keys.
		/// </summary>
		private Dictionary<string, DateTime> _recentRequests = new Dictionary<string, DateTime>();

		public RetreiveModuleLogThread(PWNetwork netw)
			: base(netw) {
		}

		protected override bool _initThread() {
			_thread.Priority = ThreadPriority.BelowNormal;
			return true;
		}

		protected override bool _subthread() {
			if (_network.IsUpdatingFirmware) {
				return true;
			}

			PWModuleInterface iomod;

			// An empty queue is refilled with all of the network's modules. Each dequeued module
			// leaves the queue even when it turns out to be ineligible.
			lock (_modulesQueue) {
				if (_modulesQueue.Count == 0) {
					_modulesQueue.AddRange(_network.Modules);
				}

				while (true) {
					if (_modulesQueue.Count == 0) {
						return true;
					}

					_module = _modulesQueue[0];
					_modulesQueue.RemoveAt(0);

					_module.CleanupOldLogEntries(42);

					if (!(_module.IsLogging && _module.Alive)) {
						continue;
					}
					if (_module.HasPowerMeter && (_module.Appliance == null) && (_module.ParentModule == null)) {
						continue;
					}
					if (_module.ProtocolMajorVersionNumber != _network.MC.ProtocolMajorVersionNumber) {
						continue;
					}

					// ok!
					break;
				}
			}

			iomod = PWIO.GetInterface(_module);
			if (iomod == null) {
				return true;
			}

			// Out-of-order pointers (last complete below first seen, or past the current log
			// address) reset both pointers to 0 and clear the log, so the whole log is fetched
			// again.
			if (_module.LastCompleteAddress < _module.FirstSeenLogAddress || _module.LogAddress < _module.LastCompleteAddress) {
				_module.FirstSeenLogAddress = 0;
				_module.LastCompleteAddress = 0;
				_module.ClearLog();
				PWCore.dbgWrite("{0}:{1} LastCompleteAddress({2})>LogAddress({3}). Log cleared.", _module.Network.Name, _module.Name, _module.LastCompleteAddress, _module.LogAddress);
			}

			lock (_module.MissingLogAddresses) {
				if (_module.MissingLogAddresses.Count == 0) {
					if (DateTime.Now < _module.NextLogRequestDate) {
						return true;
					}

					// A module with no complete address yet also needs address 0. Example:
					// LastCompleteAddress 5 and LogAddress 8 add 6, 7 and 8.
					if (_module.LastCompleteAddress == 0) {
						_module.MissingLogAddresses.Add(0);
					}
					for (int x = _module.LastCompleteAddress + 1; x <= _module.LogAddress; x++) {
						_module.MissingLogAddresses.Add((ushort)x);
					}

					// The next full list is due two minutes after the next multiple of n minutes.
					// Example: n 15 at minute 37 gives d = 15 - 7 = 8, so the next request is at
					// minute 47.
					int n = _module.IsScan ? 20 : Math.Min(20, _module.GetLogInterval());
					int d = n - (DateTime.Now.Minute % n);

					_module.NextLogRequestDate = DateTime.Now.AddMinutes(d + 2);
					_module.LogRenewStartDate = _module.FirstSeenDate.Date;
				} else {
					// A log address below the first missing one means the list is stale, so it is
					// dropped and rebuilt on a later pass.
					if (_module.LogAddress < _module.MissingLogAddresses[0]) {
						_module.MissingLogAddresses.Clear();
					}
				}
			}

			while (_pendingCmds.Count > 0) {
				if (!_pendingCmds[0].IsFinished) {
					_pendingCmds[0].Cancel();
				}
				_pendingCmds.RemoveAt(0);
			}

			LogDataCommand cmd = null, lastCmd = null;

			// With a bound of 1, only the first missing address is requested per pass. FollowUp
			// would link consecutive commands if more were sent.
			for (int addtl = 0; addtl < 1; addtl++) {
				try {
					CheckPause(string.Format("{0}:RetreiveModuleLogThread", _module.Network.Name));

					ushort ix;

					lock (_module.MissingLogAddresses) {
						if (addtl >= _module.MissingLogAddresses.Count) {
							break;
						}

						ix = _module.MissingLogAddresses[addtl];
					}

					String hs = string.Format("{0}-{1}", _module.MACAddress, ix);
					DateTime dt;
					// An address requested under five minutes ago is skipped, so with the single
					// iteration this pass sends nothing.
					if (_recentRequests.TryGetValue(hs, out dt)) {
						if ((DateTime.Now.Subtract(dt)).TotalMinutes < 5) {
							continue;
						}
					}
					if (_recentRequests.Count > 200) {
						_recentRequests.Clear();
					}
					_recentRequests[hs] = DateTime.Now;

					cmd = RequestLogData(_module, iomod, ix);
					if (lastCmd != null) {
						lastCmd.FollowUp = cmd;
					}
					lastCmd = cmd;

					_pendingCmds.Add(cmd);
				} catch (Exception) {
					cmd = null;
					continue;
				}
			}


			if (cmd != null) {
				cmd.Wait(16000);
			}

			lock (_modulesQueue) {
				// A SED module with addresses still missing goes back to the front of the queue,
				// so the next pass serves it again.
				if (_module.IsSED && _module.MissingLogAddresses.Count > 0) {
					_modulesQueue.Remove(_module);
					_modulesQueue.Insert(0, _module);
				}
			}

			return true;
		}

		/// <summary>
		/// Builds a no-retry command for one log address and sends it through the module's
		/// specialised interface: power modules at Normal priority, Sense and Scan at Low. For
		/// other types no request is sent here.
		/// </summary>
		internal static LogDataCommand RequestLogData(PWModule mod, PWModuleInterface iomod, ushort ix) {
			LogDataCommand cmd = new LogDataCommand(mod, ix);
			cmd.Retries = 0;
			cmd.PostTimeHandler = new Commands.ApiCommand.ApiCommandHandler(ProcessPowerLogCommandResult);

			switch ((PWModuleType)mod.Type) {
				case PWModuleType.CirclePlus:
				case PWModuleType.Circle:
					// The kWh of the entries need the calibration of the meter, which is asked for once.
					if ((iomod.Specialized as PWNRInterface).Calibration == null) (iomod.Specialized as PWNRInterface).SendModuleCalibrationInfoRequest(mod, null, PWRequestPriority.Normal);
					cmd.ApiHandle = (iomod.Specialized as PWNRInterface).SendPowerMeterLogRequest(cmd, Core.Commands.ApiCommand.ApiResultHandler, PWRequestPriority.Normal, cmd.BlockNr);
					break;
				case PWModuleType.Sense:
					cmd.ApiHandle = (iomod.Specialized as PWSenseInterface).SendSenseLogRequest(cmd, Core.Commands.ApiCommand.ApiResultHandler, PWRequestPriority.Low, cmd.BlockNr);
					break;
				case PWModuleType.Scan:
					cmd.ApiHandle = (iomod.Specialized as PWScanInterface).SendScanLogRequest(cmd, Core.Commands.ApiCommand.ApiResultHandler, PWRequestPriority.Low, cmd.BlockNr);
					break;
				default:
					break;
			}
			return cmd;
		}

		/// <summary>
		/// The address is (FlashAddress - MIN_LOG_FLASH) &gt;&gt; 5, and the index is address * 4 +
		/// position. For example, an offset of 0x40 gives address 2, and its second entry (i = 1)
		/// gets index 9.
		/// </summary>
		private static void ProcessModuleLogResult(PWModule mod, List<PWLogDataFlashEntry> ldata) {
			List<PWModuleLog.LogEntry> list = new List<PWModuleLog.LogEntry>(ldata.Count);
			int logaddress = 0;
			bool allValid = true;
			for (int i = 0; (i < ldata.Count) && !PWProcess.IsTerminating; i++) {
				PWLogDataFlashEntry iole = ldata[i];
				logaddress = (int)((iole.FlashAddress - Constant.MIN_LOG_FLASH) >> 5);

				if (logaddress < mod.FirstSeenLogAddress) {
					continue;
				}

				PWModuleLog.LogEntry le = mod.CreateLogEntry();
				le.index = (logaddress << 2) + i;
				le.logDate = iole.YearMonthMinute.Value;
				switch ((PWModuleType)mod.Type) {
					case PWModuleType.CirclePlus:
					case PWModuleType.Circle:
						allValid = allValid && ProcessPowerLogResult(mod, iole as PWCircleLogDataFlashEntry, logaddress, le as PWPowerModuleLog.PowerLogEntry);
						break;
					case PWModuleType.Sense:
						allValid = allValid && ProcessSenseLogResult(mod, iole as PWSenseLogDataFlashEntry, logaddress, le as PWSensorModuleLog.SensorLogEntry);
						break;
					case PWModuleType.Scan:
						allValid = allValid && ProcessScanLogResult(mod, iole as PWScanLogDataFlashEntry, logaddress, le as PWSensorModuleLog.SensorLogEntry);
						break;
					default:
						continue;
				}
				list.Add(le);
			}
			if (mod.IsSED && PWSettings.TraceToWindow) {
				Tracing.Trace(mod.Network.Name, mod.Name, "{0}-{1}: LogResultHandler: {2} {3}", mod.Type, mod.RoomName, (object)logaddress, (object)allValid);
			}
			// After the loop, logaddress is that of the last entry, or 0 for an empty batch. The
			// batch counts as complete when all entries were valid or its address lies more than
			// one below LogAddress.
			mod.ProcessEntries(list, (ushort)logaddress, (allValid || (logaddress < mod.LogAddress - 1)));

			lock (mod.MissingLogAddresses) {
				mod.MissingLogAddresses.Remove((ushort)logaddress);
			}

			while ((mod.LastCompleteAddress < (logaddress - 1)) && !mod.MissingLogAddresses.Contains((ushort)(mod.LastCompleteAddress + 1))) {
				mod.LastCompleteAddress++;
			}
			// Example: with LastCompleteAddress 4, a result for address 6 sets it to 5 when valid,
			// or when invalid but below LogAddress. An invalid result for address 5 below
			// LogAddress also sets it to 5.
			if (allValid) {
				if ((logaddress == (mod.LastCompleteAddress + 2))) {
					mod.LastCompleteAddress = logaddress - 1;
				}
			} else {
				if (logaddress < mod.LogAddress) {
					if ((logaddress == (mod.LastCompleteAddress + 2))) {
						mod.LastCompleteAddress = logaddress - 1;
					} else if ((logaddress == (mod.LastCompleteAddress + 1))) {
						mod.LastCompleteAddress = logaddress;
					}
				}
			}

			mod.Store();
		}

		private static bool ProcessPowerLogResult(PWModule mod, PWCircleLogDataFlashEntry iole, int logaddress, PWPowerModuleLog.PowerLogEntry le) {
			try {


				bool valid = true;

				// Unless PreEswR07 is set or the stamp is before FW2EPOCH, the stamp moves back
				// one log interval. With a 60-minute interval, 10:00 becomes 09:00.
				le.logDate = iole.PreEswR07 || iole.YearMonthMinute.Value < Constant.VALNELIX_FW2EPOCH ? iole.YearMonthMinute.Value : iole.YearMonthMinute.Value.AddMinutes(-mod.GetLogInterval());

				// A suspect entry, or one dated over a day ahead, is invalid. At or past
				// LogAddress it is marked nonexisting; below LogAddress it is ignored.
				if (iole.SuspectedError || le.logDate.Subtract(DateTime.Now).TotalDays > 1) {
					valid = false;
					if (logaddress >= mod.LogAddress) {
						le.SetNonexisting();
					} else {
						le.SetIgnore();
					}
				} else {
					// An entry dated before LogRenewStartDate drops all missing addresses below
					// it, so older log is not fetched.
					if ((le.logDate > Constant.VALNELIX_FW2EPOCH) && (le.logDate < mod.LogRenewStartDate)) {
						foreach (ushort u in new List<ushort>(mod.MissingLogAddresses)) {
							if (u < logaddress) {
								mod.MissingLogAddresses.Remove(u);
							}
						}
					}

					// Energy is calculated over the interval in seconds and rounded to five
					// decimals. Unless the module logs both directions, producers get a negative
					// sign and others a positive one, and isProduction follows the sign.
					double d = Math.Round(iole.CalculateKWh((uint)(mod.GetLogInterval() * 60)), 5);

					if (!mod.LogsBidirectional) {
						if (mod.IsProducer) {
							d = -Math.Abs(d);
						} else {
							d = Math.Abs(d);
						}
					}

					le.usagekWh = d;
					le.isProduction = d < 0;

					le.valid = true;
				}
				return valid;
			} catch (Exception) {
				return false;
			}
		}

		private static bool ProcessScanLogResult(PWModule mod, PWScanLogDataFlashEntry iole, int logaddress, PWSensorModuleLog.SensorLogEntry le) {
			try {
				bool valid = true;

				// Scan and Sense entries are also invalid when their date was not synced. The date
				// checked here is the raw stamp set by ProcessModuleLogResult.
				if (iole.SuspectedError || iole.DateNotSynced || le.logDate.Subtract(DateTime.Now).TotalDays > 1) {
					valid = false;
					if (logaddress >= mod.LogAddress) {
						le.SetNonexisting();
					} else {
						le.SetIgnore();
					}
				} else {
					le.valueA = (int)iole.LoggedAction;
					le.valueB = iole.LightLevel;
					le.valid = true;
				}
				return valid;
			} catch (Exception) {
				return false;
			}
		}

		private static bool ProcessSenseLogResult(PWModule mod, PWSenseLogDataFlashEntry iole, int logaddress, PWSensorModuleLog.SensorLogEntry le) {
			try {
				bool valid = true;

				if (iole.SuspectedError || iole.DateNotSynced ||  le.logDate.Subtract(DateTime.Now).TotalDays > 1) {
					valid = false;
					if (logaddress >= mod.LogAddress) {
						le.SetNonexisting();
					} else {
						le.SetIgnore();
					}
				} else {
					le.valueA = iole.Temperature;
					le.valueB = iole.Humidity;
					le.valid = true;
				}
				return valid;
			} catch (Exception) {
				return false;
			}
		}
	}
}
