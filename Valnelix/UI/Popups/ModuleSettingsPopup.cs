using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.Util;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of one or more modules: type, name, firmware and network (read only), the room,
	/// the erasing of the module's log and, for battery devices (SEDs), the maintenance wake-up.
	/// The popups of the module kinds derive from it and add their own settings in
	/// pnModuleSettingsMain.
	/// </summary>
	public class ModuleSettingsPopup : SettingsPopup
	{
		private System.ComponentModel.IContainer components = null;

		protected List<PWModule> _modules;

		protected PWPanel pnModule;
		protected PWPanel pnModules;
		protected PWPanel pnModuleSettingsMain;
		protected PWPanel pnWakeUp;
		protected PWTextBox tbType;
		protected PWTextBox tbName;
		protected PWTextBox tbFirmware;
		protected PWTextBox tbNetwork;
		protected PWComboBox cbRoom;
		protected PWComboBox cbSedMaintenanceInterval;
		protected PWComboBox cbSedMaintenanceDuration;
		protected PWStatusImage imSedMaintenanceDuration;
		protected PWTextButton btEraseLog;
		protected PWImageControl btRoom;
		protected Label label1;
		protected Label label2;
		protected Label label3;
		protected Label label4;
		protected Label label5;
		protected Label label6;
		protected Label label7;
		protected Label lbRoomDate;

		/// <summary>
		/// The popup of the modules' kind, taken from the first module; null without modules.
		/// </summary>
		public static SettingsPopup ShowSettings(Control parent, List<PWModule> mods)
		{
			if(mods == null || mods.Count == 0)
				return null;
			// The popup kind comes from the first module only, so a mixed list opens the first
			// module's kind for all of them.
			PWModule mod = mods[0];
			if(mod.IsScan)
				return new ScanSettingsPopup(mods);
			if(mod.IsSwitch)
				return new SwitchSettingsPopup(mods);
			// Modules that are neither scan nor switch nor SED get the circle popup; only SEDs
			// fall through to this base popup.
			if(!mod.IsSED)
				return new CircleSettingsPopup(mods);
			return new ModuleSettingsPopup(mods);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			this.pnModule = new PWPanel();
			this.pnModules = new PWPanel();
			this.pnModuleSettingsMain = new PWPanel();
			this.pnWakeUp = new PWPanel();
			this.tbType = new PWTextBox();
			this.tbName = new PWTextBox();
			this.tbFirmware = new PWTextBox();
			this.tbNetwork = new PWTextBox();
			this.cbRoom = new PWComboBox();
			this.cbSedMaintenanceInterval = new PWComboBox();
			this.cbSedMaintenanceDuration = new PWComboBox();
			this.imSedMaintenanceDuration = new PWStatusImage();
			this.btEraseLog = new PWTextButton();
			this.btRoom = new PWImageControl();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.label5 = new Label();
			this.label6 = new Label();
			this.label7 = new Label();
			this.lbRoomDate = new Label();
			this.pnModule.SuspendLayout();
			this.pnWakeUp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();
			this.pnSettingsMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnModule
			// 
			this.pnModule.Controls.Add(this.label1);
			this.pnModule.Controls.Add(this.tbType);
			this.pnModule.Controls.Add(this.label2);
			this.pnModule.Controls.Add(this.tbName);
			this.pnModule.Controls.Add(this.label3);
			this.pnModule.Controls.Add(this.tbFirmware);
			this.pnModule.Controls.Add(this.btEraseLog);
			this.pnModule.Controls.Add(this.label4);
			this.pnModule.Controls.Add(this.tbNetwork);
			this.pnModule.Controls.Add(this.label5);
			this.pnModule.Controls.Add(this.lbRoomDate);
			this.pnModule.Controls.Add(this.cbRoom);
			this.pnModule.Controls.Add(this.btRoom);
			this.pnModule.Dock = DockStyle.Top;
			this.pnModule.Location = new System.Drawing.Point(0, 0);
			this.pnModule.Name = "pnModule";
			this.pnModule.Size = new System.Drawing.Size(381, 116);
			this.pnModule.TabIndex = 0;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 4);
			this.label1.Name = "label1";
			this.label1.Text = "{Type}";
			this.tbType.Location = new System.Drawing.Point(9, 19);
			this.tbType.Name = "tbType";
			this.tbType.ReadOnly = true;
			this.tbType.Size = new System.Drawing.Size(100, 21);
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(119, 4);
			this.label2.Name = "label2";
			this.label2.Text = "{Name}";
			this.tbName.Location = new System.Drawing.Point(121, 19);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(252, 21);
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 39);
			this.label3.Name = "label3";
			this.label3.Text = "{Firmware}";
			this.tbFirmware.Location = new System.Drawing.Point(9, 54);
			this.tbFirmware.Name = "tbFirmware";
			this.tbFirmware.ReadOnly = true;
			this.tbFirmware.Size = new System.Drawing.Size(100, 21);
			this.btEraseLog.Location = new System.Drawing.Point(121, 54);
			this.btEraseLog.Name = "btEraseLog";
			this.btEraseLog.Title = "{Erase log}";
			this.btEraseLog.Click += new EventHandler(this.btEraseLog_Click);
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 74);
			this.label4.Name = "label4";
			this.label4.Text = "{Network}";
			this.tbNetwork.Location = new System.Drawing.Point(9, 89);
			this.tbNetwork.Name = "tbNetwork";
			this.tbNetwork.ReadOnly = true;
			this.tbNetwork.Size = new System.Drawing.Size(100, 21);
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(119, 74);
			this.label5.Name = "label5";
			this.label5.Text = "{Room}";
			this.lbRoomDate.AutoSize = true;
			this.lbRoomDate.Location = new System.Drawing.Point(231, 74);
			this.lbRoomDate.Name = "lbRoomDate";
			this.cbRoom.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbRoom.Location = new System.Drawing.Point(121, 89);
			this.cbRoom.Name = "cbRoom";
			this.cbRoom.Size = new System.Drawing.Size(225, 21);
			this.btRoom.Image = Images.room;
			this.btRoom.ImageInflation = 0;
			this.btRoom.ImageOnControl = ImageLayout.Stretch;
			this.btRoom.Location = new System.Drawing.Point(351, 88);
			this.btRoom.Name = "btRoom";
			this.btRoom.Size = new System.Drawing.Size(22, 22);
			this.btRoom.Click += new EventHandler(this.btRoom_Click);
			// 
			// pnModules
			// 
			this.pnModules.Dock = DockStyle.Top;
			this.pnModules.Location = new System.Drawing.Point(0, 116);
			this.pnModules.Name = "pnModules";
			this.pnModules.Size = new System.Drawing.Size(381, 10);
			this.pnModules.TabIndex = 1;
			// 
			// pnModuleSettingsMain
			// 
			this.pnModuleSettingsMain.Dock = DockStyle.Top;
			this.pnModuleSettingsMain.Location = new System.Drawing.Point(0, 126);
			this.pnModuleSettingsMain.Name = "pnModuleSettingsMain";
			this.pnModuleSettingsMain.Size = new System.Drawing.Size(381, 2);
			this.pnModuleSettingsMain.TabIndex = 2;
			// 
			// pnWakeUp
			// 
			this.pnWakeUp.Controls.Add(this.label6);
			this.pnWakeUp.Controls.Add(this.label7);
			this.pnWakeUp.Controls.Add(this.cbSedMaintenanceInterval);
			this.pnWakeUp.Controls.Add(this.cbSedMaintenanceDuration);
			this.pnWakeUp.Controls.Add(this.imSedMaintenanceDuration);
			this.pnWakeUp.Dock = DockStyle.Top;
			this.pnWakeUp.Location = new System.Drawing.Point(0, 128);
			this.pnWakeUp.Name = "pnWakeUp";
			this.pnWakeUp.Size = new System.Drawing.Size(381, 46);
			this.pnWakeUp.TabIndex = 3;
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 4);
			this.label6.Name = "label6";
			this.label6.Text = "{Maintenance interval}";
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(189, 4);
			this.label7.Name = "label7";
			this.label7.Text = "{Maintenance duration}";
			this.cbSedMaintenanceInterval.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbSedMaintenanceInterval.Location = new System.Drawing.Point(9, 19);
			this.cbSedMaintenanceInterval.Name = "cbSedMaintenanceInterval";
			this.cbSedMaintenanceInterval.Size = new System.Drawing.Size(170, 21);
			this.cbSedMaintenanceInterval.SelectedIndexChanged += new EventHandler(this.cbSedMaintenance_SelectedIndexChanged);
			this.cbSedMaintenanceDuration.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbSedMaintenanceDuration.Location = new System.Drawing.Point(192, 19);
			this.cbSedMaintenanceDuration.Name = "cbSedMaintenanceDuration";
			this.cbSedMaintenanceDuration.Size = new System.Drawing.Size(154, 21);
			this.cbSedMaintenanceDuration.SelectedIndexChanged += new EventHandler(this.cbSedMaintenance_SelectedIndexChanged);
			this.imSedMaintenanceDuration.Location = new System.Drawing.Point(351, 22);
			this.imSedMaintenanceDuration.Name = "imSedMaintenanceDuration";
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Controls.Add(this.pnWakeUp);
			this.pnSettingsMain.Controls.Add(this.pnModuleSettingsMain);
			this.pnSettingsMain.Controls.Add(this.pnModules);
			this.pnSettingsMain.Controls.Add(this.pnModule);
			// 
			// ModuleSettingsPopup
			// 
			this.Name = "ModuleSettingsPopup";
			this.Text = "{Module settings}";
			this._lbTitle.Text = "{Module settings}";
			this.pnModule.ResumeLayout(false);
			this.pnModule.PerformLayout();
			this.pnWakeUp.ResumeLayout(false);
			this.pnWakeUp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.imSedMaintenanceDuration)).EndInit();
			this.pnSettingsMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public ModuleSettingsPopup(List<PWModule> mods)
		{
			InitializeComponent();
			_modules = mods;

			// Intervals in minutes, durations in seconds.
			List<PWItem> intervals = new List<PWItem>();
			// Durations under an hour are shown in minutes, the others in hours: 30 gives "30
			// minutes", 120 gives "2 hours", 1440 gives "24 hours". Every value from 60 up is a
			// multiple of 60, so m / 60 drops no remainder.
			foreach(int m in new int[] { 10, 30, 60, 120, 240, 480, 720, 1440 })
				intervals.Add(new PWItem(m, _F(m < 60 ? "{{0} minutes}" : "{{0} hours}", m < 60 ? m : m / 60)));
			cbSedMaintenanceInterval.Data = intervals;
			List<PWItem> durations = new List<PWItem>();
			foreach(int s in new int[] { 5, 10, 20, 30, 60, 120 })
				durations.Add(new PWItem(s, _F("{{0} seconds}", s)));
			cbSedMaintenanceDuration.Data = durations;

			GetTabOrder().AddToTabOrder(tbType, tbName, tbFirmware, btEraseLog, tbNetwork, cbRoom, btRoom,
				cbSedMaintenanceInterval, cbSedMaintenanceDuration, btDefaults, btSave, btCancel);
		}

		protected override void FillForm()
		{
			base.FillForm();
			PWModule mod = _modules[0];
			// With several modules, the event script, name and firmware stay empty and the name
			// cannot be edited. Type, network and room come from the first module.
			bool single = _modules.Count == 1;
			if(single)
				SetEventScript(mod);

			tbType.Text = mod.TypeNameTitle;
			tbName.Text = single ? mod.Name : "";
			tbName.Enabled = single;
			tbFirmware.Text = single ? mod.FirmwareDate : "";
			tbNetwork.Text = mod.Network == null ? "" : mod.Network.Name;

			List<PWItem> rooms = new List<PWItem>();
			// The null item stands for "no room"; choosing it makes Save clear the room of every
			// module.
			rooms.Add(new PWItem(null, _T("{- none -}")));
			foreach(PWRoom r in PWRoom.List)
				rooms.Add(new PWItem(r, r.Name));
			cbRoom.Data = rooms;
			cbRoom.SelectedValue = mod.Room;
			// DateTime.MaxValue on RoomLinkDate means there is no link date, so nothing is shown.
			lbRoomDate.Text = mod.Room == null || mod.RoomLinkDate == DateTime.MaxValue ? "" : _F("{since {0}}", mod.RoomLinkDate.ToShortDateString());

			pnWakeUp.Visible = mod.IsSED;
			cbSedMaintenanceInterval.SelectedValue = mod.GetSedMaintenanceInterval().ToString();
			cbSedMaintenanceDuration.SelectedValue = mod.GetSedMaintenanceDuration().ToString();
			// This is set after the combos because their change handler marks the wake-up as
			// custom. It shows default only when both values are negative.
			imSedMaintenanceDuration.SetToDefault(mod.SedMaintenanceInterval < 0 && mod.SedMaintenanceDuration < 0);
		}

		protected override bool Save()
		{
			if(!base.Save())
				return false;
			// This is read once and applied to every module; it is null for "- none -".
			PWRoom room = cbRoom.SelectedValue as PWRoom;
			foreach(PWModule mod in _modules)
			{
				// The name is written only for a single module. A blank name keeps the old one.
				if(_modules.Count == 1 && tbName.Text.Trim().Length > 0)
					mod.Name = tbName.Text.Trim();
				mod.Room = room;
				if(mod.IsSED)
				{
					// When the setting is not marked custom, both values are stored as -1, meaning
					// default.
					bool custom = imSedMaintenanceDuration.IsCustom;
					mod.SedMaintenanceInterval = custom && cbSedMaintenanceInterval.SelectedValue is int ? (int)cbSedMaintenanceInterval.SelectedValue : -1;
					mod.SedMaintenanceDuration = custom && cbSedMaintenanceDuration.SelectedValue is int ? (int)cbSedMaintenanceDuration.SelectedValue : -1;
				}
				mod.Store();
			}
			return true;
		}

		/// <summary>
		/// The maintenance wake-up back to the defaults of the settings.
		/// </summary>
		protected override void SetToDefaults()
		{
			base.SetToDefaults();
			cbSedMaintenanceInterval.SelectedValue = PWModule.SedDefaultMaintenanceInterval.ToString();
			cbSedMaintenanceDuration.SelectedValue = PWModule.SedDefaultMaintenanceDuration.ToString();
			// This is reset after the combos, whose change handler has just marked the setting
			// custom.
			imSedMaintenanceDuration.SetToDefault(true);
		}

		private void cbSedMaintenance_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Any change, including one made from code, marks the wake-up as custom.
			imSedMaintenanceDuration.SetToDefault(false);
		}

		/// <summary>
		/// Erases the log buffers of the modules after the user agrees.
		/// </summary>
		private void btEraseLog_Click(object sender, EventArgs e)
		{
			if(PWMessageBox.Show(this, "{Erase the log of the module?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			foreach(PWModule mod in _modules)
				PWCore.EraseModuleLog(mod);
		}

		/// <summary>
		/// Opens the settings of the chosen room.
		/// </summary>
		private void btRoom_Click(object sender, EventArgs e)
		{
			PWRoom room = cbRoom.SelectedValue as PWRoom;
			if(room != null)
				ShowSettings(this, room);
		}
	}
}
