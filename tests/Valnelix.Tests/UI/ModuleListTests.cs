using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Tests.Dal;
using Xunit;
using UIUtil = Valnelix.UI.Util;

namespace Valnelix.Tests.UI
{
	[Collection("Database")]
	public class ModuleListTests
	{
		[Fact]
		public void ModuleRowsOfTheUpdateWizardNameTheirCellsAfterTheColumns()
		{
			using (TestDatabase db = TestDatabase.FromTemplate())
			using (ListView lv = new ListView())
			{
				PWModule mod = PWModule.Get(0);
				mod.MACAddress = "000D6F0000A1B2C3";
				mod.Type = PWModule.TYPE_NC;
				mod.Store();
				PWAppliance appl = PWAppliance.Get(0);
				appl.Name = "Fridge";
				appl.Store();
				mod.AddAppliance(appl);
				lv.View = View.Details;
				lv.SmallImageList = Valnelix.Images.Util.GetImageList(20);
				lv.Columns.Add("address", "{Module}", 75);
				lv.Columns.Add("appliance", "{Appliance}", 70);
				lv.Columns.Add("status", "{Status}", 120);

				// The item text is the short MAC address. The appliance column is filled by its
				// column key.
				ListViewItem item = UIUtil.AddModuleItem(lv, mod);
				Assert.Equal(mod.ShortMACAddress, item.Text);
				Assert.Equal("Fridge", item.SubItems["appliance"].Text);
				Assert.Equal("", item.SubItems["status"].Text);
				Assert.Same(mod, UIUtil.GetModule(item));
				Assert.True(lv.SmallImageList.Images.ContainsKey(item.ImageKey));

				// A page's own column keeps its text when the module's columns are refreshed.
				item.SubItems["status"].Text = "{online}";
				appl.Name = "Freezer";
				Assert.Same(item, UIUtil.RefreshModuleItem(lv, mod));
				// Adding a module that is already listed returns its item and adds no second row.
				Assert.Same(item, UIUtil.AddModuleItem(lv, mod));
				Assert.Single(lv.Items.Cast<ListViewItem>());
				Assert.Equal("Freezer", item.SubItems["appliance"].Text);
				Assert.Equal("{online}", item.SubItems["status"].Text);
			}
		}

		[Fact]
		public void ListsHearTheCoresModuleUpdatesUntilExit()
		{
			using (TestDatabase db = TestDatabase.FromTemplate())
			{
				PWModule mod = PWModule.Get(0);
				mod.MACAddress = "000D6F0000A1B2C4";
				mod.Store();
				List<PWModule> heard = new List<PWModule>();
				UIUtil.ModuleInfoUpdateHandler handler = delegate(PWModule m) { heard.Add(m); };
				UIUtil.onModuleInfoUpdate += handler;
				try
				{
					UIUtil.Init(null);
					// Only this update is heard. Appliance updates don't reach the module handler,
					// and after Exit module updates are no longer passed on.
					PWCore.OnModuleUpdate(mod);
					PWCore.OnApplianceUpdate(PWAppliance.Get(0));
					UIUtil.Exit();
					PWCore.OnModuleUpdate(mod);
					Assert.Equal(new[] { mod }, heard);
				}
				finally
				{
					// The event is static, so the handler is removed even when an assert fails.
					UIUtil.onModuleInfoUpdate -= handler;
				}
			}
		}
	}
}
