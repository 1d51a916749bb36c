using System.Collections.Generic;

using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results.Flash;

namespace Valnelix.Core.Threads {
	internal partial class RetreiveModuleLogThread {

		/// <summary>
		/// Takes the log entries of a finished log request (power, sense or scan log) and stores
		/// them for the module of the request.
		/// </summary>
		private static void ProcessPowerLogCommandResult(ApiCommand cmd) {
			if (!cmd.IsSuccess || cmd.Result == null) {
				return;
			}
			List<PWLogDataFlashEntry> ldata = new List<PWLogDataFlashEntry>();
			if (cmd.Result is PWCircleLogDataResult) {
				foreach (PWLogDataFlashEntry e in ((PWCircleLogDataResult)cmd.Result).LogData) {
					ldata.Add(e);
				}
			} else if (cmd.Result is PWSenseLogDataResult) {
				foreach (PWLogDataFlashEntry e in ((PWSenseLogDataResult)cmd.Result).LogData) {
					ldata.Add(e);
				}
			} else if (cmd.Result is PWScanLogDataResult) {
				foreach (PWLogDataFlashEntry e in ((PWScanLogDataResult)cmd.Result).LogData) {
					ldata.Add(e);
				}
			}
			if (ldata.Count > 0) {
				ProcessModuleLogResult(cmd.Module, ldata);
			}
		}
	}
}
