/*
 * Shows a wizard page that lists the updatable modules of the current network, marks which ones
 * have a firmware update pending, and waits for those modules to come online before the user may
 * continue. On show, the page rebuilds ModulesToUpdate, removes skip status from pending updates
 * and fills the list. tmStatus then runs a small state machine. It starts the node query, polls
 * until no offline module with an update remains or 60 seconds pass, then enables Next and may
 * advance on its own. tmInfoUpdate takes the queued RefreshedModules under a lock and refreshes
 * their rows. _offlineModules is filled on show, shrinks as modules report online, and is checked
 * before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Valnelix.Core;
using Valnelix.Core.Threads;
using PWModuleType = Valnelix.IO.DataTypes.PWModuleType;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Net;
using Valnelix.UI;
using Valnelix.UI.Popups;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Controls;

namespace ObteRen.Pages
{
	public class FirmwareCheckPage : UpdateWizardPage
	{
		/// <summary>
		/// Modules with an update pending that were offline, or whose appliance was not in the
		/// network, when the page was shown. Entries are removed as the modules report online, and
		/// the count drives both the status text and the warning on Next.
		/// </summary>
		List<PWModule> _offlineModules = new List<PWModule>();
		/// <summary>
		/// Step of the tmStatus state machine: 0 starts the node query, 1 waits for offline
		/// modules, 2 enables Next. It is reset to 0 on each show and whenever the network has to
		/// be reopened.
		/// </summary>
		int _status = 0;
		private System.ComponentModel.IContainer components;
		PWListView lvModules;
		System.Windows.Forms.Timer tmStatus;
		/// <summary>
		/// Set when querying starts in step 0; step 1 enables Next once more than 60 seconds have
		/// passed since then.
		/// </summary>
		DateTime _queryStartTime;
		PWRtfBox rtfText;

		public FirmwareCheckPage() : base()
		{
			InitializeComponent();

			lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32); // hack to prevent resizing
			lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20); // hack to prevent resizing
		}

		private void FirmwareCheckPage_OnShow(object sender, HandledEventArgs e)
		{
			_status = 0;

			// When the page is not visible, the status timer is stopped, the refresh handler is
			// detached and the rest is skipped.
			if (!this.Visible)
			{
				tmStatus.Stop();
				tmInfoUpdate.Tick -= new EventHandler(tmInfoUpdate_Tick);
				return;
			}

			// Columns are added only the first time; the network column exists only when multiple
			// networks are enabled.
			if (lvModules.Columns.Count == 0)
			{
				lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null); 
				lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null); 
				lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("newfirmware", _T("{New}"), 70, HorizontalAlignment.Left, null); 
				lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
				lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
				if (PWApplication.F_MultipleNetworks)
                    lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
			}
			
			lvModules.Items.Clear();
			ModulesToUpdate.Clear();


            foreach (PWModule m in AllUpdatableModules)
            {
                // Only modules with a non-negative type on this page's network are taken, each
                // once.
                if (m.Type >= 0 && m.Network == this.Network && !ModulesToUpdate.Contains(m))
                {
                    PWFirmwareUpdate u = PWPortal.GetFirmwareUpdate(m);
                    if (u != null && u.IsSkipped)
                    {
                        // remove skip-status
                        PWPortal.FirmwareUpdates.Remove(m);
                    }
                    ModulesToUpdate.Add(m);
                }
            }

			_offlineModules.Clear();
			// Attached here and detached when the page hides, so queued refreshes are applied only
			// while the page is shown.
			tmInfoUpdate.Tick += new EventHandler(tmInfoUpdate_Tick);

			foreach (PWModule m in ModulesToUpdate)
			{
				if (m.Type >= 0)
				{
					// For types above CirclePlus the online state is cleared, so it has to be
					// confirmed again by a new report.
					if (m.Type > (int)PWModuleType.CirclePlus)
                    {
                        m.ClearOnline();
                    }

					if (PWPortal.GetFirmwareUpdate(m) != null) // if an update is available
					{
						// A module counts as offline only when an update is pending for it;
						// modules without an update never hold the page back.
						if (!m.Online || (m.Appliance != null && m.Appliance.NotInNetwork))
						{
							_offlineModules.Add(m);
						}
					}

					PWCore_onModuleInfoUpdate(m); //Add to list
				}
			}
			// Replaces the designer's 400 ms interval.
			tmStatus.Interval = 500;
			tmStatus.Start();

            // Next is enabled later by the status timer, once all offline modules are back or
            // after 60 seconds.
            this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Cancel; // cannot advance yet
		}

		void tmInfoUpdate_Tick(object sender, EventArgs e)
		{
			if (!this.Visible || RefreshedModules.Count == 0)
                return;

            List<PWModule> toupdate;
            // The queue is copied and cleared under the lock so rows are refreshed outside it;
            // modules queued meanwhile wait for the next tick.
            lock (RefreshedModules)
            {
                toupdate = new List<PWModule>(RefreshedModules);
                RefreshedModules.Clear();
            }
            foreach (PWModule mod in toupdate)
            {
                if (mod.Network == Network) //geen updates voor modules uit verkeerd netwerk aanbieden anders zet je mem data ook in verkeerde netwerk
                PWCore_onModuleInfoUpdate(mod);
            }
		}

		/// <summary>
		/// Refreshes one module's row and keeps _offlineModules current. Modules that are not
		/// selected, or that get no row, are ignored, and modules without a pending update are
		/// greyed out. An online module leaves the offline list, and when the update has an image
		/// the New column shows its date. Any exception is swallowed, so a bad row does not break
		/// the timer tick or double click that called this.
		/// </summary>
		void PWCore_onModuleInfoUpdate(PWModule mod)
		{
			try
			{
				if (!ModulesToUpdate.Contains(mod))
                    return;

                ListViewItem item = Valnelix.UI.Util.AddModuleItem(lvModules, mod);

				if (item == null)
                    return;

				PWFirmwareUpdate fw = PWPortal.GetFirmwareUpdate(mod);
				if (fw == null)
				{
					item.ForeColor = Color.LightGray;
					return;
				}

				if (mod.Online) //mod.checkOnline heeft kennelijk firmware versie opgehaald
				{
					_offlineModules.Remove(mod); //moudle is online dus kan uit lijst offline

					//Update firmare column
					if (fw != null && fw.ImageSize > 0)
                        item.SubItems["newfirmware"].Text = fw.FirmwareDate; //datum van module met nieuwere firmware
				}
			}

			catch
			{
				// Kill the exception...
			}

        }

		private void FirmwareCheckPage_BeforeNextPage(object sender, CancelEventArgs e)
		{
			// With, say, 2 of 5 modules offline, the message reads "2 of 5 modules offline"; any
			// answer other than Yes keeps the wizard on this page.
			if (_offlineModules.Count > 0)
			{
				if (PWMessageBox.Show(this, _F("{{0} of {1} modules offline. Continue update?}", _offlineModules.Count, ModulesToUpdate.Count), // Message
					MessageBoxButtons.YesNo, // Buttons
					MessageBoxIcon.Warning) // icon
					!= DialogResult.Yes) // Message conditie
					e.Cancel = true;
			}
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// Skipped while hidden or while a modal box is open; the timer is stopped during a
			// step and restarted after it, so steps never overlap.
			if (!this.Visible || PWMessageBox.IsShowingModal) return;
			tmStatus.Stop();

			switch (_status)
			{
				case 0: // start nodequery

                    //Restart reading moduledata with stick
                    AcceptModulesThread.StopThread(Network);
					Wizard.Status = "{Querying nodes...}";
					AcceptModulesThread.StartThread(Network); // restart accepting acceptnode messages

                    //Read module info

                    foreach (PWModule m in ModulesToUpdate)
					{
                        AcceptModulesThread.AddAllowed(Network, m.MACAddress);
                        PWCore_onModuleInfoUpdate(m);
					}
					_queryStartTime = DateTime.Now;
					_status++;
					break;

				case 1: // check offline modules
					// On a lost connection the network is reopened and the state returns to 0, so
					// the query starts over.
					if (!PWCore.IsNetworkOpen(Network))
					{
						Wizard.Status = "{Reconnecting with MC...}";
						ReopenNetwork(10);
						_status = 0;
						break;
					}

                    if (!AcceptModulesThread.IsThreadRunning(Network))
                    {
                        AcceptModulesThread.StartThread(Network);
                    }
					
                    int total = ModulesToUpdate.Count;
					Wizard.Status = _F("{Querying nodes. {0} of {1} online...}", total - _offlineModules.Count, total);

					// After 60 seconds the user may continue with modules still offline;
					// BeforeNextPage then asks for confirmation.
					if (DateTime.Now.Subtract(_queryStartTime).TotalSeconds > 60)
                        Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.Next; //enable next button

					if (_offlineModules.Count <= 0)
					{
						Wizard.Status = "{All nodes online.}";
						_status++;
					}
					break;

				case 2:
                    Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.Next; //enable next button
                    // With automatic updating the page advances on its own once all modules are
                    // online.
                    if (AutoUpdate)
						Wizard.ToNextPage();
					break;

				default:
					break;
			}

			tmStatus.Start();
		}

		/// <summary>
		/// Opens the settings of the first selected module, then refreshes its row.
		/// </summary>
		private void lvModules_DoubleClick(object sender, System.EventArgs e)
		{
			if (lvModules.SelectedItems.Count == 0) return;
			PWModule mod = Valnelix.UI.Util.GetModule(lvModules.SelectedItems[0]);

			SettingsPopup.ShowSettings(this, mod);
            PWCore_onModuleInfoUpdate(mod);
		}

		#region Designer stuff

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing the designer container also disposes both timers it owns.
			if( disposing )
			{
				if ( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lvModules = new Valnelix.UI.Controls.PWListView();
			this.tmStatus = new System.Windows.Forms.Timer(this.components);
			this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
			this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// lvModules
			// 
			this.lvModules.AllowColumnReorder = true;
			this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lvModules.ItemType = null;
			this.lvModules.Location = new System.Drawing.Point(4, 103);
			this.lvModules.Name = "lvModules";
			this.lvModules.Size = new System.Drawing.Size(492, 167);
			this.lvModules.SortColumn = 0;
			this.lvModules.TabIndex = 1;
			this.lvModules.UseCompatibleStateImageBehavior = false;
			this.lvModules.View = System.Windows.Forms.View.Details;
			this.lvModules.DoubleClick += new System.EventHandler(this.lvModules_DoubleClick);
			// 
			// tmStatus
			// 
			this.tmStatus.Interval = 400;
			this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
			// 
			// rtfText
			// 
			this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtfText.ForeColor = System.Drawing.Color.Black;
			this.rtfText.Location = new System.Drawing.Point(4, 0);
			this.rtfText.Name = "rtfText";
			this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Checking modules and their firmware\\fs16 .\\}\\b\\fs17\\par\r\n}\r\n";
			this.rtfText.Size = new System.Drawing.Size(492, 103);
			this.rtfText.TabIndex = 44;
			// 
			// tmInfoUpdate
			// 
			this.tmInfoUpdate.Enabled = true;
			this.tmInfoUpdate.Interval = 200;
			// 
			// FirmwareCheckPage
			// 
			this.Controls.Add(this.rtfText);
			this.Controls.Add(this.lvModules);
			this.Name = "FirmwareCheckPage";
			this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FirmwareCheckPage_BeforeNextPage);
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FirmwareCheckPage_OnShow);
			this.ResumeLayout(false);

        }
		/// <summary>
		/// Enabled from creation with a 200 ms interval; FirmwareCheckPage_OnShow attaches its Tick
		/// handler while the page is visible.
		/// </summary>
		internal System.Windows.Forms.Timer tmInfoUpdate;

		#endregion
	}
}
