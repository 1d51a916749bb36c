/*
 * Shows a read-only settings popup for P1-style meter modules, with the module's type, name and
 * firmware and the meter's current and total usage and production. A static factory picks the
 * popup class by module type. The constructor subscribes to module info updates so the readings
 * refresh while the popup is open, and Exit removes that subscription. FillForm looks up the meter
 * record that RefreshInfo reads, so readings stay blank until FillForm has run.
 */
using System;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Forms;
using Valnelix.Images;

namespace Valnelix.UI.Popups {
	public partial class P1MeterSettingsPopup : SettingsPopup {
		protected PWModule _module;
		protected PWCustomMeter _meter;


		/// <summary>
		/// Returns null for any type other than 1001–1004 and 1009, so callers must check the
		/// result. The stored parent becomes the owner of dialogs opened later.
		/// </summary>
		public static SettingsPopup ShowSettings(Control parent, PWModule mod) {
			SettingsPopup popup;
			
			switch (mod.Type) {
				case 1001 /*P1METER*/:
				case 1002 /*P1MONITOR*/:
				case 1003 /*P1POWERSTICK*/:
					popup = new P1MeterSettingsPopup(mod);
					break;
				case 1004 /*KWHMETER*/:
					popup = new ModBusMeterSettingsPopup(mod);
					break;
				case 1009 /*COMBINED*/:
					popup = new CombinedMeterSettingsPopup(mod);
					break;
				default: return null;
			}
			popup._parent = parent;
			return popup;
		}

		public P1MeterSettingsPopup() {
			InitializeComponent();
		}


		public P1MeterSettingsPopup(PWModule mod) {
			DefaultButtonVisible = false;
			InitializeComponent();

			_module = mod;

			// In the designer, this returns before subscribing to the static event and loading
			// images.
			if (IsDesignerHosted) return;
			Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);

			lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

			GetTabOrder().AddToTabOrder(tbType, tbName, tbFirmware, tbUsage, tbProduction, tbTotalUsage, tbTotalProduction, btViewData, btDefaults, btSave, btCancel);
			btDefaults.Visible = false;
		}


		public override void EnableEventScript() {
			SetEventScript(_module);
		}


		/// <summary>
		/// The event fires for every module, so only the module shown here triggers a refresh.
		/// </summary>
		void Util_onModuleInfoUpdate(PWModule mod) {
			if (mod == _module) {
				RefreshInfo(mod);
			}
		}


		public override void Exit() {
			// A new delegate to the same method removes the earlier subscription; without it the
			// static event would keep calling this closed popup.
			Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
			base.Exit();
		}


		private void SetImage(PWModule mod) {
			lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);
		}


		protected override void FillForm() {
			base.FillForm();
			SetImage(_module);
			tbType.Text = _module.TypeNameTitle;
			tbName.Text = _module.Name;
			tbFirmware.Text = _module.FirmwareDate;

			_meter = PWCustomMeter.Find(_module);
			RefreshInfo(_module);
			// The click handler dereferences _meter, so the button stays disabled when no meter
			// was found.
			btViewData.Enabled = _meter != null;
		}


		protected override bool Save() {
			if (!base.Save()) return false;

			_module.Refresh();
			return true;
		}


		private void RefreshInfo(PWModule mod) {
			// Types 1002 and 1003 blank the live units and show totals in the translated m3 unit
			// instead of the designer's kWh.
			switch (mod.Type) {
				case 1001 /*P1METER*/:
					if (_meter == null) return;
					tbUsage.Value = _meter.CurrentUsage;
					tbProduction.Value = _meter.CurrentProduction;
					tbTotalUsage.Value = _meter.TotalUsage;
					tbTotalProduction.Value = _meter.TotalProduction;
					break;

				case 1002 /*P1MONITOR*/:
				case 1003 /*P1POWERSTICK*/:
					if (_meter == null) return;
					tbUsage.Value = _meter.CurrentUsage;
					tbProduction.Value = _meter.CurrentProduction;
					tbTotalUsage.Value = _meter.TotalUsage;
					tbTotalProduction.Value = _meter.TotalProduction;
					lbUsageUnit.Text = lbProductionUnit.Text = "";
					lbTotalUsageUnit.Text = lbTotalProductionUnit.Text = _T("{m3}");
					break;
			}
		}

		private void btViewData_Click(object sender, EventArgs e) {
			var text = _meter.LastTelegram;
			var ht = new HelpTextPopup(_module.Name, text);
			ht.PopupLocation = this.PointToScreen(new System.Drawing.Point(0, 0));
			ht.PlainText = true;
			ht.ShowDialog(_parent);
		}
	}
}
