/*
 * Lets the user view and change the settings of one appliance, or of several at once, and stores
 * the changes. Prepare builds the type and room choices and the columns of whichever list the mode
 * uses. FillForm copies the stored values into the controls and is run again after every save
 * attempt and after the module dialog closes. Save writes back only the controls that hold a
 * definite value, and rewrites usage history when the type or the producer flag changes. The
 * list-view filter callbacks and the box change handlers all lead to UpdateInfo, which redraws the
 * usage fields and the status icon. A refresh timer polls usage, and Exit detaches the filters and
 * stops it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Settings dialog for one appliance or for several. Single mode edits the name, groups and
    /// module. Multi mode lists the appliances and shows a field as blank or Indeterminate where
    /// the values differ, and such fields are left unchanged on save.
    /// </summary>
    public class ApplianceSettingsPopup : SettingsPopup
    {
        /// <summary>
        /// The appliance whose values fill the controls first. In multi mode it is the first in the
        /// list, and any appliance that differs then blanks the field.
        /// </summary>
        private PWAppliance _appliance;
        /// <summary>
        /// Every appliance being edited. A count of exactly 1 selects single mode in Prepare,
        /// FillForm, Save, Cancel and EnableEventScript.
        /// </summary>
        private List<PWAppliance> _appliances = new List<PWAppliance>(1);
        /// <summary>
        /// Groups that the user deleted from the group list. Save removes every appliance in
        /// _appliances from each of them, and the list is not cleared afterwards.
        /// </summary>
        private List<PWGroup> _removedGroups = new List<PWGroup>(1);

        //========================================================================================

        public ApplianceSettingsPopup(PWAppliance appl)
        {
            _appliances.Add(appl);
            _appliance = appl;
            // Runs after both fields are set, because Prepare reads _appliances.Count and
            // _appliance.Module.
            Prepare();
        }

        public ApplianceSettingsPopup(List<PWAppliance> appls)
        {
            // The list is copied, so later changes to the caller's list do not affect the dialog.
            // An empty list fails at index 0.
            _appliances = new List<PWAppliance>(appls);
            _appliance = _appliances[0];
            // As in the single constructor, _appliance and _appliances must be set before Prepare
            // reads them.
            Prepare();
        }

        //========================================================================================

        private void Prepare()
        {
            // Creates the controls first, because every later step configures them.
            InitializeComponent();

            // The 48-pixel list supplies the large status icon that UpdateInfo draws into lbImage.
            lbImage.ImageList = Images.Util.GetImageList(48);

            // A new list is built so that the inserts and the Clear below do not change
            // PWAppliance.TypeIList itself.
            List<PWItem> typeList = new List<PWItem>(PWAppliance.TypeIList);
            // Each room becomes one entry, with the room object as its value and the room name as
            // its title.
            List<PWItem> roomList = new List<PWItem>(PWRoom.List.Count);
            foreach (PWRoom room in PWRoom.List)
                roomList.Add(new PWItem(room, room.Name));
            // Index 0 is "none", which has a null room value.
            roomList.Insert(0, new PWItem(null, _T("{- none -}")));

            if (_appliances.Count == 1)
            {
                lvGroups.LargeImageList = Images.Util.GetImageList(32);
                lvGroups.SmallImageList = Images.Util.GetImageList(20);
                // Four columns: group name, group type, and the number of appliances and of
                // modules.
                lvGroups.Columns.Add("name", _T("{Group}"), 150, HorizontalAlignment.Left, null);
                lvGroups.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
                lvGroups.Columns.Add("appliances", _T("{Appliances}"), 60, HorizontalAlignment.Right, null);
                lvGroups.Columns.Add("modules", _T("{Modules}"), 60, HorizontalAlignment.Right, null);

                // OnFilterObject decides which groups are listed. OnFilterOtherObject receives the
                // other objects and only uses them to refresh the fields.
                lvGroups.OnFilterOtherObject += new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterOtherObject);
                lvGroups.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterObject);
                // Properties and Delete are added here. lvGroups_OnMenuOpen then enables them
                // according to the selection and ReadOnly.
                lvGroups.SetContextMenu(PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Delete);
                lvGroups.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvGroups_OnMenuOpen);
                lvGroups.KeyUp += new KeyEventHandler(lvGroups_KeyUp);

                // Limit Central type change options
                if (_appliance.Module != null && _appliance.Module.Type >= 1000)
                {
                    // A module type of 1000 or above restricts the combo to the types listed
                    // below, in place of the full list.
                    typeList.Clear();
                    IDictionary<string, PWType> _types = PWAppliance.TypeList;

                    // For example, type 1002 offers only pwcentralwater and 1003 only
                    // pwcentralgas. Any other type of 1000 or above offers submeter and pwcentral.
                    switch (_appliance.Module.Type)
                    {
                        case 1002:
                            PWType type;
                            // If a key is missing from PWAppliance.TypeList, a plain item with
                            // that key and a translated title is added so the type can still be
                            // selected.
                            if (_types.TryGetValue("pwcentralwater", out type))
                                typeList.Add(type);
                            else
                                typeList.Add(new PWItem("pwcentralwater", _T("{pwcentralwater}")));
                            break;

                        case 1003:
                            PWType gas;
                            if (_types.TryGetValue("pwcentralgas", out gas))
                                typeList.Add(gas);
                            else
                                typeList.Add(new PWItem("pwcentralgas", _T("{pwcentralgas}")));
                            break;

                        default:
                            PWType sub;
                            if (_types.TryGetValue("submeter", out sub))
                                typeList.Add(sub);
                            else
                                typeList.Add(new PWItem("submeter", _T("{submeter}")));
                            // The sub variable is reused for the second lookup.
                            if (_types.TryGetValue("pwcentral", out sub))
                                typeList.Add(sub);
                            else
                                typeList.Add(new PWItem("pwcentral", _T("{pwcentral}")));
                            break;
                    }
                }
            }
            else
            {
                // Blank entries at index 0 mean "mixed values, leave unchanged". The blank room is
                // inserted ahead of "none", so "none" becomes index 1.
                typeList.Insert(0, new PWType(null, " ", "appliance"));
                roomList.Insert(0, new PWItem(null, _T("{ }")));

                // The production column is added only when a current tariff with the production
                // bit exists.
                bool hasTotals = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.Normal | PWEnum.LogDataType.Produced).Id > 0;

                // The multi-mode list shows one row per appliance, with usage, contact and room
                // columns.
                lvAppliances.LargeImageList = Images.Util.GetImageList(32);
                lvAppliances.SmallImageList = Images.Util.GetImageList(20);
                lvAppliances.Columns.Add("name", _T("{Apparaat}"), 150, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
                if (hasTotals)
                    lvAppliances.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right, null);
                lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
                lvAppliances.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left, null);
                // The network column appears only when multiple networks are enabled.
                if (PWApplication.F_MultipleNetworks)
                    lvAppliances.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left, null);

                // Only the appliance-list filter is attached in this mode. The group-list handlers
                // stay unattached because the group list is hidden.
                lvAppliances.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);
            }
            // Both combos show each item's Title and return its DataValue, as set in
            // InitializeComponent.
            cbType.Data = typeList;
            cbRoom.Data = roomList;

            // Controls are listed in the order that focus should follow.
            TabOrder tabOrder = GetTabOrder();
            tabOrder.AddToTabOrder(new Control[] {
                tbName,
                cbType,
                tbModule,
                btModule,
                tbUsage,
                tbSchedule,
                btSchedule,
                cbRoom,
                btRoom,
                ckNotInNetwork,
                ckSkipInTotals,
                ckDoNotSwitchOff,
                ckDoRespondBroadcasts,
                ckProducesEnergy,
                tbTotalUsage,
                btResetTotal,
                lvAppliances,
                lvGroups,
                btDefaults,
                btSave,
                btCancel });
        }

        /// <summary>
        /// Handles keys released in the group list. Delete marks the selected groups for removal,
        /// and Alt+Enter opens the settings of a group.
        /// </summary>
        private void lvGroups_KeyUp(object sender, KeyEventArgs e)
        {
            // Any exception from reading the selection, removing items or opening the dialog is
            // swallowed, and the key is still marked as handled.
            try
            {
                // The selection is read before the key is checked, so both cases use the same
                // snapshot.
                IList<PWGroup> groups = lvGroups.GetSelectedGroups();

                // KeyData includes the modifier keys, so Alt+Enter matches only that exact
                // combination, and Shift+Delete falls through to the default case.
                Keys key = e.KeyData;

                switch (key)
                {
                    case Keys.Delete:
                        if (!ReadOnly)
                        {
                            // Selected groups are remembered and hidden from the list. Nothing is
                            // removed from the groups until Save.
                            _removedGroups.AddRange(groups);
                            foreach (PWGroup group in groups)
                                lvGroups.RemoveItem(null, group);
                            // Refreshes the shown fields after the group rows are removed.
                            UpdateInfo();
                        }
                        break;
                    case Keys.Alt | Keys.Enter:
                        // Only the first selected group is opened.
                        foreach (PWGroup group in groups)
                        {
                            ShowSettings(this, group);
                            break;
                        }
                        break;
                    // Other keys return early so they stay unhandled, while handled keys reach
                    // e.Handled below.
                    default:
                        return;
                }
            }
            catch { }

            e.Handled = true;
        }

        /// <summary>
        /// Sets the menu title. Items are enabled only when a row is selected, and ReadOnly limits
        /// them to Properties.
        /// </summary>
        private void lvGroups_OnMenuOpen(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e)
        {
            PWMenu.SetTitle(lvGroups, "{Group}");

            if (lvGroups.SelectedItems.Count > 0)
            {
                if (!ReadOnly)
                    PWMenu.EnableItems(lvGroups, PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Delete);
                else
                    PWMenu.EnableItems(lvGroups, PWMenu.ContextMenuItem.Properties);
            }
        }

        /// <summary>
        /// Undoes the event wiring from Prepare before the base class closes the dialog.
        /// </summary>
        public override void Exit()
        {
            // Handlers are detached before the timer stops so that late refreshes no longer reach
            // this dialog.
            lvGroups.OnFilterOtherObject -= new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterOtherObject);
            lvGroups.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterObject);
            lvAppliances.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);
            tmRefresh.Stop();
            // The base Exit runs last, after this dialog's own handlers and timer are shut down.
            base.Exit();
        }

        //========================================================================================

        private void UpdateInfo()
        {
            // Usage is summed over every edited appliance, so multi mode shows combined figures.
            double currentUsage = 0, totUsage = 0;

            // Defaults to 1. Any appliance with a different tariff type wins, and the last one
            // found decides the units.
            int tariffType = 1;
            foreach (PWAppliance appliance in _appliances)
            {
                currentUsage += appliance.CurrentUsage;
                totUsage += appliance.TotalUsage;

                if (appliance.TariffType != 1)
                    tariffType = appliance.TariffType;
            }

            // Only the Checked state negates the values. Unchecked and Indeterminate show usage as
            // stored. For example, a producer reporting -1500 shows 1500 under the Production
            // label.
            if (ckProducesEnergy.CheckState == CheckState.Checked)
            {
                lbUsage.Text = _T("{Production}");
                // Values are negated for producers, which report negative usage, so the read-only
                // boxes show positive numbers.
                tbUsage.Value = -currentUsage;
                lbTotalUsage.Text = _T("{Total production}");
                tbTotalUsage.Value = -totUsage;
            }
            else
            {
                lbUsage.Text = _T("{Usage}");
                tbUsage.Value = currentUsage;
                lbTotalUsage.Text = _T("{Total usage}");
                tbTotalUsage.Value = totUsage;
            }

            // The W unit for current usage is shown only for tariff type 1. Any other type leaves
            // the current unit blank and shows totals in m3.
            lbUnit.Text = _T(tariffType == 1 ? "{W}" : string.Empty);
            lbTotalUnit.Text = _T(tariffType == 1 ? "{kWh}" : "{m3}");

            // The value is null when nothing is selected or when the blank multi-edit entry is
            // selected, and in both cases the generic "zz_misc" icon is shown.
            if (cbType.SelectedValue == null)
                lbImage.ImageKey = Images.Util.MakeIcon(lbImage.ImageList, "zz_misc");
            else
            {
                // The stored image is kept while the type is unchanged. A new type uses the type
                // key as its image name.
                string imageName = _appliance.Type == cbType.SelectedValue.ToString() ? _appliance.ImageName : cbType.SelectedValue.ToString();
                // The state is Ignored when not-in-network is checked. Otherwise it is the
                // module's switch status, or Unknown when there is no module. Only _appliance is
                // used, even in multi mode.
                PWEnum.SwitchState state = ckNotInNetwork.Checked ? PWEnum.SwitchState.Ignored : _appliance.Module != null ? _appliance.SwitchStatus : PWEnum.SwitchState.Unknown;

                // The do-not-switch-off box is also passed, so the icon can reflect it.
                lbImage.ImageKey = Images.Util.MakeStatusIcon(lbImage.ImageList, imageName, state, ckDoNotSwitchOff.Checked);
            }

            // Skipping totals is not offered for types whose key starts with "pwcentral".
            ckSkipInTotals.Enabled = !ReadOnly && (cbType.SelectedValue == null || !cbType.SelectedValue.ToString().StartsWith("pwcentral"));
        }

        /// <summary>
        /// Used as the list filter and as a refresh hook: a matching appliance updates the info,
        /// and a change to the active schedule updates the schedule field.
        /// </summary>
        private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            // Any change to one of the edited appliances redraws the usage fields and the icon.
            if (obj is PWAppliance && _appliances.Contains(obj as PWAppliance))
            {
                UpdateInfo();
                return true;
            }

            // The schedule is matched by comparing it with the first appliance's active schedule
            // object.
            if (obj is PWSchedule && obj == _appliance.ActiveSchedule.Schedule)
            {
                btSchedule.Enabled = _appliance.ActiveSchedule.Id > 0;
                tbSchedule.Text = _appliance.ActiveSchedule.Id > 0 ? _appliance.ActiveSchedule.Schedule.Name : string.Empty;
                return true;
            }

            // Other objects are neither listed nor used for a refresh.
            return false;
        }

        /// <summary>
        /// Filter for the single-mode group list.
        /// </summary>
        private bool lvGroups_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            // Shows the appliance's groups without the ones marked for removal.
            return _appliance.Groups.Contains(obj as PWGroup) && !_removedGroups.Contains(obj as PWGroup);
        }

        private bool lvGroups_OnFilterOtherObject(PWObjectListView lv, PWClassObject obj)
        {
            // Other objects are passed on only to refresh the info and schedule fields. The return
            // is always false, so they are never listed.
            lvAppliances_OnFilterObject(null, obj);

            return false;
        }

        /// <summary>
        /// Copies the stored settings into the controls. It is called through the base class, again
        /// in Save's finally block, and after the module dialog closes, so it must be safe to run
        /// repeatedly. The order is: seed from _appliance, disable options by checking every
        /// appliance, fill the mode-specific fields, run UpdateInfo, then set the final button
        /// states and start the timer.
        /// </summary>
        protected override void FillForm()
        {
            //----------------------------------------------------------------------------------

            cbRoom.SelectedValue = _appliance.Room;
            // This value is overwritten after UpdateInfo below.
            btRoom.Enabled = !ReadOnly && _appliance.Room != null;
            cbType.SelectedValue = _appliance.Type;

            ckDoNotSwitchOff.Checked = _appliance.DoNotSwitchOff;
            // The relay option can be edited only when there is no module or the module has a
            // relay.
            ckDoNotSwitchOff.Enabled = !ReadOnly && (_appliance.Module == null || _appliance.Module.HasRelay);
            ckDoRespondBroadcasts.Enabled = !ReadOnly && ckDoNotSwitchOff.Checked;
            // This is assigned after ckDoNotSwitchOff, because that box's CheckedChanged handler
            // overwrites this box's checked and enabled state.
            ckDoRespondBroadcasts.Checked = _appliance.DoRespondToBroadcasts;
            ckNotInNetwork.Checked = _appliance.NotInNetwork;
            ckProducesEnergy.Checked = _appliance.IsProducer;
            ckSkipInTotals.Checked = _appliance.SkipInTotals;
            tbSchedule.Text = _appliance.ActiveSchedule.Id > 0 ? _appliance.ActiveSchedule.Schedule.Name : string.Empty;
            btSchedule.Enabled = _appliance.ActiveSchedule.Id > 0;

            // This loop also runs in single mode, where it checks the one appliance.
            foreach (PWAppliance appliance in _appliances)
            {
                // The schedule button stays enabled only when every appliance has a module with a
                // clock.
                if (appliance.Module == null || !appliance.Module.HasClock)
                    btSchedule.Enabled = false;

                if (appliance.Module != null)
                {
                    // Relay options are off if any module lacks a relay, or if its type is above
                    // 1000 and not 1009.
                    if (!appliance.Module.HasRelay || appliance.Module.Type > 1000 && appliance.Module.Type != PWModule.TYPE_COMBIMETER)
                        ckDoNotSwitchOff.Enabled = ckDoRespondBroadcasts.Enabled = false;
                }
            }

            //----------------------------------------------------------------------------------

            if (_appliances.Count == 1)
            {
                // The name can be edited only in single mode.
                tbName.Text = _appliance.Name;
                tbName.Enabled = !ReadOnly;

                if (_appliance.Module != null)
                {
                    // Type 1009 keeps the reset button but locks the producer box, while other
                    // types above 1000 lock the reset button.
                    if (_appliance.Module.Type == PWModule.TYPE_COMBIMETER)
                        ckProducesEnergy.Enabled = false;
                    else if (_appliance.Module.Type > 1000)
                        btResetTotal.Enabled = false;

                    tbModule.Text = _appliance.Module.Name;
                    btModule.Enabled = true;
                    ImageList imageList = Images.Util.GetImageList(20);
                    // Util.GetModuleImage returns the key of the module's icon within the 20-pixel
                    // list.
                    btModule.Image = imageList.Images[Util.GetModuleImage(_appliance.Module, imageList)];

                    // The producer box does not apply to bidirectional loggers, so it is shown as
                    // Indeterminate and locked. For a Valnelix ZigBee module this needs
                    // F_Bidirectional.
                    if (_appliance.Module.LogsBidirectional && (!_appliance.Module.IsValnelixZigBee || PWApplication.F_Bidirectional))
                    {
                        ckProducesEnergy.Enabled = false;
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;
                        ckProducesEnergy.Text = _T("{Bidirectional}");
                    }
                }
                else
                {
                    // With no module the producer box is locked and Indeterminate, so Save treats
                    // it as Indeterminate and leaves the producer flag unchanged.
                    ckProducesEnergy.Enabled = false;
                    tbModule.Text = string.Empty;
                    btModule.Enabled = false;
                    ckProducesEnergy.CheckState = CheckState.Indeterminate;
                }

                // UpdateInfo, called below, later replaces these values and labels based on the
                // producer box.
                tbUsage.Value = Math.Abs(_appliance.CurrentUsage);
                lbUsage.Text = _appliance.CurrentUsage < 0 ? _T("{Production}") : _T("{Usage}");
                tbTotalUsage.Value = Math.Abs(_appliance.TotalUsage);
                lbTotalUsage.Text = _appliance.TotalUsage < 0 ? _T("{Total production}") : _T("{Total usage}");

                //----------------------------------------------------------------------------------

                lvGroups.Enabled = true;

                // Asks for fresh power data so the usage fields fill in without waiting for the
                // timer.
                PWCore.QueryPowerInfo(_appliance.Module, 0);

                // Both lists sit at the same position in the layout, and only the one for the
                // current mode is shown.
                lvAppliances.Visible = false;
                lvGroups.Visible = true;
                // Sending the active schedule through the forwarding filter fills tbSchedule and
                // btSchedule from it.
                lvGroups_OnFilterOtherObject(null, _appliance.ActiveSchedule.Schedule);
                // The group filter then hides any groups already marked for removal.
                lvGroups.LoadGroups(_appliance.Groups);
            }
            else
            {
                lvGroups.Visible = false;
                lvAppliances.Visible = true;
                lvAppliances.LoadAppliances(_appliances);
                // In multi mode the list only shows the appliances and cannot be used to select
                // them.
                lvAppliances.NotSelectable = true;

                tbName.Text = string.Empty;
                tbName.Enabled = false;

                lvGroups.ClearItems();
                lvGroups.Enabled = false;

                tbModule.Text = string.Empty;
                btModule.Enabled = false;

                // Each appliance is compared with the controls as seeded from _appliance, so a
                // single difference is enough to switch a field to mixed.
                foreach (PWAppliance appliance in _appliances)
                {
                    // Any mismatch drops the combo box to the blank entry at index 0, which means
                    // mixed.
                    if (cbType.SelectedValue != null && cbType.SelectedValue.ToString() != appliance.Type)
                        cbType.SelectedIndex = 0;

                    // Rooms are compared by reference. Index 0 is the blank entry that means
                    // mixed, not the "none" entry.
                    if (cbRoom.SelectedValue != null && cbRoom.SelectedValue != appliance.Room)
                        cbRoom.SelectedIndex = 0;

                    // A standard CheckBox reports Checked as true while Indeterminate. For
                    // example, with values false, true, false, the second appliance sets
                    // Indeterminate, and the third appliance differs from true and sets
                    // Indeterminate again, so the box stays mixed.
                    if (ckDoNotSwitchOff.Checked != appliance.DoNotSwitchOff)
                        ckDoNotSwitchOff.CheckState = CheckState.Indeterminate;

                    if (ckDoRespondBroadcasts.Checked != appliance.DoRespondToBroadcasts)
                        ckDoRespondBroadcasts.CheckState = CheckState.Indeterminate;

                    if (ckNotInNetwork.Checked != appliance.NotInNetwork)
                        ckNotInNetwork.CheckState = CheckState.Indeterminate;

                    if (ckProducesEnergy.Checked != appliance.IsProducer)
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;

                    if (ckSkipInTotals.Checked != appliance.SkipInTotals)
                        ckSkipInTotals.CheckState = CheckState.Indeterminate;

                    // A schedule name that differs from any appliance's clears the text, and that
                    // cleared text then disables the button below.
                    if (tbSchedule.Text != (appliance.ActiveSchedule.Id > 0 ? appliance.ActiveSchedule.Schedule.Name : string.Empty))
                        tbSchedule.Text = string.Empty;
                }
            }

            // Runs once every control holds its final value, because it reads the type, producer
            // and switch boxes.
            UpdateInfo();

            // Both the blank entry and the "none" entry have a null value, so either one disables
            // the room button.
            btRoom.Enabled = cbRoom.SelectedValue != null;
            // Recomputed after the loop, so a schedule name cleared by a mismatch disables the
            // button.
            btSchedule.Enabled = tbSchedule.Text != string.Empty;

            // Only the low byte is compared, so the producer bit does not count. Only the first
            // appliance is checked.
            if ((_appliances[0].TariffType & 255) != 1)
                ckProducesEnergy.Enabled = false;

            // One second per appliance, kept between 5 and 60 seconds. For example, 3 appliances
            // give 5000 ms, 20 give 20000 ms, and 100 give 60000 ms.
            tmRefresh.Interval = Math.Max(5000, Math.Min(60000, _appliances.Count * 1000));
            // The timer starts only after the form has been filled, and each tick polls every
            // edited appliance.
            tmRefresh.Start();

            tbName.Focus();
        }

        /// <summary>
        /// In single mode the event script is bound to the appliance; multi mode uses the base
        /// behaviour.
        /// </summary>
        public override void EnableEventScript()
        {
            if (_appliances.Count == 1)
                SetEventScript(_appliance);
            else
                base.EnableEventScript();
        }

        /// <summary>
        /// Always returns true, so cancelling never blocks the dialog from closing.
        /// </summary>
        protected override bool Cancel()
        {
            // Only a single appliance that was never stored (Id 0) is deleted on cancel.
            if (ReadOnly || _appliances.Count != 1)
                return true;

            if (_appliance.Id == 0)
                _appliance.Delete();

            return true;
        }

        /// <summary>
        /// Saves the dialog. The checks that can return false are the name check, base.Save, Cancel
        /// or closing in the history prompt, and a missing tariff day. Appliances handled earlier
        /// in the loop stay stored when a later one fails. The finally block refills the form in
        /// every case.
        /// </summary>
        protected override bool Save()
        {
            try
            {
                // The name is checked only in single mode, because multi mode never edits the
                // name.
                if (_appliances.Count == 1 && !Util.CheckApplianceName(_appliance.Id, tbName.Text))
                    return false;

                // The base save runs before any appliance is changed, so a failure there leaves
                // all appliances untouched.
                if (!base.Save())
                    return false;

                //----------------------------------------------------------------------------------

                if (_appliances.Count == 1)
                    _appliance.Name = tbName.Text.TrimEnd(new char[] { });

                // Holds the answer to the history prompt across loop iterations.
                DialogResult res = DialogResult.None;
                // The loop may force the producer box to Indeterminate for one appliance, so the
                // user's choice is saved here and restored at the start of each iteration.
                CheckState producerState = ckProducesEnergy.CheckState;
                foreach (PWAppliance tempAppliance in _appliances)
                {
                    PWAppliance appliance = tempAppliance;
                    ckProducesEnergy.CheckState = producerState;

                    PWModule module = appliance.Module;
                    // For a bidirectional logger that is not a Valnelix ZigBee module, the box is
                    // forced to Indeterminate. The box is restored for each appliance in the
                    // loop.
                    if (module != null && module.LogsBidirectional && !module.IsValnelixZigBee)
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;

                    // A disabled box counts as Indeterminate, so a locked producer box never
                    // changes the producer flag.
                    if (!ckProducesEnergy.Enabled)
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;

                    // History is rewritten when the producer box was set explicitly and differs,
                    // or when a type other than the blank multi-edit entry was picked and differs
                    // from the stored type.
                    if (ckProducesEnergy.CheckState != CheckState.Indeterminate && appliance.IsProducer != ckProducesEnergy.Checked || cbType.SelectedValue != null && appliance.Type != cbType.SelectedValue.ToString())
                    {
                        bool hasLog = false;
                        // Only appliances first seen more than one hour ago ask for confirmation;
                        // younger ones are rewritten from their first-seen date without a prompt.
                        if (DateTime.Now.Subtract(appliance.FirstSeenDate).TotalHours > 1)
                        {
                            // One answer is reused for the following appliances only while Shift
                            // is held; otherwise res is cleared after each appliance and the next
                            // one asks again.
                            if (res == DialogResult.None)
                                res = PWMessageBox.Show(this, _F("{Warning. Change history for appliance '{0}'?\nyes, no, cancel.}", appliance.Name), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);

                            // No keeps the old history: hasLog makes the change start now through
                            // a copied appliance. Yes rewrites from the first-seen date. Cancel or
                            // closing the box aborts the whole save, and appliances handled
                            // earlier in the loop stay stored.
                            switch (res)
                            {
                                case DialogResult.No:
                                    hasLog = true;
                                    break;

                                case DialogResult.Yes:
                                    break;

                                default:
                                    return false;
                            }

                            if (ModifierKeys != Keys.Shift)
                                res = DialogResult.None;
                        }
                        // Compares against the stored producer flag before it is changed below, so
                        // a re-read is requested only when the producer state really flips; an
                        // Indeterminate box never requests one.
                        bool needReRead = module != null && ckProducesEnergy.CheckState != CheckState.Indeterminate && appliance.IsProducer != ckProducesEnergy.Checked;
                        // The tariff type before the change is kept separately, so that tariffType
                        // can take the adjusted bit.
                        int tariffCode = appliance.TariffType;
                        int tariffType = tariffCode;
                        bool isProducer = appliance.IsProducer;

                        // Bit 256 in the tariff type marks production and masking with 255 clears
                        // it. For example, 1 becomes 257 when checked, and 257 goes back to 1 when
                        // unchecked. Indeterminate leaves the stored type as it is.
                        switch (ckProducesEnergy.CheckState)
                        {
                            case CheckState.Checked:
                                isProducer = true;
                                tariffType |= 256;
                                break;

                            case CheckState.Unchecked:
                                isProducer = false;
                                tariffType &= 255;
                                break;

                            case CheckState.Indeterminate:
                                break;
                        }

                        DateTime firstDate;

                        // The rewrite start is clamped so it never lies before the creation date.
                        if (appliance.FirstSeenDate < appliance.CreatedDate)
                            appliance.FirstSeenDate = appliance.CreatedDate;

                        // Without hasLog, the rewrite and the tariff check start from the
                        // first-seen date.
                        firstDate = hasLog ? DateTime.Now : appliance.FirstSeenDate;

                        // Every day from the start date up to now must have a tariff of the new
                        // type. The first missing day aborts the save with a message, before any
                        // history is touched. With hasLog only today is checked.
                        for (DateTime x = firstDate; x <= DateTime.Now; x = x.AddDays(1))
                        {
                            // For example, a first-seen time 72.5 hours ago is checked at offsets
                            // of -72.5, -48.5, -24.5 and -0.5 hours, which is four days.
                            PWTariff tariff = PWTariff.GetByDate(x, (PWEnum.LogDataType)tariffType);
                            if (tariff == null || tariff.Id == 0)
                            {
                                PWMessageBox.Show(this, _F("{No '{1}' tariff for date {2}. Appliance '{0}' is skipped.}", appliance.Name, PWTariff.TypeList[tariffType.ToString()].Title, x.ToShortDateString()), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                // As with Cancel in the prompt, appliances finished in earlier
                                // iterations stay stored.
                                return false;
                            }
                        }

                        if (hasLog)
                        {
                            // The copy takes the new type and, in single mode, the typed name, and
                            // the rest of the loop then edits the copy. The producer flag is not
                            // applied to the copy here.
                            appliance = PWCore.CopyAppliance(appliance, cbType.SelectedValue != null ? cbType.SelectedValue.ToString() : appliance.Type, _appliances.Count > 1 ? appliance.Name : tbName.Text);
                        }
                        else
                        {
                            // The blank multi-edit type has a null value, so it leaves Type
                            // unchanged.
                            if (cbType.SelectedValue != null)
                                appliance.Type = cbType.SelectedValue.ToString();

                            appliance.IsProducer = isProducer;
                        }

                        // The reset uses tariffCode, the tariff type read before this change, not
                        // the one with the producer bit adjusted.
                        PWApplianceLog.ResetApplianceTariff(appliance, (PWEnum.LogDataType)tariffCode);
                        // The total is recalculated after the tariff reset, so it reflects the
                        // rewritten log.
                        PWApplianceLog.CalcApplianceTotal(appliance);

                        // appliance.Module is read after the possible swap to the copy, while
                        // needReRead was computed from the module of the original appliance.
                        if (needReRead)
                            PWCore.EraseModuleLog(appliance.Module);
                    }

                    //----------------------------------------------------------------------------------
                    // Finish

                    // Only store isproducer if explicitly set by user
                    if (ckProducesEnergy.CheckState != CheckState.Indeterminate && module != null && module.IsProducer != ckProducesEnergy.Checked)
                    {
                        // This step is separate from the history branch, and it changes the module
                        // read at the top of the iteration, before any swap to a copy.
                        module.IsProducer = ckProducesEnergy.Checked;
                        PWCore.EraseModuleLog(module);
                    }

                    // Here and below, an Indeterminate box means mixed or locked, and it leaves
                    // the stored value unchanged.
                    if (ckDoNotSwitchOff.CheckState != CheckState.Indeterminate)
                        appliance.DoNotSwitchOff = ckDoNotSwitchOff.Checked;

                    // The broadcast option is stored only while do-not-switch-off is set on this
                    // appliance.
                    if (appliance.DoNotSwitchOff && ckDoRespondBroadcasts.CheckState != CheckState.Indeterminate)
                        appliance.DoRespondToBroadcasts = ckDoRespondBroadcasts.Checked;

                    if (ckNotInNetwork.CheckState != CheckState.Indeterminate)
                        appliance.NotInNetwork = ckNotInNetwork.Checked;

                    // A room is assigned only when the shown text is not blank. This skips the
                    // blank multi-edit entry, while the "none" entry still clears the room.
                    if (cbRoom.SelectedIndex >= 0 && cbRoom.SelectedText.Trim() != string.Empty)
                        appliance.Room = cbRoom.SelectedValue as PWRoom;

                    if (ckSkipInTotals.CheckState != CheckState.Indeterminate)
                        appliance.SkipInTotals = ckSkipInTotals.Checked;

                    // Store saves the changes, and Refresh then reloads the appliance.
                    appliance.Store();
                    appliance.Refresh();

                    // Group removals are applied only here, on save. Before that they exist only
                    // in _removedGroups and are hidden by the group filter.
                    foreach (PWGroup rgroup in _removedGroups)
                        rgroup.RemoveAppliance(appliance);
                }
                // The finally block still refills the form on success.
                return true;
            }
            finally
            {
                // The form is refilled even when the save fails or is aborted, so the boxes show
                // the stored state again.
                FillForm();
            }
        }

        /// <summary>
        /// _appliance is always one of _appliances, so this call always reaches UpdateInfo and
        /// redraws the icon for the new type.
        /// </summary>
        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        /// <summary>
        /// Redraws the usage fields, which switch sign and label when the producer box changes.
        /// </summary>
        private void ckProducesEnergy_CheckedChanged(object sender, EventArgs e)
        {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckDoNotSwitchOff_CheckedChanged(object sender, EventArgs e)
        {
            // Turning do-not-switch-off on clears the broadcast option and enables it, and turning
            // it off sets the option while it is disabled.
            ckDoRespondBroadcasts.Checked = !ckDoNotSwitchOff.Checked;
            ckDoRespondBroadcasts.Enabled = ckDoNotSwitchOff.Checked;
            // Redraws the icon, which depends on the do-not-switch-off box.
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckDoRespondBroadcasts_CheckedChanged(object sender, EventArgs e)
        {
            // Uses the same redraw path as the other boxes.
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckNotInNetwork_CheckedChanged(object sender, EventArgs e)
        {
            // Redraws the icon, which shows Ignored while this box is checked.
            lvAppliances_OnFilterObject(null, _appliance);
        }

        //========================================================================================

        private void btRoom_Click(object sender, EventArgs e)
        {
            // Opens the settings of the first appliance's stored room, not the room currently
            // selected in the combo.
            ShowSettings(this, _appliance.Room, ReadOnly);
        }

        private void cbRoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The blank entry and the "none" entry both have a null value, so either one disables
            // the button.
            btRoom.Enabled = cbRoom.SelectedValue != null;
        }

        private void btSchedule_Click(object sender, EventArgs e)
        {
            // Opens the first appliance's active schedule, read-only when the dialog is read-only.
            ShowSettings(this, _appliance.ActiveSchedule.Schedule, ReadOnly);
        }

        /// <summary>
        /// A plain click resets usage totals from a chosen date, and Ctrl+click erases module
        /// buffers. Both actions apply to every edited appliance that qualifies.
        /// </summary>
        private void btResetTotal_Click(object sender, EventArgs e)
        {
            // The button reacts only when it has focus.
            if (!((Control)sender).Focused)
                return;

            // Ctrl+click erases module buffers instead of resetting totals.
            bool erase = ModifierKeys == Keys.Control;

            if (erase)
            {
                // Once true, later modules are erased without asking.
                bool ok = false;
                foreach (PWAppliance appliance in _appliances)
                {
                    if (appliance != null && appliance.Module != null)
                    {
                        // Buffers are erased only for module types below 1000 or equal to 1009.
                        if (appliance.Module.Type < 1000 || appliance.Module.Type == PWModule.TYPE_COMBIMETER)
                        {
                            // Each module asks separately. Shift while answering Yes skips the
                            // remaining prompts, and Shift while answering No stops the loop.
                            if (!ok && PWMessageBox.Show(this, _F("{Erase buffer on module '{0}'?}", appliance.Module.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                            {
                                if (ModifierKeys == Keys.Shift)
                                    break;
                                continue;
                            }

                            // For example, answering Yes with Shift held erases this module and
                            // every later qualifying module without further prompts.
                            ok |= ModifierKeys == Keys.Shift;

                            PWCore.EraseModuleLog(appliance.Module);
                        }
                    }
                }

                // Sends _appliance through the forwarding filter so that UpdateInfo redraws the
                // fields.
                lvGroups_OnFilterOtherObject(null, _appliance);
            }
            else
            {
                DateTime? resetDate;

                // The current reset date is offered as the default. A null result leaves
                // everything unchanged.
                resetDate = SelectDatePopup.ShowModal("{Select date.}", _appliance.TotalResetDate);

                if (resetDate != null)
                {
                    foreach (PWAppliance appliance in _appliances)
                    {
                        // Totals are reset only for appliances with no module or with a module
                        // type below 1000.
                        if (appliance != null && (appliance.Module == null || appliance.Module.Type < 1000))
                        {
                            bool skip = false;
                            // Every day from the reset date up to now needs a tariff. A gap skips
                            // only this appliance and the others continue.
                            for (DateTime day = resetDate.Value; day <= DateTime.Now; day = day.AddDays(1))
                            {
                                PWTariff tariff = PWTariff.GetByDate(day, (PWEnum.LogDataType)appliance.TariffType);
                                if (tariff == null || tariff.Id == 0)
                                {
                                    PWMessageBox.Show(this, _F("{No '{1}' tariff for date {2}.Appliance '{0}' is skipped.}", appliance.Name, PWTariff.TypeList[appliance.TariffType.ToString()].Title, day.ToShortDateString()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    skip = true;
                                    break;
                                }
                            }

                            if (!skip)
                            {
                                // Zero is stored first, and then the tariff reset and the total
                                // recalculation rebuild the total from the reset date.
                                appliance.TotalUsage = 0;
                                appliance.TotalResetDate = resetDate.Value;
                                appliance.Store();
                                PWApplianceLog.ResetApplianceTariff(appliance, (PWEnum.LogDataType)appliance.TariffType);
                                PWApplianceLog.CalcApplianceTotal(appliance);

                                appliance.Refresh();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls usage for every edited appliance, at the interval set in FillForm.
        /// </summary>
        private void tmRefresh_Tick(object sender, EventArgs e)
        {
            PWCore.QueryUsage(_appliances);
        }

        private void btModule_Click(object sender, EventArgs e)
        {
            // Opens the module's settings, read-only when the dialog is read-only.
            ShowSettings(this, _appliance.Module, ReadOnly);
            // Refilled because the module settings may have changed in the dialog that was just
            // closed.
            FillForm();
        }

        //========================================================================================

        protected override void Dispose(bool disposing)
        {
            // The container holds tmRefresh, so disposing it also releases the timer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and wires the change and click handlers used above. Both list
        /// views occupy the same area, and the appliance list starts hidden until FillForm chooses
        /// which one to show.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplianceSettingsPopup));
            this.lbTotalUnit = new System.Windows.Forms.Label();
            this.lbTotalUsage = new System.Windows.Forms.Label();
            this.lbImage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbUsage = new System.Windows.Forms.Label();
            this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.lbUnit = new System.Windows.Forms.Label();
            this.cbType = new Valnelix.UI.Controls.PWComboBox();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.tbModule = new Valnelix.UI.Controls.PWTextBox();
            this.ckDoNotSwitchOff = new Valnelix.UI.Controls.PWCheckBox();
            this.ckNotInNetwork = new Valnelix.UI.Controls.PWCheckBox();
            this.ckProducesEnergy = new Valnelix.UI.Controls.PWCheckBox();
            this.lvGroups = new Valnelix.UI.Special.PWObjectListView();
            this.btRoom = new Valnelix.UI.Controls.PWImageControl();
            this.cbRoom = new Valnelix.UI.Controls.PWComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbSchedule = new Valnelix.UI.Controls.PWTextBox();
            this.btSchedule = new Valnelix.UI.Controls.PWImageControl();
            this.ckSkipInTotals = new Valnelix.UI.Controls.PWCheckBox();
            this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.btResetTotal = new Valnelix.UI.Controls.PWTextButton();
            this.lvAppliances = new Valnelix.UI.Special.PWObjectListView();
            this.tmRefresh = new System.Windows.Forms.Timer(this.components);
            this.ckDoRespondBroadcasts = new Valnelix.UI.Controls.PWCheckBox();
            this.btModule = new Valnelix.UI.Controls.PWImageControl();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.btModule);
            this.pnSettingsMain.Controls.Add(this.ckDoRespondBroadcasts);
            this.pnSettingsMain.Controls.Add(this.lvAppliances);
            this.pnSettingsMain.Controls.Add(this.btResetTotal);
            this.pnSettingsMain.Controls.Add(this.tbTotalUsage);
            this.pnSettingsMain.Controls.Add(this.lbTotalUnit);
            this.pnSettingsMain.Controls.Add(this.lbTotalUsage);
            this.pnSettingsMain.Controls.Add(this.ckSkipInTotals);
            this.pnSettingsMain.Controls.Add(this.btSchedule);
            this.pnSettingsMain.Controls.Add(this.tbSchedule);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.btRoom);
            this.pnSettingsMain.Controls.Add(this.cbRoom);
            this.pnSettingsMain.Controls.Add(this.lvGroups);
            this.pnSettingsMain.Controls.Add(this.ckProducesEnergy);
            this.pnSettingsMain.Controls.Add(this.ckNotInNetwork);
            this.pnSettingsMain.Controls.Add(this.ckDoNotSwitchOff);
            this.pnSettingsMain.Controls.Add(this.tbModule);
            this.pnSettingsMain.Controls.Add(this.cbType);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Controls.Add(this.lbUnit);
            this.pnSettingsMain.Controls.Add(this.tbUsage);
            this.pnSettingsMain.Controls.Add(this.lbUsage);
            this.pnSettingsMain.Controls.Add(this.label5);
            this.pnSettingsMain.Controls.Add(this.label4);
            this.pnSettingsMain.Controls.Add(this.label3);
            this.pnSettingsMain.Controls.Add(this.label1);
            this.pnSettingsMain.Controls.Add(this.lbImage);
            this.pnSettingsMain.Size = new System.Drawing.Size(382, 406);
            this.pnMain.Size = new System.Drawing.Size(382, 534);
            this._lbTitle.Size = new System.Drawing.Size(179, 19);
            this._lbTitle.Text = "{Appliance settings}";
            this.bbBottom.Location = new System.Drawing.Point(2, 561);
            // 
            // lbTotalUnit
            // 
            this.lbTotalUnit.AutoSize = true;
            this.lbTotalUnit.BackColor = System.Drawing.Color.Transparent;
            this.lbTotalUnit.Location = new System.Drawing.Point(73, 259);
            this.lbTotalUnit.Name = "lbTotalUnit";
            this.lbTotalUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalUnit.TabIndex = 64;
            this.lbTotalUnit.Text = "{kWh}";
            // 
            // lbTotalUsage
            // 
            this.lbTotalUsage.AutoSize = true;
            this.lbTotalUsage.BackColor = System.Drawing.Color.Transparent;
            this.lbTotalUsage.Location = new System.Drawing.Point(6, 240);
            this.lbTotalUsage.Name = "lbTotalUsage";
            this.lbTotalUsage.Size = new System.Drawing.Size(73, 13);
            this.lbTotalUsage.TabIndex = 63;
            this.lbTotalUsage.Text = "{Total usage}";
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = Images.icon_48_appliance;
            this.lbImage.Location = new System.Drawing.Point(9, 11);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 25;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(78, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "{Name}";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(220, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 48;
            this.label3.Text = "{Type}";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 50;
            this.label4.Text = "{Meter}";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 116);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 52;
            this.label5.Text = "{Room}";
            // 
            // lbUsage
            // 
            this.lbUsage.AutoSize = true;
            this.lbUsage.BackColor = System.Drawing.Color.Transparent;
            this.lbUsage.Location = new System.Drawing.Point(118, 72);
            this.lbUsage.Name = "lbUsage";
            this.lbUsage.Size = new System.Drawing.Size(47, 13);
            this.lbUsage.TabIndex = 54;
            this.lbUsage.Text = "{Usage}";
            // 
            // tbUsage
            // 
            this.tbUsage.AcceptNegative = false;
            this.tbUsage.FormatString = "0";
            this.tbUsage.Location = new System.Drawing.Point(121, 88);
            this.tbUsage.MaxLength = 12;
            this.tbUsage.Name = "tbUsage";
            this.tbUsage.ReadOnly = true;
            this.tbUsage.Size = new System.Drawing.Size(39, 21);
            this.tbUsage.TabIndex = 1;
            this.tbUsage.Text = "0";
            this.tbUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUsage.Value = 0;
            // 
            // lbUnit
            // 
            this.lbUnit.AutoSize = true;
            this.lbUnit.Location = new System.Drawing.Point(159, 91);
            this.lbUnit.Name = "lbUnit";
            this.lbUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUnit.TabIndex = 56;
            this.lbUnit.Text = "{W}";
            // 
            // cbType
            // 
            this.cbType.Data = null;
            this.cbType.DisplayMember = "Title";
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(223, 41);
            this.cbType.Name = "cbType";
            this.cbType.SelectedItem = null;
            this.cbType.Size = new System.Drawing.Size(146, 21);
            this.cbType.TabIndex = 1;
            this.cbType.ValueMember = "DataValue";
            this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(81, 41);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(134, 21);
            this.tbName.TabIndex = 0;
            // 
            // tbModule
            // 
            this.tbModule.Location = new System.Drawing.Point(9, 88);
            this.tbModule.Name = "tbModule";
            this.tbModule.ReadOnly = true;
            this.tbModule.Size = new System.Drawing.Size(79, 21);
            this.tbModule.TabIndex = 3;
            this.tbModule.Text = "DDDDDD";
            // 
            // ckDoNotSwitchOff
            // 
            this.ckDoNotSwitchOff.AutoSize = true;
            this.ckDoNotSwitchOff.Location = new System.Drawing.Point(9, 190);
            this.ckDoNotSwitchOff.Name = "ckDoNotSwitchOff";
            this.ckDoNotSwitchOff.Size = new System.Drawing.Size(163, 17);
            this.ckDoNotSwitchOff.TabIndex = 5;
            this.ckDoNotSwitchOff.Text = "{Do not switch off manually}";
            this.ckDoNotSwitchOff.UseVisualStyleBackColor = true;
            this.ckDoNotSwitchOff.CheckedChanged += new System.EventHandler(this.ckDoNotSwitchOff_CheckedChanged);
            // 
            // ckNotInNetwork
            // 
            this.ckNotInNetwork.AutoSize = true;
            this.ckNotInNetwork.Location = new System.Drawing.Point(9, 165);
            this.ckNotInNetwork.Name = "ckNotInNetwork";
            this.ckNotInNetwork.Size = new System.Drawing.Size(164, 17);
            this.ckNotInNetwork.TabIndex = 6;
            this.ckNotInNetwork.Text = "{Temporarily not in network}";
            this.ckNotInNetwork.UseVisualStyleBackColor = true;
            this.ckNotInNetwork.CheckedChanged += new System.EventHandler(this.ckNotInNetwork_CheckedChanged);
            // 
            // ckProducesEnergy
            // 
            this.ckProducesEnergy.AutoSize = true;
            this.ckProducesEnergy.Location = new System.Drawing.Point(223, 190);
            this.ckProducesEnergy.Name = "ckProducesEnergy";
            this.ckProducesEnergy.Size = new System.Drawing.Size(117, 17);
            this.ckProducesEnergy.TabIndex = 8;
            this.ckProducesEnergy.Text = "{Produces energy}";
            this.ckProducesEnergy.UseVisualStyleBackColor = true;
            this.ckProducesEnergy.CheckedChanged += new System.EventHandler(this.ckProducesEnergy_CheckedChanged);
            // 
            // lvGroups
            // 
            this.lvGroups.AllowColumnReorder = true;
            this.lvGroups.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvGroups.Location = new System.Drawing.Point(9, 287);
            this.lvGroups.Name = "lvGroups";
            this.lvGroups.NotSelectable = false;
            this.lvGroups.ObjectType = null;
            this.lvGroups.ReadOnlyPopups = false;
            this.lvGroups.ReversedOrder = false;
            this.lvGroups.Size = new System.Drawing.Size(363, 113);
            this.lvGroups.SortColumn = 0;
            this.lvGroups.TabIndex = 8;
            this.lvGroups.UseCompatibleStateImageBehavior = false;
            this.lvGroups.View = System.Windows.Forms.View.Details;
            // 
            // btRoom
            // 
            this.btRoom.BackColor = System.Drawing.Color.Transparent;
            this.btRoom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btRoom.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRoom.ForeColor = System.Drawing.Color.White;
            this.btRoom.Image = Images.room;
            this.btRoom.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btRoom.Location = new System.Drawing.Point(349, 131);
            this.btRoom.Name = "btRoom";
            this.btRoom.Size = new System.Drawing.Size(22, 22);
            this.btRoom.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRoom.StatusSize = 0;
            this.btRoom.TabIndex = 4;
            this.btRoom.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRoom.TextTop = 0;
            this.btRoom.Title = null;
            this.btRoom.Click += new System.EventHandler(this.btRoom_Click);
            // 
            // cbRoom
            // 
            this.cbRoom.Data = null;
            this.cbRoom.DisplayMember = "Title";
            this.cbRoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRoom.FormattingEnabled = true;
            this.cbRoom.Location = new System.Drawing.Point(9, 132);
            this.cbRoom.Name = "cbRoom";
            this.cbRoom.SelectedItem = null;
            this.cbRoom.Size = new System.Drawing.Size(337, 21);
            this.cbRoom.TabIndex = 3;
            this.cbRoom.ValueMember = "DataValue";
            this.cbRoom.SelectedIndexChanged += new System.EventHandler(this.cbRoom_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(181, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 59;
            this.label2.Text = "{Schedule}";
            // 
            // tbSchedule
            // 
            this.tbSchedule.Location = new System.Drawing.Point(184, 88);
            this.tbSchedule.Name = "tbSchedule";
            this.tbSchedule.ReadOnly = true;
            this.tbSchedule.Size = new System.Drawing.Size(162, 21);
            this.tbSchedule.TabIndex = 60;
            // 
            // btSchedule
            // 
            this.btSchedule.BackColor = System.Drawing.Color.Transparent;
            this.btSchedule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btSchedule.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSchedule.ForeColor = System.Drawing.Color.White;
            this.btSchedule.Image = Images.schedule;
            this.btSchedule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSchedule.Location = new System.Drawing.Point(349, 86);
            this.btSchedule.Name = "btSchedule";
            this.btSchedule.Size = new System.Drawing.Size(22, 22);
            this.btSchedule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSchedule.StatusSize = 0;
            this.btSchedule.TabIndex = 2;
            this.btSchedule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSchedule.TextTop = 0;
            this.btSchedule.Title = null;
            this.btSchedule.Click += new System.EventHandler(this.btSchedule_Click);
            // 
            // ckSkipInTotals
            // 
            this.ckSkipInTotals.AutoSize = true;
            this.ckSkipInTotals.Location = new System.Drawing.Point(223, 165);
            this.ckSkipInTotals.Name = "ckSkipInTotals";
            this.ckSkipInTotals.Size = new System.Drawing.Size(96, 17);
            this.ckSkipInTotals.TabIndex = 7;
            this.ckSkipInTotals.Text = "{Skip in totals}";
            this.ckSkipInTotals.UseVisualStyleBackColor = true;
            // 
            // tbTotalUsage
            // 
            this.tbTotalUsage.AcceptNegative = false;
            this.tbTotalUsage.Location = new System.Drawing.Point(9, 256);
            this.tbTotalUsage.MaxLength = 12;
            this.tbTotalUsage.Name = "tbTotalUsage";
            this.tbTotalUsage.ReadOnly = true;
            this.tbTotalUsage.Size = new System.Drawing.Size(58, 21);
            this.tbTotalUsage.TabIndex = 66;
            this.tbTotalUsage.Text = "0,00";
            this.tbTotalUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalUsage.Value = 0;
            // 
            // btResetTotal
            // 
            this.btResetTotal.BackColor = System.Drawing.Color.Transparent;
            this.btResetTotal.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btResetTotal.ForeColor = System.Drawing.Color.Red;
            this.btResetTotal.Image = ((System.Drawing.Image)(resources.GetObject("btResetTotal.Image")));
            this.btResetTotal.ImageInflation = 0;
            this.btResetTotal.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btResetTotal.Location = new System.Drawing.Point(114, 256);
            this.btResetTotal.Margin = new System.Windows.Forms.Padding(0);
            this.btResetTotal.Name = "btResetTotal";
            this.btResetTotal.Size = new System.Drawing.Size(30, 21);
            this.btResetTotal.StatusLocation = new System.Drawing.Point(0, 0);
            this.btResetTotal.StatusSize = 0;
            this.btResetTotal.TabIndex = 9;
            this.btResetTotal.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btResetTotal.TextTop = 0;
            this.btResetTotal.Title = "";
            this.btResetTotal.Click += new System.EventHandler(this.btResetTotal_Click);
            // 
            // lvAppliances
            // 
            this.lvAppliances.AllowColumnReorder = true;
            this.lvAppliances.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvAppliances.Location = new System.Drawing.Point(9, 287);
            this.lvAppliances.Name = "lvAppliances";
            this.lvAppliances.NotSelectable = false;
            this.lvAppliances.ObjectType = null;
            this.lvAppliances.ReadOnlyPopups = false;
            this.lvAppliances.ReversedOrder = false;
            this.lvAppliances.Size = new System.Drawing.Size(363, 113);
            this.lvAppliances.SortColumn = 0;
            this.lvAppliances.TabIndex = 68;
            this.lvAppliances.UseCompatibleStateImageBehavior = false;
            this.lvAppliances.View = System.Windows.Forms.View.Details;
            this.lvAppliances.Visible = false;
            // 
            // tmRefresh
            // 
            this.tmRefresh.Interval = 5000;
            this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
            // 
            // ckDoRespondBroadcasts
            // 
            this.ckDoRespondBroadcasts.AutoSize = true;
            this.ckDoRespondBroadcasts.Location = new System.Drawing.Point(30, 213);
            this.ckDoRespondBroadcasts.Name = "ckDoRespondBroadcasts";
            this.ckDoRespondBroadcasts.Size = new System.Drawing.Size(160, 17);
            this.ckDoRespondBroadcasts.TabIndex = 69;
            this.ckDoRespondBroadcasts.Text = "{Do respond to broadcasts}";
            this.ckDoRespondBroadcasts.UseVisualStyleBackColor = true;
            this.ckDoRespondBroadcasts.CheckedChanged += new System.EventHandler(this.ckDoRespondBroadcasts_CheckedChanged);
            // 
            // btModule
            // 
            this.btModule.BackColor = System.Drawing.Color.Transparent;
            this.btModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btModule.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btModule.ForeColor = System.Drawing.Color.White;
            this.btModule.Image = Images.module_20;
            this.btModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btModule.Location = new System.Drawing.Point(89, 87);
            this.btModule.Name = "btModule";
            this.btModule.Size = new System.Drawing.Size(22, 22);
            this.btModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btModule.StatusSize = 0;
            this.btModule.TabIndex = 77;
            this.btModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btModule.TextTop = 0;
            this.btModule.Title = null;
            this.btModule.Click += new System.EventHandler(this.btModule_Click);
            // 
            // ApplianceSettingsPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(386, 573);
            this.DefaultButtonVisible = true;
            this.Name = "ApplianceSettingsPopup";
            this.Text = "{Appliance settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Private fields

        /// <summary>
        /// Owns tmRefresh, so that Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Label lbImage;
        private Label label1;
        private Label label3;
        private Label label4;
        private Label label5;

        private Label lbUsage;
        /// <summary>
        /// Read-only box that UpdateInfo fills with the current usage, negated for producers.
        /// </summary>
        private PWNumberBox tbUsage;
        private Label lbUnit;
        private PWTextBox tbModule;
        /// <summary>
        /// Holds type items whose value is the type key. In multi mode, index 0 is the blank mixed
        /// entry with a null value.
        /// </summary>
        private PWComboBox cbType;
        private PWTextBox tbName;

        private PWCheckBox ckDoNotSwitchOff;
        private PWCheckBox ckNotInNetwork;
        /// <summary>
        /// Three states are used: Checked, Unchecked, and Indeterminate, which means mixed, locked
        /// or bidirectional and leaves the producer flag unchanged on save.
        /// </summary>
        private PWCheckBox ckProducesEnergy;

        /// <summary>
        /// Group list shown only in single mode; its filter hides the groups in _removedGroups.
        /// </summary>
        private PWObjectListView lvGroups;

        private PWImageControl btRoom;
        /// <summary>
        /// Room items have the room as their value. Both "none" and the multi-edit blank entry have
        /// null values and differ only in their shown text.
        /// </summary>
        private PWComboBox cbRoom;
        private PWImageControl btSchedule;
        private PWTextBox tbSchedule;
        private Label label2;
        private PWCheckBox ckSkipInTotals;
        /// <summary>
        /// Resets totals on a plain click and erases module buffers on Ctrl+click, reacting only
        /// while it has focus.
        /// </summary>
        private PWTextButton btResetTotal;
        private PWNumberBox tbTotalUsage;
        /// <summary>
        /// Appliance list shown only in multi mode, used for display and not for selection.
        /// </summary>
        private PWObjectListView lvAppliances;
        private Label lbTotalUsage;

        /// <summary>
        /// Refresh timer. The designer sets its interval to 5000 ms, and FillForm replaces that
        /// based on the appliance count.
        /// </summary>
        private Timer tmRefresh;
        private PWCheckBox ckDoRespondBroadcasts;
        private PWImageControl btModule;
        private Label lbTotalUnit;
        #endregion
    }
}
