using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Tests.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Xunit;

namespace Valnelix.Tests.UI
{
	/// <summary>
	/// The module popups as SettingsPopup makes them for a module of the database.
	/// </summary>
	[Collection("Database")]
	public class ModulePopupsTests
	{
		private static PWComboBox Combo(Form dlg, string name)
		{
			// Reads the popup's field by name, so the names used in the tests must match the
			// popup's fields.
			return (PWComboBox)dlg.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(dlg);
		}

		/// <summary>
		/// Shows the module's popup and waits until it is filled (the combo named has a value).
		/// </summary>
		private static SettingsPopup ShowFilled(PWModule mod, string combo)
		{
			// Gives up after 5 s and returns the popup either way. The asserts that follow then
			// fail if it was never filled.
			SettingsPopup dlg = SettingsPopup.CreateSettingsPopup(new Form(), mod, false);
			dlg.Show();
			DateTime until = DateTime.Now.AddSeconds(5);
			while (Combo(dlg, combo).SelectedIndex < 0 && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return dlg;
		}

		private static void Save(SettingsPopup dlg)
		{
			Control bt = dlg.Controls.Find("btSave", true)[0];
			// OnClick is protected. It is called through reflection to press Save without a mouse.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bt, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void ScanPopupShowsTheScansSettingsAndSavesAChangedDelay()
		{
			using (TestDatabase db = TestDatabase.FromTemplate())
			{
				PWModule scan = PWModule.Get(0);
				scan.MACAddress = "0012A1000000B206";
				scan.Type = PWModule.TYPE_SCAN;
				scan.ScanSwitchOffDelay = 10;
				scan.ScanSensitivity = "high";
				scan.Store();

				using (SettingsPopup dlg = ShowFilled(scan, "cbScanSwitchOffDelay"))
				{
					Assert.Equal("10", Combo(dlg, "cbScanSwitchOffDelay").SelectedValue);
					Assert.Equal("high", Combo(dlg, "cbScanSensitivity").SelectedValue);
					// The combo's values are strings; the module keeps the delay as a number
					// (checked below).
					Combo(dlg, "cbScanSwitchOffDelay").SelectedValue = "15";
					Save(dlg);
				}
				// A new PWModule read by Id shows what Save stored, not the object the popup was
				// given.
				Assert.Equal(15, new PWModule(scan.Id).ScanSwitchOffDelay);
			}
		}

		[Fact]
		public void CirclePopupShowsTheRoomOfTheModuleAndKeepsItOnSave()
		{
			using (TestDatabase db = TestDatabase.FromTemplate())
			{
				PWRoom room = PWRoom.Get(0);
				room.Name = "Kitchen";
				room.Store();
				PWModule circle = PWModule.Get(0);
				circle.MACAddress = "0012A1000000B202";
				circle.Type = PWModule.TYPE_NR;
				circle.Store();
				circle.Room = room;
				circle.Store();

				using (SettingsPopup dlg = ShowFilled(circle, "cbRoom"))
				{
					Assert.IsType<CircleSettingsPopup>(dlg);
					Assert.Same(room, Combo(dlg, "cbRoom").SelectedValue);
					Save(dlg);
				}
				// Flushing the cache makes Get read the room back from the database, not from the
				// cached module.
				PWClassObject.FlushStorageCache("test");
				Assert.Equal(room.Id, PWModule.Get(circle.Id).Room.Id);
			}
		}
	}
}
