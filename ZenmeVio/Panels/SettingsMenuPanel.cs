/*
 * Builds a grid of buttons from a fixed table of key and title pairs. A click climbs the parent
 * chain to the enclosing SettingsScreen and asks it to switch to the panel whose key the button
 * carries.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Settings;
using Valnelix.UI.Controls;
using ZenmeVio.Screens;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Main menu: a button per settings panel and action; a click goes there as the
	/// navigation list does.
	/// </summary>
	public class SettingsMenuPanel : PWSubPanel
	{
		private static readonly string[,] Entries = {
			{ "appliances", "{Appliances}" },
			{ "rooms", "{Rooms}" },
			{ "groups", "{Groups}" },
			{ "modules", "{Add modules}" },
			{ "tariffs", "{Energy tariffs}" },
			{ "support", "{Personal info}" },
			{ "system", "{System}" },
			{ "backup", "{Back up}" },
			{ "program", "{Program}" },
		};

		public SettingsMenuPanel()
		{
			Title = "{Main menu}";
			this.SuspendLayout();
			for (int i = 0; i < Entries.GetLength(0); i++)
			{
				PWTextButton bt = new PWTextButton();
				// Three buttons per row, 200 pixels apart, with rows 40 pixels apart: entry 4
				// (tariffs) lands in column 1, row 1, at (220, 60).
				bt.Location = new Point(20 + (i % 3) * 200, 20 + (i / 3) * 40);
				bt.Name = "bt" + Entries[i, 0];
				bt.Size = new Size(180, 28);
				// The key in Tag is what Button_Click hands to SwitchPanel.
				bt.Tag = Entries[i, 0];
				bt.Title = Entries[i, 1];
				bt.Click += new EventHandler(Button_Click);
				// Settings that change data are not offered read-only.
				bt.Enabled = !PWSettings.ReadOnly || Entries[i, 0] == "program" || Entries[i, 0] == "system" || Entries[i, 0] == "tariffs";
				this.Controls.Add(bt);
			}
			this.ResumeLayout(false);
		}

		private void Button_Click(object sender, EventArgs e)
		{
			// With no SettingsScreen above the panel, the click does nothing.
			for (Control c = Parent; c != null; c = c.Parent)
			{
				if (c is SettingsScreen)
				{
					((SettingsScreen)c).SwitchPanel((string)((Control)sender).Tag);
					return;
				}
			}
		}
	}
}
