using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Special;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / System: the networks with their port, coordinator and number of modules;
	/// double-click or Alt+Enter opens a network's settings, and from there its modules'.
	/// </summary>
	public class SystemPanel : PWSubPanel
	{
		private PWObjectListView lvNetworks;

		public SystemPanel()
		{
			Title = "{System}";
			this.lvNetworks = new PWObjectListView();
			this.lvNetworks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvNetworks.FullRowSelect = true;
			this.lvNetworks.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			this.lvNetworks.Location = new Point(10, 10);
			this.lvNetworks.MultiSelect = false;
			this.lvNetworks.Name = "lvNetworks";
			this.lvNetworks.Size = new Size(920, 480);
			this.lvNetworks.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			this.lvNetworks.View = View.Details;
			this.lvNetworks.OnMenuOpen += delegate { PWMenu.SetTitle(lvNetworks, "{Network}"); };
			this.lvNetworks.KeyUp += new KeyEventHandler(lvNetworks_KeyUp);
			this.lvNetworks.OnItemUpdated += new PWObjectListView.ItemUpdatedHandler(lvNetworks_OnItemUpdated);
			this.Controls.Add(this.lvNetworks);
			SettingsPopup.OnAfterShowSettings += new SettingsPopup.AfterShowSettingsHandler(SettingsPopup_OnAfterShowSettings);
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			if (firsttime)
			{
				lvNetworks.Columns.Add("name", _T("{Network}"), 200);
				lvNetworks.Columns.Add("port", _T("{Port}"), 200);
				lvNetworks.Columns.Add("coordinator", _T("{Coordinator}"), 200);
				lvNetworks.Columns.Add("modules", _T("{Modules}"), 100);
				lvNetworks.SetContextMenu(PWMenu.ContextMenuItem.Properties);
			}
			lvNetworks.LoadNetworks(PWNetwork.List);
		}

		/// <summary>
		/// A popup that saved may have renamed a network.
		/// </summary>
		private void SettingsPopup_OnAfterShowSettings(PWClassObject obj, bool saved)
		{
			if (saved && Visible)
			{
				lvNetworks.LoadNetworks(PWNetwork.List);
			}
		}

		/// <summary>
		/// The coordinator column, which the list view doesn't fill: the network's NC.
		/// </summary>
		private bool lvNetworks_OnItemUpdated(ListViewItem lvi, PWClassObject obj)
		{
			PWNetwork netw = (PWNetwork)obj;
			lvi.SubItems["coordinator"].Text = netw.NC == null ? "" : netw.NC.MACAddress;
			return true;
		}

		private void lvNetworks_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyData == (Keys.Alt | Keys.Enter))
			{
				lvNetworks.ShowSettingsDialog(null);
				e.Handled = true;
			}
		}
	}
}
