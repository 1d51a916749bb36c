/*
 * Edits a schedule's name and disabled flag, and lists the appliances assigned to it. The
 * constructor stores the schedule and builds the list columns. FillForm copies the schedule into
 * the controls and captures its assigned-appliance list, which both the list filter and Save use
 * afterwards. Save validates the name, runs the base save, writes the fields back, stores and
 * refreshes the schedule, then sends schedules to the captured appliances and starts the
 * schedule's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Valnelix.Util;
using Valnelix.UI.Tools;
using Valnelix.UI.Special;
using Valnelix.Core.Threads;
using Valnelix.Core;

namespace Valnelix.UI.Popups
{
	public class ScheduleSettingsPopup : SettingsPopup
	{
		private IContainer components;
		private PWTextBox tbName;
		private Label lbImage;
		private Label label1;
		private PWCheckBox ckDisabled;
		private PWObjectListView lvAppliances;

		private PWSchedule _schedule = null;
		private List<PWAppliance> _assignedAppliances = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.tbName = new PWTextBox();
			this.lbImage = new Label();
			this.label1 = new Label();
			this.ckDisabled = new PWCheckBox();
			this.lvAppliances = new PWObjectListView();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			this.SuspendLayout();
			this.pnSettingsMain.Controls.Add(this.lvAppliances);
			this.pnSettingsMain.Controls.Add(this.ckDisabled);
			this.pnSettingsMain.Controls.Add(this.label1);
			this.pnSettingsMain.Controls.Add(this.tbName);
			this.pnSettingsMain.Controls.Add(this.lbImage);
			this.pnSettingsMain.Size = new System.Drawing.Size(382, 208);
			this.pnMain.Size = new System.Drawing.Size(382, 339);
			this._lbTitle.Size = new System.Drawing.Size(172, 19);
			this._lbTitle.Text = "{Schedule settings}";
			this.bbBottom.Location = new System.Drawing.Point(2, 366);
			this.tbName.Location = new System.Drawing.Point(81, 41);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(158, 21);
			this.tbName.TabIndex = 26;
			this.lbImage.BorderStyle = BorderStyle.FixedSingle;
			this.lbImage.Image = Images.icon_48_appliance;
			this.lbImage.Location = new System.Drawing.Point(9, 11);
			this.lbImage.Name = "lbImage";
			this.lbImage.Size = new System.Drawing.Size(50, 50);
			this.lbImage.TabIndex = 27;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(78, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 31;
			this.label1.Text = "{Name}";
			this.ckDisabled.AutoSize = true;
			this.ckDisabled.Location = new System.Drawing.Point(256, 45);
			this.ckDisabled.Name = "ckDisabled";
			this.ckDisabled.Size = new System.Drawing.Size(76, 17);
			this.ckDisabled.TabIndex = 32;
			this.ckDisabled.Text = "{Disabled}";
			this.ckDisabled.UseVisualStyleBackColor = true;
			this.ckDisabled.CheckedChanged += new System.EventHandler(this.ckDisabled_CheckedChanged);
			this.lvAppliances.AllowColumnReorder = true;
			this.lvAppliances.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvAppliances.Location = new System.Drawing.Point(9, 81);
			this.lvAppliances.Name = "lvAppliances";
			this.lvAppliances.NotSelectable = false;
			this.lvAppliances.ObjectType = null;
			this.lvAppliances.ReadOnlyPopups = false;
			this.lvAppliances.ReversedOrder = false;
			this.lvAppliances.Size = new System.Drawing.Size(364, 121);
			this.lvAppliances.SortColumn = 0;
			this.lvAppliances.TabIndex = 33;
			this.lvAppliances.UseCompatibleStateImageBehavior = false;
			this.lvAppliances.View = System.Windows.Forms.View.Details;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(386, 378);
			this.DefaultButtonVisible = true;
			this.Name = "ScheduleSettingsPopup";
			this.Text = "{Schedule settings}";
			this.pnSettingsMain.ResumeLayout(false);
			this.pnSettingsMain.PerformLayout();
			this.pnMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public ScheduleSettingsPopup(PWSchedule sched)
		{
			_schedule = sched;

			InitializeComponent();

			this.lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
			this.lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			this.lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);

			this.lvAppliances.Columns.Add("name", _T("{Appliance}"), 100, HorizontalAlignment.Left);
			this.lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left);
			this.lvAppliances.Columns.Add("assignedby", _T("{Assigned by}"), 100, HorizontalAlignment.Left);
			this.lvAppliances.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left);
			this.lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right);
			this.lvAppliances.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left);
			// The network column is only added when multiple networks are enabled.
			if(PWApplication.F_MultipleNetworks)
			{
				this.lvAppliances.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left);
			}

			this.lvAppliances.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);

			GetTabOrder().AddToTabOrder(tbName, ckDisabled, lvAppliances, btDefaults, btSave, btCancel);
		}

		public override void EnableEventScript()
		{
			SetEventScript(_schedule);
		}

		public override void Exit()
		{
			// Detaching with a new delegate works because delegates to the same method on the same
			// instance compare equal.
			this.lvAppliances.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);

			base.Exit();
		}

		private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
		{
			// Shows a row only if its object is in the list captured by FillForm; the list is null
			// until then. Objects that are not appliances become null and only match a null entry.
			return _assignedAppliances.Contains(obj as PWAppliance);
		}

		private void RefreshIcon()
		{
			// A checked Disabled box shows the icon in the Off state; otherwise the state is
			// Unknown.
			this.lbImage.ImageKey = Valnelix.Images.Util.MakeStatusIcon(this.lbImage.ImageList, _schedule.ImageName, ckDisabled.Checked ? PWEnum.SwitchState.Off : PWEnum.SwitchState.Unknown, false);
		}

		protected override void FillForm()
		{
			tbName.Text = _schedule.Name;
			this.ckDisabled.Checked = _schedule.Disabled;

			this.RefreshIcon();

			_assignedAppliances = _schedule.AssignedAppliances;
			this.lvAppliances.LoadAppliances(_assignedAppliances);
		}

		private void ckDisabled_CheckedChanged(object sender, EventArgs e)
		{
			this.RefreshIcon();
		}

		protected override bool Save()
		{
			// The name is checked before base.Save, so nothing is written when it fails.
			if(!Util.CheckScheduleName(_schedule.Id, this.tbName.Text))
			{
				return false;
			}

			if(!base.Save())
			{
				return false;
			}

			_schedule.Name = tbName.Text;
			_schedule.Disabled = this.ckDisabled.Checked;
			_schedule.Store();

			_schedule.Refresh();

			// Sends to the appliance list captured in FillForm, not a list re-read after storing.
			SendScheduleThread.SendSchedules(_assignedAppliances);
			PWCore.StartScheduleThread(_schedule);

			return true;
		}
	}
}
