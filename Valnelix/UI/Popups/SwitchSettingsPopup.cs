using System.Collections.Generic;

using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Util;
using Cursor = System.Windows.Forms.Cursor;

namespace Valnelix.UI.Popups {
	/// <summary>
	/// Settings popup for switches
	/// </summary>
	public partial class SwitchSettingsPopup : ModuleSettingsPopup {

		#region Constructors

		/// <summary>
		/// Main constructor
		/// </summary>
		public SwitchSettingsPopup(List<PWModule> mods)
			: base(mods) {

			InitializeComponent();

			// Called after InitializeComponent so that every listed control has been set up before
			// it is registered for tabbing.
			TabOrder tabOrder = this.GetTabOrder();
			tabOrder.AddToTabOrder(new Control[] {
				tbType,
				tbName,
				tbFirmware,
				btEraseLog,
				tbNetwork,
				cbRoom,
				btRoom,
				cbSedMaintenanceInterval,
				cbSedMaintenanceDuration,
				btDefaults,
				btSave,
				btCancel
			});
		} //SwitchSettingsPopup

		#endregion Constructors
	} // end class
} // end namespace
