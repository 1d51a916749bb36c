using System;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.Core.Threads {

	/// <summary>
	/// Direct switching of one module's relay, waited for by the calling thread.
	/// </summary>
	public static class SwitchAppliancesThread {

		/// <summary>Switches the relay; true when the module confirmed within the seconds, in retries+1 tries.</summary>
		public static bool SwitchNodeDirect(PWModule mod, bool on, int seconds, int retries) {
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			PWNRInterface nr = iomod == null ? null : iomod.Specialized as PWNRInterface;
			if (nr == null) {
				return false;
			}
			for (int i = 0; i <= retries; i++) {
				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_RELAY, mod);
				cmd.ApiHandle = nr.SendSetRelayPositionRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.High, !on);
				if (cmd.Wait(seconds * 1000) && cmd.IsSuccess) {
					mod.RelayClosed = on;
					mod.Store();
					return true;
				}
			}
			return false;
		}
	}
}
