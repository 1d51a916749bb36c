using System;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO.Network;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Switching of modules, waited for by the calling thread.
	/// </summary>
	internal static class SwitchAppliancesThread {

		/// <summary>Switches the relay of the module; true when the module confirmed it.</summary>
		public static bool SwitchNodeDirect(PWModule mod, bool on, int seconds, int retries) {
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			PWNRInterface nr = iomod == null ? null : iomod.Specialized as PWNRInterface;
			if (nr == null) {
				return false;
			}
			for (int i = 0; i <= retries; i++) {
				SwitchCommand cmd = new SwitchCommand(mod, on);
				cmd.ApiHandle = nr.SendSetRelayPositionRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, !on);
				if (cmd.Wait(seconds * 1000) && cmd.IsSuccess) {
					mod.RelayClosed = on;
					PWIO.UpdateModule(mod, DateTime.Now);
					return true;
				}
			}
			return false;
		}
	}
}
