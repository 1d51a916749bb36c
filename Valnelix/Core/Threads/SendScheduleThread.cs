using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// One thread per network that puts the relays of its modules in the state of their schedule.
	/// The IO stack has no request that stores a schedule in a module, so the thread applies the
	/// value of the current quarter hour itself (0 is off, any other value on) when a module is
	/// added and whenever the value changes.
	/// </summary>
	public class SendScheduleThread : NetworkThreadClass {

		private List<PWModule> _modules = new List<PWModule>();
		private Dictionary<int, int> _applied = new Dictionary<int, int>();

		public static void AddModule(PWModule mod) {
			if (mod == null || mod.Network == null) {
				return;
			}
			mod.SendSchedule = true;
			SendScheduleThread thread = GetThread(typeof(SendScheduleThread), mod.Network) as SendScheduleThread;
			if (thread == null) {
				thread = new SendScheduleThread(mod.Network);
			}
			lock (thread._modules) {
				if (!thread._modules.Contains(mod)) {
					thread._modules.Add(mod);
				}
			}
		}

		public static bool AddModuleAndSend(PWModule mod) {
			if (mod == null || mod.Network == null) {
				return false;
			}
			AddModule(mod);
			GetThread(typeof(SendScheduleThread), mod.Network).Kick();
			return true;
		}

		/// <summary>The schedules of the appliances' modules are sent.</summary>
		public static bool SendSchedules(IList<PWAppliance> appls) {
			bool ok = true;
			foreach (PWAppliance appl in appls) {
				ok &= AddModuleAndSend(appl.Module);
			}
			return ok;
		}

		/// <summary>True while schedules of the network wait to be sent.</summary>
		public static bool IsRunning(PWNetwork netw) {
			SendScheduleThread thread = GetThread(typeof(SendScheduleThread), netw) as SendScheduleThread;
			if (thread == null) {
				return false;
			}
			lock (thread._modules) {
				return thread._modules.Exists(m => m.SendSchedule);
			}
		}

		public SendScheduleThread(PWNetwork netw)
			: base(netw) {
			_interval = 60 * 1000;
		}

		/// <summary>The schedule value (watt) of the module for the quarter hour; null without schedule.</summary>
		internal static int? CurrentValue(PWModule mod, DateTime now) {
			PWAppliance appl = mod.Appliance;
			PWSchedule sched = appl == null ? null : appl.ActiveSchedule.Schedule;
			if (sched == null || sched.Disabled) {
				return null;
			}
			// The values start on Monday 00:00 (Day_0 is Monday, as PteSchedule writes them).
			return sched.ScheduleValues[(((int)now.DayOfWeek + 6) % 7 * 24 + now.Hour) * 4 + now.Minute / 15];
		}

		protected override bool _subthread() {
			List<PWModule> modules;
			lock (_modules) {
				modules = new List<PWModule>(_modules);
			}
			foreach (PWModule mod in modules) {
				if (_stopThread) {
					break;
				}
				int? value = CurrentValue(mod, DateTime.Now);
				int last;
				if (value == null || (!mod.SendSchedule && _applied.TryGetValue(mod.Id, out last) && last == value.Value)) {
					mod.SendSchedule = false;
					continue;
				}
				if (mod.Appliance.DoNotSwitchOff && value.Value == 0) {
					mod.SendSchedule = false;
					continue;
				}
				if (PWCore.SwitchAppliance(mod.Appliance, value.Value != 0)) {
					_applied[mod.Id] = value.Value;
					mod.SendSchedule = false;
				} else {
					mod.SendScheduleFailedCount = mod.SendScheduleFailedCount + 1;
				}
			}
			return true;
		}
	}
}
