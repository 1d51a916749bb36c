/*
 * Shows logged energy, climate, movement or occupation data for whatever is selected in the
 * appliance tree as a chart, with the date range, view and period chosen in the bottom bar. Every
 * user action (tree selection, combo change, date picker, mouse wheel, buttons) goes through
 * TriggerRefresh, which saves the selection and dates in Util and restarts tmRefresh. When
 * tmRefresh fires, tmRefresh_Tick calls RefreshData. RefreshData first calls GetAppliances to
 * rebuild the cached appliance, room and module lists, then draws the chart and stores total
 * texts. SetCurrentUsage and tmUsage_Tick, every 5 s, compute live power and alternate the labels
 * between the selection and the comparison object. Init has to run before any refresh, since it
 * builds the tree, picks the comparison object and sets the dates; the CSV export methods query
 * the same data again and write it to a file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Special;
using Valnelix.Util;
using Valnelix.UI.Popups;
using Valnelix.Util.PWEnum;
using ContextMenuItem = Valnelix.UI.PWMenu.ContextMenuItem;
using ZenmeVio.Screens;
using ZenmeVio.Controls;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Summary description for PowerToolUsagePanel.
	/// </summary>
	public partial class GraphsPanel : Valnelix.UI.Controls.PWSplitPanel
	{

		#region Constructor

		/// <summary>
		/// Fills the view list and connects the tree and chart events; tree contents, dates and the
		/// comparison object are set later by Init.
		/// </summary>
		public GraphsPanel()
		{
			InitializeComponent();
			// The bar's colour behind its image (a blank placeholder here), for its white texts.
			this.pnBottom.BackColor = System.Drawing.Color.FromArgb(26, 72, 106);
			
			//Lookup icons
			this.tvAppliances.ImageList = Valnelix.Images.Util.GetImageList(32);
			//Setup graph view types
			this.cbViewType.Items.Add(new PWItem(LogViewType.Usage, _T("{Usage}")));
			this.cbViewType.Items.Add(new PWItem(LogViewType.Costs, _T("{Costs}")));
			this.cbViewType.Items.Add(new PWItem(LogViewType.CO2Emission, _T("{CO2 emission}")));

			// Climate is offered only when at least one module is in PWModule.Senses, and
			// occupation and movement only when PWModule.Scans has entries, so the list holds
			// three to six items and the first three are always Usage, Costs and CO2.
			if (PWModule.Senses.Count > 0)
				this.cbViewType.Items.Add(new PWItem(LogViewType.ClimateChart, _T("{Climate}")));
			if (PWModule.Scans.Count > 0)
			{
                this.cbViewType.Items.Add(new PWItem(LogViewType.OccupationChart, _T("{Occupation}")));
                this.cbViewType.Items.Add(new PWItem(LogViewType.Gantt, _T("{Movement}")));
			}
			// Choosing index 0 runs cbViewType_SelectedIndexChanged, which fills cbPeriodType
			// through setupPeriodType; TriggerRefresh does nothing while Initializing is set.
			this.cbViewType.SelectedIndex = 0;

			//Grouping and filtering appliances
			this.tvAppliances.OnFilterObject += new PWLevelTreeView.ObjectFilterHandler(tvAppliances_OnFilterObject);
			this.tvAppliances.OnFilterGroup += new PWLevelTreeView.GroupFilterHandler(tvAppliances_OnFilterGroup);
			// Keeps single tree entries current when an object changes; see
			// tvAppliances_OnRefreshObject.
			this.tvAppliances.OnRefreshObject += new PWLevelTreeView.ObjectRefreshHandler(tvAppliances_OnRefreshObject);

			this.tvAppliances.SetContextMenu(ContextMenuItem.ALL_APPLIANCE);
			this.tvAppliances.SetContextMenuItem(ContextMenuItem.COMPARISON, this._T("{Use for comparison}"), Keys.Control | Keys.Shift | Keys.R);
			this.tvAppliances.OnMenuOpen += new PWLevelTreeView.MenuOpeningHandler(tvAppliances_OnMenuOpen);
			tvAppliances.KeyUp += new KeyEventHandler(tvAppliances_KeyUp);
			this.tvAppliances.ReadOnlyPopups = true;
			// The wheel moves the date range, but only while the left or right mouse button is
			// held; see GraphsPanel_MouseWheel.
			this.MouseWheel += new MouseEventHandler(GraphsPanel_MouseWheel);

			// Chart Menu
			gcChart.SetContextMenu(ContextMenuItem.CHARTLINECOLOR);
			gcChart.OnMenuOpen += new GraphControl.MenuOpeningHandler(gcChart_OnMenuOpen);
			gcChart.KeyUp += new KeyEventHandler(gcChart_KeyUp);
			this.tvAppliances.SetContextMenuItem(ContextMenuItem.COMPARISON, this._T("{Use for comparison}"), Keys.Control | Keys.Shift | Keys.R);

		}

		#endregion

		/// <summary>
		/// Ctrl+C copies the chart; any other key passes through without being marked handled.
		/// </summary>
		void gcChart_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case Keys.Control | Keys.C: gcChart.CopyToClipboard();
					break;
			}
		}

		/// <summary>
		/// A wheel step with the right button held sets _mouseWheelUsed, so the context menu that
		/// the released right button would open is cancelled once and the flag cleared.
		/// </summary>
		void gcChart_OnMenuOpen(System.ComponentModel.CancelEventArgs e)
		{
			if (this._mouseWheelUsed)
			{
				e.Cancel = true;
				this._mouseWheelUsed = false;
				return;
			}
			PWMenu.SetTitle(this.gcChart, "{Graph}");
			PWMenu.EnableItems(this.gcChart, ContextMenuItem.CHARTLINECOLOR);

		}
		/// <summary>
		/// Moves the range by one step of the selected period: a week for Week, a month for Month,
		/// a year for Year, and one day for all other periods. Turning the wheel forward (positive
		/// Delta) moves toward earlier dates. If no mouse button is held, the dates stay as they
		/// are, but _mouseWheelUsed is still set.
		/// </summary>
		private void GraphsPanel_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this._mouseWheelUsed = true;
			// With no period selected this counts as Hour, which takes the one-day step of the
			// default case.
			LogPeriodType period = this.cbPeriodType.SelectedValue != null ? (LogPeriodType)this.cbPeriodType.SelectedValue : LogPeriodType.Hour;
			DateTime fromDate = this.dpFrom.Value;
			int offs = e.Delta > 0 ? -1 : 1;
			switch (period)
			{
				case LogPeriodType.Week: fromDate = fromDate.AddDays(7 * offs); break;
				case LogPeriodType.Month: fromDate = fromDate.AddMonths(offs); break;
				case LogPeriodType.Year: fromDate = fromDate.AddYears(offs); break;
				default: fromDate = fromDate.AddDays(1 * offs); break;
			}
            switch(Control.MouseButtons)
            {
                case MouseButtons.Left:
					// Left button moves only the start. Example: from the 10th until the 17th at
					// Week, one step back gives a start on the 17th, which is allowed; a second
					// step would give the 24th, past the end, so it is refused. A refresh is
					// triggered in both cases.
					if (fromDate <= this.dpUntil.Value)
						this.dpFrom.Value = fromDate;
					this.TriggerRefresh();
					break;
                // With the right button held, the whole window slides and keeps its length in
                // days. Example: from the 10th until the 17th is a range of 7 days; one step
                // forward at Day period gives the 11th until the 18th. The slide is refused if the
                // new end would pass today or the new start would fall before VALNELIX_VALIDDATE.
                case MouseButtons.Right:
					DateTime toDate = this.dpUntil.Value;
					// The casts to int cut the length to whole days, so any time of day in the
					// pickers is dropped from the step.
					int range = (int)toDate.Subtract(this.dpFrom.Value).TotalDays;
					DateTime testDate = fromDate.AddDays(range);
					if (fromDate >= Constant.VALNELIX_VALIDDATE)
					{
						if (testDate <= DateTime.Now.Date)
						{
							this.dpFrom.Value = fromDate;
							this.dpUntil.Value = testDate;
						}
					}
					this.TriggerRefresh();
					break;
            }
		}


		/// <summary>
		/// Ctrl+Shift+R toggles the selected node as comparison object: if its tag is the current
		/// comparison object it is cleared, otherwise the tag becomes the new one, or null when the
		/// tag is not a PWClassObject. Alt+Enter opens the settings popup for the node.
		/// </summary>
		private void tvAppliances_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				switch (e.KeyData)
				{
					case Keys.R | Keys.Control | Keys.Shift:
						if (this.tvAppliances.SelectedNode.Tag == this._comparisonObject)
							this._comparisonObject = null;
						else
							this._comparisonObject = this.tvAppliances.SelectedNode.Tag as PWClassObject;
						this.SetComparisonItems();
						break;
					case Keys.Alt | Keys.Enter:
						if (this.tvAppliances.SelectedNode != null)
							SettingsPopup.ShowSettings(this.tvAppliances, this.tvAppliances.SelectedNode.Tag as PWClassObject, true);
						break;
					// Other keys return here, so they are not marked handled and keep their normal
					// tree behaviour.
					default:
						return;
				}
			}
			catch { }
			// Reached after either handled key, even when its action threw and the exception was
			// swallowed.
			e.Handled = true;
		}
		/// <summary>
		/// The appliances under the selected node, or all appliances when nothing is selected.
		/// GetAppliances replaces the list instead of changing it, and holds the lock of the old
		/// instance while doing so.
		/// </summary>
		private List<PWAppliance> _appliances = new List<PWAppliance>();
		/// <summary>
		/// The "pwcentral" appliances under the selection; when there are none, GetAppliances adds
		/// the first pwcentral of the whole list, so this is empty only if no pwcentral exists at
		/// all.
		/// </summary>
		private List<PWAppliance> _centrals = new List<PWAppliance>();
		/// <summary>
		/// The "submeter" appliances under the selection, filled by GetAppliances.
		/// </summary>
		private List<PWAppliance> _submeters = new List<PWAppliance>();
		/// <summary>
		/// Modules returned by GetModules and GetTriggerModules with 5 for the selected node;
		/// ShowClimate and the climate queries read it.
		/// </summary>
		private List<PWModule> _senses = new List<PWModule>();
		/// <summary>
		/// Modules returned for 6 in the same way; ShowGantt, the movement and occupation queries
		/// and the on/off export read it.
		/// </summary>
		private List<PWModule> _scans = new List<PWModule>();
		/// <summary>
		/// Rooms under the selected node; when it is not empty, the climate and scan queries are
		/// made per room and not per module.
		/// </summary>
		private List<PWRoom> _rooms = new List<PWRoom>();
		/// <summary>
		/// The view that was active before a tree selection forced another one; Undefined means
		/// nothing is saved. See tvAppliances_AfterSelect.
		/// </summary>
		private LogViewType _prevViewType = LogViewType.Undefined;
		/// <summary>
		/// True when a comparison object is set; RefreshData recomputes it and the comparison combo
		/// handler sets it.
		/// </summary>
		private bool _showComparisonGraph = false;
		/// <summary>
		/// Object whose appliances are drawn as the second series and shown in the alternating
		/// labels; null means no comparison.
		/// </summary>
		private PWClassObject _comparisonObject = null;
		private string _comparisonName = null;
		private string _selectedName = null;
		/// <summary>
		/// Set by each wheel event and cleared by the next context menu opening, which it cancels;
		/// while set, tmRefresh_Tick refreshes even with a mouse button held.
		/// </summary>
		private Boolean _mouseWheelUsed = false;
		/// <summary>
		/// True while tmRefresh_Tick runs. TriggerRefresh ignores calls while it is set, so combo
		/// events raised during RefreshData cannot schedule another refresh.
		/// </summary>
		private Boolean _timerBusy = false;
		/// <summary>
		/// Total text of the comparison set, written by RefreshData and shown by tmUsage_Tick on
		/// alternate ticks.
		/// </summary>
		private string _centralTotalUsageText = "";
		private string _appliancesTotalUsageText = "";
		/// <summary>
		/// Current-usage text of the selection, written by SetCurrentUsage; _centralUsageText below
		/// is its counterpart for the comparison set and is null when that set is empty.
		/// </summary>
		private string _applianceUsageText = "";
		private string _centralUsageText = "";
		/// <summary>
		/// Which of the two label sets tmUsage_Tick showed last when a comparison is active.
		/// </summary>
		private Boolean _usageToggleShowCentral = false;

		/// <summary>
		/// Sets title and items by the type of the node's tag: appliances, groups and rooms get the
		/// appliance items, sensor modules only the calibrate item, and any other tag cancels the
		/// menu.
		/// </summary>
		private void tvAppliances_OnMenuOpen(TreeNode targetNode, CancelEventArgs e)
		{
			if (this._mouseWheelUsed)
			{
				e.Cancel = true;
				this._mouseWheelUsed = false;
				return;
			}
			if (targetNode != null)
			{
				if (targetNode.Tag is PWAppliance)
				{
					PWMenu.SetTitle(this.tvAppliances, "{Appliance}");
					PWMenu.EnableItems(this.tvAppliances, ContextMenuItem.ALL_APPLIANCE);
				}
				else if (targetNode.Tag is PWGroup)
				{
					PWMenu.SetTitle(this.tvAppliances, "{Group}");
					PWMenu.EnableItems(this.tvAppliances, ContextMenuItem.ALL_APPLIANCE);
				}
				else if (targetNode.Tag is PWRoom)
				{
					PWMenu.SetTitle(this.tvAppliances, "{Room}");
					PWMenu.EnableItems(this.tvAppliances, ContextMenuItem.ALL_APPLIANCE);
				}
				else if (targetNode.Tag is PWModule)
				{
					PWMenu.SetTitle(this.tvAppliances, "{Sensor}");
					PWMenu.EnableItems(this.tvAppliances, ContextMenuItem.CALIBRATE);
				}
				else
					e.Cancel = true;
				// Runs even when the menu was cancelled above; the comparison item is checked when
				// this node's tag is the current comparison object.
				PWMenu.SetItemCheckState(this.tvAppliances, ContextMenuItem.COMPARISON, targetNode.Tag == this._comparisonObject ? CheckState.Checked : CheckState.Unchecked);
			}
			else
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Updates the tree entries of one changed object without rebuilding the whole tree. Null
		/// objects and status-only updates are ignored, and groups, rooms and networks are reloaded
		/// one at a time. An appliance is moved between room, group and network parents to match
		/// its current data. The method returns false in every case.
		/// </summary>
		private bool tvAppliances_OnRefreshObject(PWLevelTreeView tv, PWClassObject obj)
		{
            if (obj == null  || obj.IsStatusUpdate)
                return false;
            if (obj is PWGroup)
            {
                PWGroup group = obj as PWGroup;
                List<PWGroup> groups = new List<PWGroup>(1);
                groups.Add(group);
                this.tvAppliances.LoadGroups(groups, "Groups", true);
            }
            else if (obj is PWRoom)
            {
                PWRoom room = obj as PWRoom;
                List<PWRoom> rooms = new List<PWRoom>(1);
                rooms.Add(room);
                this.tvAppliances.LoadRooms(rooms, "Rooms", true);
            }
            else if (obj is PWNetwork && PWApplication.F_MultipleNetworks && PWNetwork.List.Count > 1)
            {
                PWNetwork network = obj as PWNetwork;
                List<PWNetwork> networks = new List<PWNetwork>(1);
                networks.Add(network);
                this.tvAppliances.LoadNetworks(networks, "Networks", true);
            }
            else if (obj is PWAppliance)
            {

                PWAppliance appliance = obj as PWAppliance;
                // A null parent puts the appliance under the "Appliances" root.
                this.tvAppliances.AddApplianceToParent(null, "Appliances", appliance, this.tvAppliances.GroupAppliancesPerType);

                // Only an appliance already found under a room is placed again: when that room
                // differs from appliance.Room it is removed there and placed under appliance.Room,
                // and if appliance.Room is null it is only removed.
                PWRoom currentRoom = this.tvAppliances.GetParentRoom(obj);
                if (currentRoom != null && currentRoom != appliance.Room)
                {
                    this.tvAppliances.RemoveApplianceFromParent(currentRoom, "Rooms", appliance);
                    currentRoom = appliance.Room;
                }
                if (currentRoom != null)
                {
                    this.tvAppliances.AddApplianceToParent(currentRoom, "Rooms", appliance, this.tvAppliances.GroupAppliancesPerType);

                }

                // After the first loop currentGroups holds only the groups the appliance has left.
                // Example: the tree shows it in A and B and appliance.Groups is B and C, so it is
                // removed from A and then added under B and C.
                List<PWGroup> currentGroups = this.tvAppliances.GetParentGroups(obj);
                foreach (PWGroup grp in appliance.Groups)
                    if (currentGroups.Contains(grp))
                        currentGroups.Remove(grp);
                foreach (PWGroup grp in currentGroups)
                    tvAppliances.RemoveApplianceFromParent(grp, "Groups", appliance);
                foreach (PWGroup grp in appliance.Groups)
                    tvAppliances.AddApplianceToParent(grp, "Groups", appliance, false);

                if (Valnelix.Settings.PWSettings.F_MultipleNetworks)
                {
                    // An appliance without a module or network is taken out of the network part;
                    // otherwise it leaves its old network and is added under its current one.
                    if (appliance.Module == null || appliance.Module.Network == null)
                        this.tvAppliances.RemoveItem("networks", appliance);
                    else
                    {
                        PWNetwork currentNetwork = this.tvAppliances.GetParentNetwork(appliance);
                        if (currentNetwork != null && currentNetwork != appliance.Module.Network)
                            this.tvAppliances.RemoveApplianceFromParent(currentNetwork, "Networks", appliance);
                        this.tvAppliances.AddApplianceToParent(appliance.Module.Network, "Networks", appliance, true);

                    }
                }

            }

			return false;
		}

		/// <summary>
		/// Rebuilds the period list for the current view and keeps the previous period when the new
		/// list has it. Example: Month selected and the view changes to Climate, which offers only
		/// Hour, Day and Week, so SelectedValue stays null and index 0 (Hour) is chosen. Movement
		/// has only Hour, and the combo is disabled. It must only be called with a view selected,
		/// since the switch casts SelectedValue.
		/// </summary>
		void setupPeriodType() {
			LogPeriodType resolution = this.cbPeriodType.SelectedValue != null ? (LogPeriodType)this.cbPeriodType.SelectedValue : LogPeriodType.Hour;
			this.cbPeriodType.Items.Clear();
			switch ((LogViewType)this.cbViewType.SelectedValue) {
				case LogViewType.ClimateChart:
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Hour, _T("{Hour}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Day, _T("{Day}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Week, _T("{Week}")));
					this.cbPeriodType.Enabled = true;
					break;
				case LogViewType.OccupationChart:
					//Only chart-length available
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Hour, _T("{Hour}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Day, _T("{Day}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Week, _T("{Week}")));
					this.cbPeriodType.Enabled = true;
					break;
				case LogViewType.Gantt:
					//Only chart-length available
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Hour, _T("{Hour}")));
					this.cbPeriodType.Enabled = false;
					break;
				default:
                    // The 5- and 15-minute periods are offered only when their application flags
                    // are on; they come before Hour, so index 0 can be either of them.
                    if (PWApplication.F_5IntervalSubmeters)
					    this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.FiveMinutes, _T("{5 min}")));
                    if (PWApplication.F_15IntervalSubmeters)
					    this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.FifteenMinutes, _T("{15 min}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Hour, _T("{Hour}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Day, _T("{Day}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Week, _T("{Week}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Month, _T("{Month}")));
					this.cbPeriodType.Items.Add(new PWItem(LogPeriodType.Year, _T("{Year}")));
					this.cbPeriodType.Enabled = true;
					break;
			}
			this.cbPeriodType.SelectedValue = resolution;
			if (this.cbPeriodType.SelectedValue == null)
			{
				this.cbPeriodType.SelectedIndex = 0;
			}
		}
		
		private bool tvAppliances_OnFilterGroup(PWLevelTreeView tv, PWGroup group)
		{
			// Answers true only for groups of type "report".
			return (group.Type == "report");
		}

		private bool tvAppliances_OnFilterObject(PWLevelTreeView tv, PWClassObject obj)
		{
			return false;
		}
		
		/// <summary>
		/// Prepares the panel each time it is shown; the first call also builds the tree and
		/// chooses the start dates. Several checks can return early and send the user to the
		/// settings screen. In that case no refresh is scheduled and tmUsage is not started.
		/// </summary>
		public override void Init(bool firsttime)
		{
			if (PWCore.IsClosing) return;

            if (firsttime)
            {
				this.GetTabOrder().AddToTabOrder(this.tvAppliances, this.btSwitchOn, this.btSwitchOff);
			}
			
			base.Init(firsttime);
			if (firsttime)
			{
				// Setting Checked raises ckFlatTree_CheckedChanged only when the value changes;
				// that handler rebuilds the tree and writes the setting only when Initializing is
				// false.
				this.ckFlatTree.Checked = this.tvAppliances.Flat = PWSetting.GetByName("GraphsShowFlatTree").Bool;
				this.GetAppliances();
				// Outside read-only mode the first main meter under the whole tree becomes the
				// default comparison object; GetAppliances has just filled _centrals.
				if (this._centrals.Count > 0 && !PWSettings.ReadOnly)
					this._comparisonObject = this._centrals[0];
				else
					this._comparisonObject = null;
				this.tvAppliances.GroupAppliancesPerType = !ckFlatTree.Checked;
				// Builds the tree directly with null sender and arguments; the comparison combo is
				// filled at the end of that method.
				this.btRefreshTree_Click(null, null);

			}
			// MainTreePath is stored by TriggerRefresh, so on later visits the last selected node
			// is selected again.
			if (Util.MainTreePath != "")
				Util.RestorePath(this.tvAppliances, Util.MainTreePath);

			if (firsttime)
				Valnelix.UI.Forms.SplashForm.Kill();

			this.btExport.Visible = PWApplication.F_Export;
			if (firsttime)
			{
				try
				{
					// In read-only mode the range becomes period[0] until period[1]; otherwise it
					// starts at period[1] and ends today.
					DateTime[] period = PWApplianceLog.GetLogPeriod();
					if (period != null)
					{
                        if (PWSettings.ReadOnly)
                        {
                            this.dpFrom.Value = period[0];
                            this.dpUntil.Value = period[1];
                        }
                        else
                        {
                            this.dpFrom.Value = period[1];
                            this.dpUntil.Value = DateTime.Now.Date;
                        }
					}
                    if (!PWSettings.ReadOnly)
                    {
                        DateTime today = DateTime.Now;
                        // A non-null result is an appliance reported by CheckForTariffs for today.
                        // Going back one day at a time, the loop stops at the first day that has a
                        // tariff of the appliance's type, or at the day before the appliance was
                        // created. One day is then added to get the first day without a tariff.
                        // Example: a tariff exists up to the 5th and today is the 9th, so the loop
                        // stops at the 5th and the message names the 6th.
                        PWAppliance tariffBad = PWAppliance.CheckForTariffs(today.Date);
                        if (tariffBad != null)
                        {
                            DateTime d = DateTime.Now.Date;
                            while ((d >= tariffBad.CreatedDate.Date) && PWTariff.GetByDate(d, (LogDataType)tariffBad.TariffType).Id == 0)
                            {
                                d = d.AddDays(-1);
                            }
                            d = d.AddDays(1);
                            PWMessageBox.Show(this, _F("{No '{0}' tariff for date {1}.}", 
                                PWTariff.TypeList[tariffBad.TariffType.ToString()].Title, d.ToShortDateString() ),
                                MessageBoxButtons.OK, MessageBoxIcon.Information, PWSound.WarningNoAction, DialogResult.No);
                            MainForm.GotoScreen("btSettings");
                            SettingsScreen.ShowPanel("tariffs");
                            // Leaves before any refresh or timer start, because the screen has
                            // switched to the tariff settings.
                            return;
                        }
                    }

				}
				catch
				{
					// Any failure while reading the log period or checking tariffs sets both
					// pickers to today.
					this.dpFrom.Value = this.dpUntil.Value = DateTime.Today;
				}
			}
			else
			{
				// Later visits restore the dates that OnHide or the last TriggerRefresh stored.
				this.dpFrom.Value = Util.MainFromDate;
				this.dpUntil.Value = Util.MainUntilDate;
			}
			if (this.dpFrom.Value > this.dpUntil.Value)
				this.dpUntil.Value = this.dpFrom.Value;


			// Outside read-only mode an unset ConfirmedV2 sends the user to the support panel. The
			// tariff check below uses the range stored in Util, not the pickers, and shows its
			// question only when no electricity tariff covers that range; Yes opens the tariff
			// settings.
			if (!PWSettings.ReadOnly && !PWSetting.GetByName("ConfirmedV2").Bool)
			{
				MainForm.GotoScreen("btSettings");
				SettingsScreen.ShowPanel("support");
				return;
			}
            else if (PWTariff.GetByPeriod(Util.MainFromDate, Util.MainUntilDate, LogDataType.Electricity).Count == 0 
                && PWMessageBox.Show(this, "{No tariff for selected period.\nPlease correct this.}",
                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                MainForm.GotoScreen("btSettings");
                SettingsScreen.ShowPanel("tariffs");
                return;
            }

			tvAppliances.FlushUpdate();
			tvAppliances.Focus();
			// TriggerRefresh() does nothing while Initializing is set, but TriggerRefresh(1000)
			// has no such check. It restarts the timer with a 1 s delay, so a refresh follows
			// either way.
			this.TriggerRefresh();
			this.tmUsage.Start();
			this.TriggerRefresh(1000);

		}

		/// <summary>
		/// True when a node is selected and the view is Movement, or when the last GetAppliances
		/// found no appliances but scan modules. Any exception, such as a failed cast, yields
		/// false.
		/// </summary>
		bool ShowGantt
		{
			get
			{
				try {
					if (this.tvAppliances.SelectedNode != null && this.cbViewType.SelectedValue != null)
					{
						LogViewType viewType = (LogViewType)this.cbViewType.SelectedValue;
						if ((viewType == LogViewType.Gantt) || (_appliances.Count == 0 && _scans.Count > 0)) {
							return true;
						}
					}
				} catch {}; 
				return false;
			}
		}

		/// <summary>
		/// True only when a node is selected and the view is Occupation.
		/// </summary>
		bool ShowOccupation
		{
			get
			{
				try
				{
					if (this.tvAppliances.SelectedNode != null && this.cbViewType.SelectedValue != null)
					{
						LogViewType viewType = (LogViewType)this.cbViewType.SelectedValue;
						if ((viewType == LogViewType.OccupationChart))
						{
							return true;
						}
					}
				}
				catch { };
				return false;
			}
		}

		/// <summary>
		/// Like ShowGantt, for the Climate view or a selection that holds sense modules but no
		/// appliances. RefreshData and SetCurrentUsage test this one first, so climate wins when
		/// both apply.
		/// </summary>
		bool ShowClimate
		{
			get
			{
				try
				{
					if (this.tvAppliances.SelectedNode != null && this.cbViewType.SelectedValue != null)
					{
						LogViewType viewType = (LogViewType)this.cbViewType.SelectedValue;
						if ((viewType == LogViewType.ClimateChart) || (_appliances.Count == 0 && _senses.Count > 0)) {
							return true;
						}
					}
				} 
				catch { }; 
				return false;
			}
		}

		/// <summary>
		/// Builds the chart heading. Climate, movement and occupation override the text, and CO2
		/// uses its own fixed text; otherwise it is the production text or the lowercased
		/// SelectedText of cbViewType, and null becomes empty. A single date is named when from
		/// equals until; otherwise both dates are named.
		/// </summary>
		string GraphTitle(bool production) {
			string title = production ? _T("{Production}") : this.cbViewType.SelectedText;
			if (this.ShowClimate) {
				title = _T("{climate}");
			} else if (ShowGantt) {
				title = _T("{movement}");
			} else if (ShowOccupation)
			{
				title = _T("{occupation}");
			}
			else switch ((LogViewType)this.cbViewType.SelectedValue)
			{
				default:
					if (title == null)
						title = "";
					else
						title = title.ToLower();
					break;
				case LogViewType.CO2Emission:
					title =_T("{CO2 emission}");
					break;
			}
			
			return this.dpFrom.Value.Equals(this.dpUntil.Value)
				? _F("{Report on {0} on {1}}", title, this.dpFrom.Value.ToShortDateString())
				: _F("{Report on {0} from {1} up till {2}}", title, this.dpFrom.Value.ToShortDateString(), this.dpUntil.Value.ToShortDateString());
				
		}

		/// <summary>
		/// Turns the comparison object into the appliances to compare with: a group's or room's own
		/// Appliances list, a one-item list for an appliance, and an empty list for null or any
		/// other type. The value of the argument is never read.
		/// </summary>
		IList<PWAppliance> GetComparativeAppliances(IList<PWAppliance> appls)
		{
			if (this._comparisonObject is PWGroup)
			{
				return ((PWGroup)this._comparisonObject).Appliances;
			}
			else if (this._comparisonObject is PWRoom)
			{
				return ((PWRoom)this._comparisonObject).Appliances;
			}
			else if (this._comparisonObject is PWAppliance)
			{
				appls = new List<PWAppliance>(1);
				appls.Add(this._comparisonObject as PWAppliance);
				return appls;
			}
			return new List<PWAppliance>();
		}

		/// <summary>
		/// Redraws the chart for the current selection, range, view and period. For usage views it
		/// also computes the total texts. Every exception inside is swallowed, which leaves the
		/// previous chart in place. tmRefresh_Tick is its only caller.
		/// </summary>
		void RefreshData()
		{
			// A hidden panel returns before the timer is stopped, so the caller restarts it as
			// usual.
			if (!this.Visible) return;
			
			/// Stop timer so that no new updates will occur while updating or when updating takes too long.
			this.tmRefresh.Stop();
			try
			{
				try
				{
					if (this.dpUntil.Value < this.dpFrom.Value) this.dpUntil.Value = this.dpFrom.Value;
					
					// The comparison combo is filled here on the first refresh if nothing has
					// filled it yet.
					if (this.cbComparativeObject.Data == null)
					{
						this.SetComparisonItems();
					}
					GetAppliances();
					// Follows _comparisonObject, which may have changed through the tree shortcut
					// or menu since the last refresh.
					this._showComparisonGraph = !(this._comparisonObject == null);
					
					Util.SetWaitCursor(true);
					if (this.tvAppliances.SelectedNode != null)
					{
						// Throws when no period is selected; the outer catch then ends the refresh
						// silently.
						int resolution = (int)(LogPeriodType)this.cbPeriodType.SelectedValue;
						
						// The climate, movement and occupation branches return inside the try. The
						// finally block still resets the cursor, but the lines after it are
						// skipped, so these views leave the timer restart and label updates to
						// tmRefresh_Tick.
						if (ShowClimate)
						{
							/// Get sense logs by resolution type
							List<Hashtable> htsense = this._rooms.Count == 0
								? PWSenseLog.GetData(this._senses, this.dpFrom.Value, this.dpUntil.Value, resolution)
								: PWSenseLog.GetData(this._rooms, this.dpFrom.Value, this.dpUntil.Value, resolution);

							PWFormattedEnvironmentDataList data = PWSenseLog.FormatData(
								htsense, this.dpFrom.Value, this.dpUntil.Value,
								(LogPeriodType)this.cbPeriodType.SelectedValue,
								LogViewType.ClimateChart,
								LogDataType.Temperature | LogDataType.Humidity
								);
							data.title = GraphTitle(false);
							this.gcChart.UpdateClimateChart(data);
							// The average is shown only when the average humidity is above 0;
							// otherwise the label says there is no data.
							this.lbTotalUsage.Text = data.averagehumidity > 0 ?
								_F("{Average: T = {0:0.0} °C, H = {1:0} %H}", data.averagetemperature, data.averagehumidity) : _T("{No data}");
							return;
						}
						else if (ShowGantt)
						{
							lbTotalUsage.Text = "";
							List<Hashtable> htscans = this._rooms.Count == 0
								? PWScanLog.GetOnOffData(this._scans, this.dpFrom.Value, this.dpUntil.Value)
								: PWScanLog.GetOnOffData(this._rooms, this.dpFrom.Value, this.dpUntil.Value);
							// Movement is always built per hour, whatever period is selected; the
							// three legend entries name the bar states.
							PWFormattedOnOffDataList data = PWScanLog.FormatOnOffData(htscans, dpFrom.Value, dpUntil.Value,
								LogPeriodType.Hour,
								LogViewType.Gantt,
								LogDataType.OnOff | LogDataType.Presumption);
							data.firstdate = dpFrom.Value;
							data.lastdate = dpUntil.Value;
                            data.legend.Add(_T("{On}"));
                            data.legend.Add(_T("{Presumed on}"));
                            data.legend.Add(_T("{No data yet}"));
							data.title = GraphTitle(false);
							this.gcChart.UpdateGanttChart(data);

							return;
						}
						else if (ShowOccupation)
						{
							lbTotalUsage.Text = "";
							List<Hashtable> htscans = this._rooms.Count == 0
								? PWScanLog.GetMinutesData(this._scans, this.dpFrom.Value, this.dpUntil.Value, resolution)
								: PWScanLog.GetMinutesData(this._rooms, this.dpFrom.Value, this.dpUntil.Value, resolution);
							PWFormattedMinutesDataList data = PWScanLog.FormatMinutesData(htscans, dpFrom.Value, dpUntil.Value,
								(LogPeriodType)this.cbPeriodType.SelectedValue,
								LogViewType.OccupationChart,
								LogDataType.Occupation);
							data.title = GraphTitle(false);
							this.gcChart.UpdateOccupationChart(data);
							return;
						}
					}

					PWFormattedLogDataList central = null;

					// Uses the first appliance's tariff type when all selected appliances share
					// it, and Electricity as soon as one differs. Example: two gas meters give Gas
					// and the unit m3; a gas meter and an electricity meter give Electricity and
					// kWh.
					LogDataType logDataType = LogDataType.Electricity;
					if (_appliances.Count > 0)
					{
						logDataType = (LogDataType)_appliances[0].TariffType;
						for (int i = 1; i < _appliances.Count; i++)
						{
							if (_appliances[i].TariffType != (int)logDataType && _appliances[i].TariffType != (int)logDataType)
							{
								logDataType = LogDataType.Electricity;
								break;
							}
						}
					}
					string unit;
					switch (logDataType)
					{
						case LogDataType.Gas:
						case LogDataType.GasProduction:
							unit = "{m3}";
							break;
						default:	// keep compiler happy
						case LogDataType.Electricity:
						case LogDataType.ElectricityProduction:
							unit = "{kWh}";
							break;
					}
					PWFormattedLogDataList appliances;
					if (this.cbPeriodType.SelectedValue == null || this.cbViewType.SelectedValue == null)
					{
						appliances = new PWFormattedLogDataList(
							(LogPeriodType)this.cbPeriodType.SelectedValue,
							(LogViewType)this.cbViewType.SelectedValue,
							LogDataType.Electricity);
					}
					else
					{
						List<Hashtable> htappliances;
						// 5- and 15-minute periods read the minute log, with the period value
						// passed as an int; every other period reads the appliance log and is
						// formatted per period.
						switch ((LogPeriodType)this.cbPeriodType.SelectedValue)
						{
							case LogPeriodType.FiveMinutes:
							case LogPeriodType.FifteenMinutes:
								htappliances = PWMinuteLog.GetData(this._appliances, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType, (int)this.cbPeriodType.SelectedValue);
								break;
							default:
								htappliances = PWApplianceLog.GetData(this._appliances, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType);
								break;
						}
						appliances = PWApplianceLog.FormatData(
							htappliances,
							(LogPeriodType)this.cbPeriodType.SelectedValue,
							(LogViewType)this.cbViewType.SelectedValue,
							logDataType);

						if (this._showComparisonGraph)
						{
							IList<PWAppliance> comparativeAppliances = GetComparativeAppliances(this._appliances);
							// No second series is drawn when the selection and the comparison are
							// the same single appliance. The same holds when both lists hold the
							// same appliances in the same order. Example: room R holding A and B
							// compared with R finds duplicates, so central stays null; a group
							// holding B and A in that order does not, so it is drawn.
							if (_appliances.Count != 1 || comparativeAppliances.Count != 1 || _appliances[0] != comparativeAppliances[0])
							{
								bool gotDups = true;
								if (this._appliances.Count == comparativeAppliances.Count)
								{
									for (int i = this._appliances.Count - 1; 0 <= i; i--)
										if (this._appliances[i] != comparativeAppliances[i])
										{
											gotDups = false;
											break;
										}
								}
								else
									gotDups = false;
								// An empty comparison set, such as a module chosen by the tree
								// shortcut, draws no second series.
								if (!gotDups && comparativeAppliances.Count > 0)
								{
									switch ((LogPeriodType)this.cbPeriodType.SelectedValue)
									{
										case LogPeriodType.FiveMinutes:
										case LogPeriodType.FifteenMinutes:
											htappliances = PWMinuteLog.GetData(comparativeAppliances, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType, (int)this.cbPeriodType.SelectedValue);
											break;
										default:
											htappliances = PWApplianceLog.GetData(comparativeAppliances, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType);
											break;
									}

									central = PWApplianceLog.FormatData(
										htappliances,
										(LogPeriodType)this.cbPeriodType.SelectedValue,
										(LogViewType)this.cbViewType.SelectedValue,
										logDataType);
								}
							}
						}
					}
					appliances.sourcename = this._selectedName;
					// Production totals are shown as net production and usage totals as net usage,
					// each including the peak parts. Example: usage 10 + 2 and production 20 + 5
					// give 13 in the production text. Emissions are added up without any netting.
					if (appliances.isproduction)
					{
						// The selection's name is added only in comparison mode, so that the two
						// alternating labels can be told apart.
						string title = this._showComparisonGraph ? string.Format("{0} {1}", _T("{Total production}"), this._selectedName) : string.Format("{0}", _T("{Total production}"));
						this._appliancesTotalUsageText = string.Format("{0}: {1}", title,
							_F("{{0:####0.00} {3} = {1:###0.00} € = {2:###0.00} kg CO2}",
								appliances.totalproduction + appliances.totalpeakproduction -(appliances.totalusage + appliances.totalpeakusage),
								appliances.totalrevenue + appliances.totalpeakrevenue -(appliances.totalcosts + appliances.totalpeakcosts),
								appliances.totalemission + appliances.totalpeakemission,
								_T(unit)
								)
							);
					}
					else
					{
						string title = this._showComparisonGraph ? string.Format("{0} {1}", _T("{Total usage}"), this._selectedName) : string.Format("{0}", _T("{Total usage}"));
						this._appliancesTotalUsageText = string.Format("{0}: {1}", title,
							_F("{{0:####0.00} {3} = {1:###0.00} € = {2:###0.00} kg CO2}",
								appliances.totalusage + appliances.totalpeakusage - (appliances.totalproduction + appliances.totalpeakproduction),
								appliances.totalcosts + appliances.totalpeakcosts - (appliances.totalrevenue + appliances.totalpeakrevenue),
								appliances.totalemission + appliances.totalpeakemission,
								_T(unit)
								)
							);
					}
					// When no second series was made, _centralTotalUsageText keeps its previous
					// value.
					if (this._showComparisonGraph && central != null)
					{
						central.sourcename = this._comparisonName;
						if (central.isproduction)
						{
							string sourcename = this._showComparisonGraph ? string.Format("{0} {1}", _T("{Total production}"), this._comparisonName) : string.Format("{0} ", _T("{Total production}"));
							this._centralTotalUsageText = string.Format("{0}: {1}", sourcename,
								_F("{{0:####0.00} {3} = {1:###0.00} € = {2:###0.00} kg CO2}",
									central.totalproduction + central.totalpeakproduction - (central.totalusage + central.totalpeakusage),
									central.totalrevenue + central.totalpeakrevenue - (central.totalcosts + central.totalpeakcosts),
									central.totalemission + central.totalpeakemission,
									_T(unit)
									)
								);
						}
						else
						{
							string sourcename = this._showComparisonGraph ? string.Format("{0} {1}", _T("{Total usage}"), this._comparisonName) : string.Format("{0} ", _T("{Total usage}"));
							this._centralTotalUsageText = string.Format("{0}: {1}", sourcename,
								_F("{{0:####0.00} {3} = {1:###0.00} € = {2:###0.00} kg CO2}",
									central.totalusage + central.totalpeakusage -(central.totalproduction + central.totalpeakproduction),
									central.totalcosts + central.totalpeakcosts -(central.totalrevenue + central.totalpeakrevenue),
									central.totalemission + central.totalpeakemission,
									_T(unit)
									)
								);
						}
					}

					appliances.title = GraphTitle(appliances.isproduction);
					// central is null when no comparison series was made.
					this.gcChart.UpdateChart(appliances, central);


				}
				catch (Exception)
				{
				}
			}
			finally
			{
				Util.SetWaitCursor(false);
			}
			// Runs only for usage views, as the other views returned earlier. The 60 s interval
			// set here is replaced with 120 s by tmRefresh_Tick right after this returns. The
			// tmUsage_Tick call updates the labels without waiting for the usage timer.
			this.SetCurrentUsage();
			this.tmRefresh.Interval = 60000;
			this.tmRefresh.Start();
			this.tmUsage_Tick(null, null);
		}
		
		/// <summary>
		/// Rebuilds the cached lists and display names from the selected tree node and returns the
		/// new appliance list.
		/// </summary>
		List<PWAppliance> GetAppliances()
		{
			this._selectedName = null;
			if (this.tvAppliances.SelectedNode != null && this.tvAppliances.SelectedNode.Tag != null)
			{
				object o = this.tvAppliances.SelectedNode.Tag;
				if (o is PWClassObject)
				{
					PWClassObject obj = this.tvAppliances.SelectedNode != null && this.tvAppliances.SelectedNode.Tag is PWClassObject ? this.tvAppliances.SelectedNode.Tag as PWClassObject : null;
					// In tree mode room and group names are split by PWClassObject.SplitName and
					// only the last part is kept; flat mode and other objects use the whole Name.
					if (!this.ckFlatTree.Checked && (obj is PWRoom || obj is PWGroup))
					{
						IList<string> names = PWClassObject.SplitName(obj.Name);
						this._selectedName = names[names.Count - 1];
					}
					else
						this._selectedName = obj != null ? obj.Name : null;
				}
				// Tags that are strings, such as tree headings, take the node's text.
				if (o is string)
					this._selectedName = this.tvAppliances.SelectedNode.Text;
			}

			// With no node selected, all appliances count as selected.
			IList<PWAppliance> appliances = this.tvAppliances.SelectedNode != null ? this.tvAppliances.GetAppliances(this.tvAppliances.SelectedNode) : PWAppliance.List;
			List<PWAppliance> list;
			
			// The lock is taken on the list being replaced. It is released through the saved
			// reference, because _appliances points to the new list by then.
			Monitor.Enter(list = this._appliances);
			try
			{
				this._rooms = this.tvAppliances.GetRooms(this.tvAppliances.SelectedNode);
				this._senses = this.tvAppliances.GetModules(this.tvAppliances.SelectedNode, 5);
				this._senses.AddRange(this.tvAppliances.GetTriggerModules(this.tvAppliances.SelectedNode, 5));
				this._scans = this.tvAppliances.GetModules(this.tvAppliances.SelectedNode, 6);
				this._scans.AddRange(this.tvAppliances.GetTriggerModules(this.tvAppliances.SelectedNode, 6));
				this._appliances = new List<PWAppliance>(appliances);
				this._centrals = new List<PWAppliance>(appliances.Count);
				this._submeters = new List<PWAppliance>(appliances.Count);
				// Only "pwcentral" and "submeter" types are sorted out; other types stay only in
				// _appliances.
				foreach (PWAppliance appliance in appliances)
					switch (appliance.Type)
					{
						case "pwcentral": this._centrals.Add(appliance); break;
            			case "submeter": this._submeters.Add(appliance); break;
					}
				// Passes the new selection to the node information thread.
				Valnelix.Core.Threads.NodeInfoThread.SetPreferedAppliances(appliances);
			}
			finally
			{
				Monitor.Exit(list);
			}
			// Keeps a main meter available as default comparison even when the selection holds
			// none.
			if (this._centrals.Count == 0)
			{
				IList<PWAppliance> centrals = PWAppliance.ListByType("pwcentral");
				if (centrals.Count > 0)
					this._centrals.Add(centrals[0]);
			}
			if (this._selectedName == null)
			{
				// Fallback name: the only appliance's name, or a generic word when there are zero
				// or several.
				this._selectedName = this._appliances.Count == 1 ? this._appliances[0].Name : _T("{Appliances}");
			}

			this._comparisonName = this._comparisonObject != null ? this._comparisonObject.Name : "";
			return this._appliances;
		}

		/// <summary>
		/// Stores the date parts of the range for the next Init and stops both timers, so no
		/// refresh runs while the panel is hidden.
		/// </summary>
		public override void OnHide()
		{
			DateTime date = this.dpFrom.Value;

			Util.MainFromDate = date.Date;
			Util.MainUntilDate = this.dpUntil.Value.Date;
			this.tmUsage.Stop();
			this.tmRefresh.Stop();
		}

		// Triggers a refresh after a delay.
		private void TriggerRefresh(int delay)
		{
			// Each call stops and restarts the timer, so calls that come quickly move the refresh
			// back. Example: three changes 100 ms apart with a 200 ms delay lead to one refresh
			// 200 ms after the last change. The tree path and dates are stored now, at the time of
			// the call.
			if (this._timerBusy) return;
			
			this.tmRefresh.Stop();
			Util.MainTreePath = Valnelix.UI.Util.GetFullPath(this.tvAppliances.SelectedNode);
			Util.MainFromDate = this.dpFrom.Value.Date;
			Util.MainUntilDate = this.dpUntil.Value.Date;
			this.tmRefresh.Interval = delay;
			this.tmRefresh.Start();
		}

		// Triggers a refresh with a minimal delay. 
		// This way multiple user actions still result in only one update (the last one).
		private void TriggerRefresh()
		{
			// Changes made while the panel is initializing never schedule a refresh through this
			// overload.
			if (this.Initializing) return;
			
			this.TriggerRefresh(200);
		}
		
		/// <summary>
		/// Runs one refresh and then sets the timer to a 120 s cycle. The busy flag keeps
		/// TriggerRefresh and a second tick out while RefreshData runs.
		/// </summary>
		private void tmRefresh_Tick(object sender, System.EventArgs e)
		{
			if (this._timerBusy) return;
			
			_timerBusy = true;
			this.tmRefresh.Stop();
			// While a mouse button is held and no wheel step was made, the refresh is skipped. The
			// timer still restarts with 120 s, so a skipped refresh waits for the next trigger or
			// tick.
			if (this._mouseWheelUsed || Control.MouseButtons == MouseButtons.None)
			{
				this.RefreshData();
			}
			this.tmRefresh.Interval = 120000;
			this.tmRefresh.Start();
			
			this.SetCurrentUsage();
			
			_timerBusy = false;
		}

		/// <summary>
		/// Keeps the view combo in line with the selected node type. Example: on Costs the user
		/// selects a scan module, so Costs is saved and Movement is forced and locked. Selecting an
		/// appliance then switches back to the saved Costs and keeps the combo locked. Selecting a
		/// room unlocks it, restores Costs and clears the saved view.
		/// </summary>
		private void tvAppliances_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (this.Initializing) return;
            PWClassObject obj = this.tvAppliances.SelectedNode != null ? this.tvAppliances.SelectedNode.Tag as PWClassObject : null;
            if (obj is PWModule)
            {
				if (this._prevViewType == LogViewType.Undefined) this._prevViewType = (LogViewType)this.cbViewType.SelectedValue;
				PWModule module = obj as PWModule;
				// Sense modules force Climate, scan modules Movement, and any other module Usage;
				// changing SelectedValue raises cbViewType_SelectedIndexChanged, which rebuilds
				// the period list.
				this.cbViewType.SelectedValue = module.Type == PWModule.TYPE_SENSE ? LogViewType.ClimateChart : module.Type == PWModule.TYPE_SCAN ? LogViewType.Gantt : LogViewType.Usage;
				this.cbViewType.Enabled = false;
            }
			else if (obj is PWAppliance)
			{
				LogViewType viewType = (LogViewType)this.cbViewType.SelectedValue;
				// Appliances only have energy views, so any other view is replaced by the saved
				// energy view, or by Usage.
				if (viewType != LogViewType.Usage && viewType != LogViewType.Costs && viewType != LogViewType.CO2Emission)
				{
					if (this._prevViewType == LogViewType.Undefined) this._prevViewType = (LogViewType)this.cbViewType.SelectedValue;
					viewType = this._prevViewType == LogViewType.Usage || this._prevViewType == LogViewType.Costs || this._prevViewType == LogViewType.CO2Emission 
						? this._prevViewType : LogViewType.Usage;
					this.cbViewType.SelectedValue = viewType;
					this.cbViewType.Enabled = false;
				}
                else
                    this.cbViewType.Enabled = true;
            }
			else
			{
				this.cbViewType.Enabled = true;
				if (this._prevViewType != LogViewType.Undefined)
				{
					this.cbViewType.SelectedValue = this._prevViewType;
					this._prevViewType = LogViewType.Undefined;
				}
			}

			this.TriggerRefresh();
		}

		/// <summary>
		/// The export button is shown for usage, climate and movement views when exporting is
		/// enabled, and hidden for occupation or when nothing is selected.
		/// </summary>
		private void cbViewType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cbViewType.SelectedValue == null)
			{
				this.btExport.Visible = false;
				return;
			}
			else switch ((LogViewType)this.cbViewType.SelectedValue)
			{
				case LogViewType.Usage:
				case LogViewType.Costs:
				case LogViewType.CO2Emission:
				case LogViewType.ClimateChart:
				case LogViewType.Gantt:
					this.btExport.Visible = PWApplication.F_Export;
					break;
				default:
					this.btExport.Visible = false;
					break;
			}
			this.setupPeriodType();
			this.TriggerRefresh();
			
		}

		private void cbPeriodType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.TriggerRefresh();
		}
		/// <summary>
		/// Asks for a CSV file name based on the cleaned name and opens the chosen file. It returns
		/// null when the dialog is cancelled or an error was shown. The caller owns and closes the
		/// stream.
		/// </summary>
		private Stream AskExportFile(string name)
		{
			try {
				SaveFileDialog filedialog = new SaveFileDialog();
				filedialog.Filter = _T("{Dlg:CSV file filter}");
				filedialog.RestoreDirectory = false;
				filedialog.FileName = string.Format("{0}.csv", PWFile.CleanName(name));
				if (filedialog.ShowDialog() == DialogResult.OK)
					return filedialog.OpenFile();
			} catch (Exception err) {
				PWMessageBox.Show(this, _F("{Error:\n{0}}", err.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return null;
		}

		/// <summary>
		/// Energy views at Hour resolution get one block of rows per appliance; other periods get
		/// one summed row per period. Climate and movement have their own formats, and occupation
		/// writes nothing.
		/// </summary>
		private void btExport_Click(object sender, System.EventArgs e)
		{
			if (this.tvAppliances.SelectedNode == null) return;
			LogViewType viewType = (LogViewType)this.cbViewType.SelectedValue;
			switch (viewType)
			{
				case LogViewType.Usage:
				case LogViewType.Costs:
				case LogViewType.CO2Emission:
					LogPeriodType resolution = (LogPeriodType)this.cbPeriodType.SelectedValue;
					if (resolution == LogPeriodType.Hour)
						this.CreateCSVHoursPerAppliance(this._selectedName);
					else
						this.CreateCSV(this._selectedName);
					break;
				case LogViewType.ClimateChart:
					this.SaveClimateCSV(this._selectedName);
					break;
				case LogViewType.Gantt:
					this.SaveOnOffCSV(this._selectedName);
					break;
			}
		}

		/// <summary>
		/// Queries the climate data again, the same way RefreshData does, and writes one row per
		/// log time with temperature and humidity. The stream is closed after an error as well.
		/// </summary>
		private void SaveClimateCSV(string name)
		{
			if (this.cbPeriodType.SelectedValue == null || this.cbViewType.SelectedValue == null)
				return;
			Stream strm = this.AskExportFile(name);
			if (strm == null)
			{
				return;
			}
			else
				this.Parent.UseWaitCursor = true;
			try
			{
				int resolution = (int)(LogPeriodType)this.cbPeriodType.SelectedValue;

				/// Get sense logs by resolution type
				List<Hashtable> htsense = this._rooms.Count == 0
					? PWSenseLog.GetData(this._senses, this.dpFrom.Value, this.dpUntil.Value, resolution)
					: PWSenseLog.GetData(this._rooms, this.dpFrom.Value, this.dpUntil.Value, resolution);
				PWFormattedEnvironmentDataList data = PWSenseLog.FormatData(
					htsense, this.dpFrom.Value, this.dpUntil.Value,
					(LogPeriodType)this.cbPeriodType.SelectedValue,
					LogViewType.ClimateChart,
					LogDataType.Temperature | LogDataType.Humidity
					);
				// Reads the separator from the ExportSeperator setting, with the culture's list
				// separator passed to GetString. Every row is built with ';' and each ';' is
				// swapped for that separator. Example: with "," the header reads
				// "Date","Name","Temperature","Humidity".
				string seperator = PWSetting.GetByName("ExportSeperator").GetString(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				string header = "\"Date\";\"Name\";\"Temperature\";\"Humidity\"\r\n";
				if (seperator != ";")
					header = header.Replace(";", seperator);
				PWFile.WriteEncodedString(strm, header, PWSettings.Language);

                foreach (PWFormattedEnvironmentData item in data.list)
                {
                    // A row is left out when its temperature or its humidity is NaN.
                    if (double.IsNaN ( item.temperature) || double.IsNaN(item.humidity))
                        continue;
					// Example: 21.34 °C and 45.6 %H are written as "21.3" and "46".
					string line = string.Format("\"{0}\";\"{1}\";\"{2:.0}\";\"{3:0}\"\r\n",
						item.logdate.ToString("yyyy-MM-dd HH:mm"),
						name,
						item.temperature,
						item.humidity
						);
					if (seperator != ";")
						line = line.Replace(";", seperator);
					PWFile.WriteEncodedString(strm, line, PWSettings.Language);
				}
			}
			catch (Exception err)
			{
				PWMessageBox.Show(this, _F("{Error:\n{0}}", err.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (strm != null)
				strm.Close();
			this.Parent.UseWaitCursor = false;
		}


		/// <summary>
		/// Writes one row per on/off interval for each name in the movement data, always at hour
		/// resolution; the stream is closed after an error as well.
		/// </summary>
		private void SaveOnOffCSV(string name)
		{
			if (this.cbPeriodType.SelectedValue == null || this.cbViewType.SelectedValue == null)
				return;
			Stream strm = this.AskExportFile(name);
			if (strm == null)
			{
				return;
			}
			else
				this.Parent.UseWaitCursor = true;
			try
			{
				LogPeriodType resolution = (LogPeriodType)this.cbPeriodType.SelectedValue;

                List<Hashtable> htscans = this._rooms.Count == 0
                                ? PWScanLog.GetOnOffData(this._scans, this.dpFrom.Value, this.dpUntil.Value)
                                : PWScanLog.GetOnOffData(this._rooms, this.dpFrom.Value, this.dpUntil.Value);
                PWFormattedOnOffDataList data = PWScanLog.FormatOnOffData(htscans, dpFrom.Value, dpUntil.Value,
                    LogPeriodType.Hour,
                    LogViewType.Gantt,
                    LogDataType.OnOff | LogDataType.Presumption);

				string seperator = PWSetting.GetByName("ExportSeperator").GetString(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				string header = "\"Name\";\"On\";\"Off\";\"Minutes\"\r\n";
				if (seperator != ";")
					header = header.Replace(";", seperator);
				PWFile.WriteEncodedString(strm, header, PWSettings.Language);

				foreach (KeyValuePair<string, List<PWFormattedOnOffData>> kvp in data.list)
				{
					// Line breaks inside names become spaces, so each interval stays on one CSV
					// line.
					string name1 = kvp.Key.Replace("\n", " ");
					foreach (PWFormattedOnOffData item in kvp.Value)
					{
						string line = string.Format("\"{0:}\";\"{1:yyyy-MM-dd HH:mm}\";\"{2:yyyy-MM-dd HH:mm}\";\"{3:0}\"\r\n",
							name1,
							item.ondate,
							item.offdate,
							item.minutes
							);
						if (seperator != ";")
							line = line.Replace(";", seperator);
						PWFile.WriteEncodedString(strm, line, PWSettings.Language);
					}
				}
			}
			catch (Exception err)
			{
				PWMessageBox.Show(this, _F("{Error:\n{0}}", err.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (strm != null)
				strm.Close();
			this.Parent.UseWaitCursor = false;
		}


		/// <summary>
		/// Writes the hourly rows for every selected appliance to a stream the caller owns; the
		/// stream is not closed here. Each appliance is queried on its own, so every row can carry
		/// its name, type and room.
		/// </summary>
		public void SaveCSVHoursPerAppliance(Stream strm)
		{
			string seperator = Valnelix.Dal.PWSetting.GetByName("ExportSeperator").GetString(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
			string line = "\"Date\";\"Day\";\"Time\";\"Name\";\"Type\";\"Room\";\"RoomType\";\"kWh\";\"kgCO2\";\"Costs\"";
			line += ";\"peak_kWh\";\"peak_kgCO2\";\"peak_Costs\";\"offpeak_kWh\";\"offpeak_kgCO2\";\"offpeak_Costs\"";
			line += ";\"prod_kWh\";\"Revenue\";\"peak_prod_kWh\";\"peak_Revenue\";\"offpeak_prod_kWh\";\"offpeak_Revenue\"\r\n";
			if (seperator != ";")
				line = line.Replace(";", seperator);
			PWFile.WriteEncodedString(strm, line, PWSettings.Language);

			// Same tariff-type choice as in RefreshData: the shared type, or Electricity as soon
			// as one appliance differs.
			LogDataType logDataType = LogDataType.Electricity;
			if (_appliances.Count > 0)
			{
				logDataType = (LogDataType)_appliances[0].TariffType;
				for (int i = 1; i < _appliances.Count; i++)
				{
					if (_appliances[i].TariffType != (int)logDataType && _appliances[i].TariffType != (int)logDataType)
					{
						logDataType = LogDataType.Electricity;
						break;
					}
				}
			}
			foreach (PWAppliance appliance in _appliances)
			{
				List<PWAppliance> l = new List<PWAppliance>(1);
				l.Add(appliance);
				List<Hashtable> htappliances = PWApplianceLog.GetData(l, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType);
				PWFormattedLogDataList data = PWApplianceLog.FormatData(
					htappliances,
					(LogPeriodType)this.cbPeriodType.SelectedValue,
					(LogViewType)this.cbViewType.SelectedValue,
					logDataType);

				string Room_name = appliance.Room == null ? "" : appliance.Room.Name;
				string Room_type = appliance.Room == null ? "" : appliance.Room.Type;

				foreach (PWFormattedLogData item in data.list)
				{
					// The total columns add peak and off-peak parts, and the next block splits
					// them into peak and off-peak, with the plain fields as the off-peak part. The
					// custom format ".0000" omits a zero integer part: 0.25 becomes ".2500" and
					// 3.5 becomes "3.5000".
					string first = string.Format("\"{0}\";\"{1}\";\"{2}\";\"{3}\";\"{4}\";\"{5}\";\"{6}\";\"{7:.0000}\";\"{8:.0000}\";\"{9:.000}\"",
						item.date.Date.ToString("yyyy-MM-dd"),
						item.date.Date.ToString("ddd"),
						item.date.ToString("HH:mm"),
						appliance.Name,
						appliance.Type,
						Room_name,
						Room_type,
						item.usage + item.peakusage,
						item.co2emission + item.peakco2emission,
						item.costs + item.peakcosts
						);
					string first_a = string.Format("\"{0:.0000}\";\"{1:.0000}\";\"{2:.000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.000}\"",
						item.peakusage,
						item.peakco2emission,
						item.peakcosts,
						item.usage,
						item.co2emission,
						item.costs
						);
					string second = string.Format(";\"{0:.0000}\";\"{1:.000}\";\"{2:.0000}\";\"{3:.000}\";\"{4:.0000}\";\"{5:.000}\"",
						item.production + item.peakproduction,
						item.revenue + item.peakrevenue,
						item.peakproduction,
						item.peakrevenue,
						item.production,
						item.revenue
						);


					// first_a follows after one separator, and second already starts with its own
					// ';'.
					line = string.Format("{0};{1}{2}\r\n", first, first_a, second);
					if (seperator != ";")
						line = line.Replace(";", seperator);
					PWFile.WriteEncodedString(strm, line, PWSettings.Language);
				}
			}
		}

		/// <summary>
		/// Both timers are paused so no refresh runs while the export dialog and writing are busy.
		/// They are restarted even after an error or an early return.
		/// </summary>
		public void CreateCSVHoursPerAppliance(string name)
		{
			if (!Valnelix.Core.PWApplication.F_Export) return;
			this.tmUsage.Stop();
			this.tmRefresh.Stop();
			try
			{
				// Returns from inside the try still run the finally block, which restarts both
				// timers.
				if (this.cbPeriodType.SelectedValue == null || this.cbViewType.SelectedValue == null) return;
				Stream strm = this.AskExportFile(name);
				if (strm == null) return;
				this.Parent.UseWaitCursor = true;
				this.SaveCSVHoursPerAppliance(strm);

				strm.Close();
			}
			catch (Exception err)
			{
				PWMessageBox.Show(this, err.Message);
			}
			finally
			{
				this.Parent.UseWaitCursor = false;
				this.tmUsage.Start();
				this.tmRefresh.Start();
			}
		}
		/// <summary>
		/// Writes one summed row per period for all selected appliances together, always from the
		/// appliance log. The timers are paused the same way as in CreateCSVHoursPerAppliance.
		/// </summary>
		public void CreateCSV(string name)
		{
			if (!Valnelix.Core.PWApplication.F_Export) return;
			this.tmUsage.Stop();
			this.tmRefresh.Stop();
			try
			{
				if (this.cbPeriodType.SelectedValue == null || this.cbViewType.SelectedValue == null) return;
				Stream strm = this.AskExportFile(name);
				if (strm == null) return;

				string seperator = Valnelix.Dal.PWSetting.GetByName("ExportSeperator").GetString(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
				LogDataType logDataType = LogDataType.Electricity;
				if (_appliances.Count > 0)
				{
					logDataType = (LogDataType)_appliances[0].TariffType;
					for (int i = 1; i < _appliances.Count; i++)
					{
						if (_appliances[i].TariffType != (int)logDataType && _appliances[i].TariffType != (int)logDataType)
						{
							logDataType = LogDataType.Electricity;
							break;
						}
					}
				}
				List<Hashtable> htappliances = PWApplianceLog.GetData(this._appliances, this.dpFrom.Value, this.dpUntil.Value, (int)logDataType);
				PWFormattedLogDataList data = PWApplianceLog.FormatData(
					htappliances,
					(LogPeriodType)this.cbPeriodType.SelectedValue,
					(LogViewType)this.cbViewType.SelectedValue,
					logDataType);

				// The first column is named after the data's resolution; any other resolution
				// keeps "??".
				string resolution = "??";
				switch (data.resolution)
				{
					case LogPeriodType.Hour: resolution = "{Time}"; break;
					case LogPeriodType.Day: resolution = "{Date}"; break;
					case LogPeriodType.Week: resolution = "{Week}"; break;
					case LogPeriodType.Month: resolution = "{Month}"; break;
					case LogPeriodType.Year: resolution = "{Year}"; break;
				}
				resolution = _T(resolution);

				string header = string.Format("\"{0}\";\"Name\";\"kWh\";\"kgCO2\";\"Costs\"", resolution);
				header += ";\"peak_kWh\";\"peak_kgCO2\";\"peak_Costs\";\"offpeak_kWh\";\"offpeak_kgCO2\";\"offpeak_Costs\"";
				header += ";\"prod_kWh\";\"Revenue\";\"peak_prod_kWh\";\"peak_Revenue\";\"offpeak_prod_kWh\";\"offpeak_Revenue\"\r\n";
				if (seperator != ";")
					header = header.Replace(";", seperator);
				PWFile.WriteEncodedString(strm, header, PWSettings.Language);
				foreach (PWFormattedLogData item in data.list)
				{
					string period = "??";
					// Hour rows get the ISO date and time and day rows the ISO date. Week rows get
					// the item's index, month rows the year-month part of the ISO date, and year
					// rows the four-digit year.
					switch (data.resolution)
					{
						case LogPeriodType.Hour: period = Valnelix.Util.PWFormat.ISODateTimeString(item.date); break;
						case LogPeriodType.Day: period = Valnelix.Util.PWFormat.ISODateString(item.date); break;
						case LogPeriodType.Week: period = item.index.ToString(); break;
						case LogPeriodType.Month: period = Valnelix.Util.PWFormat.ISODateString(item.date).Substring(0, 7); break;
						case LogPeriodType.Year: period = item.date.ToString("yyyy"); break;
					}
					// Placeholder 0 is not used by the format, so the null first argument is never
					// written.
					string first = string.Format("\"{1}\";\"{2:.0000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.0000}\"",
						null,
						period,
						name,
						item.usage + item.peakusage,
						item.co2emission + item.peakco2emission,
						item.costs + item.peakcosts
						);
					string second = string.Format(";\"{0:.0000}\";\"{1:.0000}\";\"{2:.0000}\";\"{3:.0000}\";\"{4:.0000}\";\"{5:.0000}\"",
						item.peakusage,
						item.peakco2emission,
						item.peakcosts,
						item.usage,
						item.co2emission,
						item.costs
						);
					string third = string.Format(";\"{0:.0000}\";\"{1:.000}\";\"{2:.0000}\";\"{3:.000}\";\"{4:.0000}\";\"{5:.000}\"",
						item.production + item.peakproduction,
						item.revenue + item.peakrevenue,
						item.peakproduction,
						item.peakrevenue,
						item.production,
						item.revenue
						);


					// The header variable is reused for every data row.
					header = string.Format("{0}{1}{2}\r\n", first, second, third);
					if (seperator != ";")
						header = header.Replace(";", seperator);
					PWFile.WriteEncodedString(strm, header, PWSettings.Language);
				}
				strm.Close();
			}
			catch (Exception err)
			{
				PWMessageBox.Show(this, err.Message);
			}
			finally
			{
				this.tmUsage.Start();
				this.tmRefresh.Start();
			}
		}

		/// <summary>
		/// Asks for fresh usage of the selected appliances and schedules a redraw. With only Shift
		/// or only Ctrl held it also checks the modules under the selection for missing history
		/// from the start date, reprocesses them and waits 2 s before the redraw.
		/// </summary>
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			Util.SetWaitCursor(true);
			PWCore.QueryUsage(this._appliances);
			int entries = 0;
            Boolean fshift = Control.ModifierKeys == Keys.Shift;
            Boolean fctrl = Control.ModifierKeys == Keys.Control;
            if (fshift || fctrl)
            {
                List<PWModule> modules = this.tvAppliances.GetModules(this.tvAppliances.SelectedNode, -1);
                foreach (PWModule module in modules)
                {
                    if (module != null)
                    {
                        if (module.Online || module.IsSedSensor)
                        {
                            // Only online modules and those marked IsSedSensor are counted, and
                            // only counts above 1 are added. Example: counts 1, 3 and 0 give 3, so
                            // the message says data is being acquired.
                            int missing = PWModuleLog.GetMissingHistoryEntries(module, this.dpFrom.Value);
                            if (missing > 1)
                                entries += missing;
                        }
                        PWModuleLog.ReprocessModule(module, this.dpFrom.Value);
                    }
                }
                TriggerRefresh(2000);
            }
            else
				TriggerRefresh();
			Util.SetWaitCursor(false);
            if (fshift || fctrl)
            {
                if (entries == 0)
                {
                    PWMessageBox.Show(this, "{No missing log data.}");
                }
                else
                {
                    PWMessageBox.Show(this, "{Source is verifying and acquiring missing data.}");
                }
            }
		}

		/// <summary>
		/// Passes the tree to Util.Trigger with true; the Off button passes false.
		/// </summary>
		private void btSwitchOn_Click(object sender, System.EventArgs e)
		{
			Util.Trigger(this.tvAppliances, true);
		}

		private void btSwitchOff_Click(object sender, System.EventArgs e)
		{
			Util.Trigger(this.tvAppliances, false);
		}
		/// <summary>
		/// Rebuilds the tree from the global lists and tries to keep the selection. The old node is
		/// looked up by path, then by object. Failing that, the "appliances" node and then the
		/// first node are selected. The comparison combo is rebuilt at the end.
		/// </summary>
		private void btRefreshTree_Click(object sender, System.EventArgs e)
		{
			List<string> oldpath = this.tvAppliances.SelectedNode != null ? PWLevelTreeView.GetPath(this.tvAppliances.SelectedNode) : null;
            PWClassObject oldnode = this.tvAppliances.SelectedNode != null ? tvAppliances.SelectedNode.Tag as PWClassObject : null;

			this.tvAppliances.Clear();
			this.tvAppliances.HasTrunk = true;
			// One main meter gets the singular heading key, several the plural one.
			if (PWAppliance.ListByType("pwcentral").Count == 1)
				this.tvAppliances.LoadMainmeters(PWAppliance.List, "Main_meter");
			else if (PWAppliance.ListByType("pwcentral").Count > 0)
				this.tvAppliances.LoadMainmeters(PWAppliance.List, "Main_meters");
			if (PWAppliance.ListByType("submeter").Count > 0)
				this.tvAppliances.LoadSubmeters(PWAppliance.List, "Submeters");
			this.tvAppliances.LoadRooms(PWRoom.List, "Rooms", true);
			this.tvAppliances.LoadGroups(PWGroup.List, "Groups", true);
			this.tvAppliances.LoadAppliances(PWAppliance.List, "Appliances");

			if (PWApplication.F_MultipleNetworks && PWNetwork.List.Count > 1)
			{
				this.tvAppliances.LoadNetworks(PWNetwork.List, "Networks", true);
			}

            if (oldpath != null) 
                this.tvAppliances.SelectedNode = PWLevelTreeView.FindNode(this.tvAppliances, oldpath);
            if (this.tvAppliances.SelectedNode == null && oldnode != null) 
                this.tvAppliances.SelectedNode = PWLevelTreeView.FindNode(this.tvAppliances, oldnode);
			if (this.tvAppliances.SelectedNode == null)
			{
				this.tvAppliances.SelectedNode = this.tvAppliances.Nodes["appliances"];
			}
			if (this.tvAppliances.SelectedNode == null) 
				this.tvAppliances.SelectedNode = this.tvAppliances.Nodes[0];
			if (this.tvAppliances.SelectedNode != null) 
			{
				this.tvAppliances.SelectedNode.Expand();
				this.tvAppliances.SelectedNode.EnsureVisible();
            }
            this.SetComparisonItems();
		}

		/// <summary>
		/// Fills the comparison combo with "none" (value ""), the first main meter and the current
		/// comparison object when it is another one. The current choice is saved before Data is
		/// assigned and restored after it, because the combo handler rewrites _comparisonObject
		/// when the selection changes. A value not found in the list selects "none".
		/// </summary>
		private void SetComparisonItems()
		{
			if (this.Initializing) return;
			PWClassObject selected = this._comparisonObject;
			List<PWItem> items = new List<PWItem>();
			items.Add(new PWItem("", _T("{- none -}")));

			IList<PWAppliance> centrals = PWAppliance.ListByType("pwcentral");
			PWAppliance central = centrals.Count > 0 ? centrals[0] : null;
			if (central != null)
			{
				items.Add(new PWItem(central, central.Name));
			}

			if (this._comparisonObject != null && this._comparisonObject != central)
			{
				items.Add(new PWItem(this._comparisonObject, this._comparisonObject.Name));
			}
			this.cbComparativeObject.Data = items;
			this._comparisonObject = selected;
			if (this._comparisonObject != null)
				this.cbComparativeObject.SelectedValue = this._comparisonObject;
			if (this.cbComparativeObject.SelectedValue == null)
				this.cbComparativeObject.SelectedIndex = 0;
		}

		/// <summary>
		/// Computes the current-usage texts for the selection and the comparison set. The usage
		/// timer is paused while this runs and restarted only if it was running. Whatever happens,
		/// the interval is set back to 5 s and pnUsage is widened to fit both labels, with 400 as
		/// the minimum width.
		/// </summary>
		void SetCurrentUsage()
		{
			bool run = this.tmUsage.Enabled;
			if (run)
				this.tmUsage.Stop();
			try
			{
                if (this.ShowClimate)
                {
                    List<PWModule> mods = this.tvAppliances.GetModules(this.tvAppliances.SelectedNode, 5);
                    double curtemp = 0;
                    double curhumi = 0;
                    int n = 0;
                    foreach (PWModule mod in mods)
                    {
                        // A sense module counts only if last seen less than twice its log interval
                        // ago. Example: with an interval of 5 it is counted when seen 7 min ago
                        // and left out when seen 12 min ago.
                        if (mod.IsSense && ((mod.LastSeenSeconds / 60) < (mod.GetLogInterval() * 2)))
                        {
                            curtemp += mod.Temperature;
                            curhumi += mod.Humidity;
                            n++;
                        }
                    }
                    // Shown only when the summed humidity is above 0; the averages divide by the
                    // number of modules counted.
                    if (curhumi > 0)
                        this.lbCurrentUsage.Text = _F("{Last: T = {0:0.0} °C, H = {1:0} %H}", curtemp / n, curhumi / n);
                    else
                        this.lbCurrentUsage.Text = _T("{No recent data}");
                    return;
                }
				else if (ShowGantt || ShowOccupation)
				{
					this.lbCurrentUsage.Text = "";
					return;
				}

				// 0 means that no selected appliance has the electricity tariff type; one such
				// appliance is enough for the usage line.
				LogDataType logDataType = 0;
				foreach (PWAppliance appliance in this._appliances)
					if (appliance.TariffType == (int)LogDataType.Electricity)
						logDataType = (LogDataType)appliance.TariffType;
				if (logDataType == 0)
				{
					// not electricity
					this.lbCurrentUsage.Text = "";
					return;
				}

				PWFormattedLogDataList data = PWAppliance.GetAccumulatedUsage(this._appliances);
				PWTariff tariff = PWTariff.GetByDate(DateTime.Today, data.isproduction ? LogDataType.ElectricityProduction : LogDataType.Electricity);

				double U, TW, TCO2;
				// Without a tariff for today the texts are not rewritten, so the labels keep their
				// previous values.
				if (tariff.Id == 0)
					U = TW = TCO2 = 0;
				else
				{
					U = (data.totalusage - data.totalproduction);
					// Net watts are turned into a daily value: 24 h × kW × the peak or normal
					// tariff of today. Example: 1500 W at 0.20 gives 24 × 1.5 × 0.2 = 7.20 €/day
					// and is shown as 1.50 kW, since |U| is above 999. 800 W would be shown as 800
					// W.
					TW = 24.0 * (U / 1000.0) * ((tariff.IsPeakTime(DateTime.Today)) ? tariff.PeakTariff : tariff.Tariff);
					TCO2 = 24.0 * (U / 1000.0) * tariff.CO2PerkWh;
					// For production the power and cost are shown with the sign flipped and the
					// CO2 value as computed. The comparison set is priced with the same tariff.
					if (this._showComparisonGraph)
					{
						if (data.isproduction)
							this._applianceUsageText = string.Format("{0} {1}: {2}", _T("{Current production}"), this._selectedName,
								_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
									System.Math.Abs(U) > 999 ? -U / 1000.0 : -U, -TW, TCO2));
						else
							this._applianceUsageText = string.Format("{0} {1}: {2}", _T("{Current usage}"), this._selectedName,
								_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
									System.Math.Abs(U) > 999 ? U / 1000.0 : U, TW, TCO2));

						IList<PWAppliance> comparativeAppliances = GetComparativeAppliances(this._appliances);
						if (comparativeAppliances.Count > 0)
						{
							PWFormattedLogDataList central = PWAppliance.GetAccumulatedUsage(comparativeAppliances);
							U = (central.totalusage - central.totalproduction);
							TW = 24.0 * (U / 1000.0) * ((tariff.IsPeakTime(DateTime.Today)) ? tariff.PeakTariff : tariff.Tariff);
							TCO2 = 24.0 * (U / 1000.0) * tariff.CO2PerkWh;
							if (central.isproduction)
								this._centralUsageText = string.Format("{0} {1}: {2}", _T("{Current production}"), this._comparisonName,
									_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
										System.Math.Abs(U) > 999 ? -U / 1000.0 : -U, -TW, TCO2));
							else
								this._centralUsageText = string.Format("{0} {1}: {2}", _T("{Current usage}"), this._comparisonName,
									_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
										System.Math.Abs(U) > 999 ? U / 1000.0 : U, TW, TCO2));
						}
						else
							this._centralUsageText = null;
					}
					else if (data.isproduction)
						this._applianceUsageText = string.Format("{0}: {1}", _T("{Current production}"),
							_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
								System.Math.Abs(U) > 999 ? -U / 1000.0 : -U, -TW, TCO2)
							);
					else
						this._applianceUsageText = string.Format("{0}: {1}", _T("{Current usage}"),
							_F(System.Math.Abs(U) > 999 ? "{{0:####0.00} kW = {1:###0.00} €/day = {2:###0.00} kg CO2/day}" : "{{0:####0} W = {1:###0.00} €/day = {2:###0.00} kg CO2/day}",
									System.Math.Abs(U) > 999 ? U / 1000.0 : U, TW, TCO2));
				}
			}
			finally
			{
				if (run)
					this.tmUsage.Start();
				this.tmUsage.Interval = 5000;

				int maxwidth = Math.Max(lbCurrentUsage.Left + lbCurrentUsage.Width, lbTotalUsage.Left + lbTotalUsage.Width);
				this.pnUsage.Width = Math.Max(400, maxwidth);
			}

		}

		/// <summary>
		/// Runs every 5 s and is also called by RefreshData. Climate, movement and occupation leave
		/// the labels as SetCurrentUsage and RefreshData set them.
		/// </summary>
		private void tmUsage_Tick(object sender, System.EventArgs e)
		{
			this.SetCurrentUsage();
			if (this.ShowClimate || this.ShowGantt || this.ShowOccupation)
				return;
			if (this._showComparisonGraph)
			{
				// With a comparison the labels switch between the selection and the comparison set
				// on each tick; if the comparison text is null, the selection is always shown.
				this._usageToggleShowCentral = this._centralUsageText != null && !this._usageToggleShowCentral;
				this.lbCurrentUsage.Text = this._usageToggleShowCentral ? this._centralUsageText : this._applianceUsageText;
				this.lbTotalUsage.Text = this._usageToggleShowCentral ? this._centralTotalUsageText : this._appliancesTotalUsageText;
			}
			else
			{
				this.lbCurrentUsage.Text = this._applianceUsageText;
				this.lbTotalUsage.Text = this._appliancesTotalUsageText;
			}
		}

		/// <summary>
		/// Switches the tree between flat and grouped layout, rebuilds it and stores the choice
		/// unless the panel is initializing.
		/// </summary>
		private void ckFlatTree_CheckedChanged(object sender, System.EventArgs e)
		{
			this.tvAppliances.Flat = this.ckFlatTree.Checked;
			this.tvAppliances.GroupAppliancesPerType = !this.ckFlatTree.Checked;
			this.btRefreshTree_Click(null, null);
			if (!this.Initializing) PWSetting.GetByName("GraphsShowFlatTree").Bool = this.tvAppliances.Flat;
		}

		/// <summary>
		/// Selecting the same object again does nothing. The "none" item's value is a string, not a
		/// PWClassObject, so it clears the comparison and turns the second series off.
		/// </summary>
		private void cbComparativeObject_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.Initializing) return;
			object val = this.cbComparativeObject.SelectedValue;
			if (val == this._comparisonObject) return;
			this._comparisonObject = val as PWClassObject;
			if (val == null || this._comparisonObject == null)
				this._showComparisonGraph = false;
			else
				this._showComparisonGraph = true;			
			this.TriggerRefresh();

		}

		/// <summary>
		/// Also runs when the picker loses focus. TriggerRefresh stores the dates before the end
		/// date is pushed forward below; RefreshData reads the pickers when the timer fires, by
		/// which time both are in order.
		/// </summary>
		private void dpFrom_CloseUp(object sender, System.EventArgs e)
		{
			this.TriggerRefresh();
			if (this.dpFrom.Value > this.dpUntil.Value)
				this.dpUntil.Value = this.dpFrom.Value;
		}

		/// <summary>
		/// Also runs on leaving the picker; an end date before the start pulls the start back to it
		/// before the refresh is scheduled.
		/// </summary>
		private void dpUntil_CloseUp(object sender, System.EventArgs e)
		{
			if (this.dpUntil.Value < this.dpFrom.Value)
				this.dpFrom.Value = this.dpUntil.Value;
			this.TriggerRefresh();
		}
	}
}
