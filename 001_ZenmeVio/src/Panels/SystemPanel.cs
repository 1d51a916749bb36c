using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / System: the networks with their port, coordinator and number of modules.
	/// </summary>
	public class SystemPanel : PWSubPanel
	{
		private ListView lvNetworks;

		public SystemPanel()
		{
			Title = "{System}";
			this.lvNetworks = new ListView();
			this.lvNetworks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvNetworks.Columns.Add("{Network}", 200);
			this.lvNetworks.Columns.Add("{Port}", 200);
			this.lvNetworks.Columns.Add("{Coordinator}", 200);
			this.lvNetworks.Columns.Add("{Modules}", 100);
			this.lvNetworks.FullRowSelect = true;
			this.lvNetworks.Location = new Point(10, 10);
			this.lvNetworks.Name = "lvNetworks";
			this.lvNetworks.Size = new Size(920, 480);
			this.lvNetworks.View = View.Details;
			this.Controls.Add(this.lvNetworks);
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			lvNetworks.Items.Clear();
			foreach (PWNetwork netw in PWNetwork.List)
			{
				ListViewItem item = lvNetworks.Items.Add(netw.Name);
				item.SubItems.Add(netw.PortName);
				item.SubItems.Add(netw.NC == null ? "" : netw.NC.MACAddress);
				item.SubItems.Add(netw.Modules.Count.ToString());
			}
		}
	}
}
