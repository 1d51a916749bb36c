using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Util;

namespace Valnelix.UI {
	/// <summary>
	/// Shared helpers of the user interface: the font every control starts from, the start and end
	/// of the UI in a program, the wait cursor and a sleep that keeps the windows painting.
	/// </summary>
	public static class Util {
		/// <summary>
		/// The face of every control; Mono falls back to a font of the system when it is missing.
		/// </summary>
		public static string FontName = "Tahoma";

		private static Font _font;
		/// <summary>
		/// The smallest font a control gets; PWTranslator raises smaller ones to it.
		/// </summary>
		public static Font Font {
			get {
				if (_font == null) {
					_font = new Font(FontName, 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
				}
				return _font;
			}
		}

		/// <summary>
		/// Called once by a program before its first window. With an owner the shared icon lists
		/// are made on the UI thread; with null (a program that shows no icons) they are left
		/// until first use.
		/// </summary>
		public static void Init(Control owner) {
			if (owner != null) {
				ResourceFrm.Init();
			}
		}

		/// <summary>
		/// Called when the program ends: puts the cursor back.
		/// </summary>
		public static void Exit() {
			SetWaitCursor(false);
		}

		public static void SetWaitCursor(bool wait) {
			Cursor.Current = wait ? Cursors.WaitCursor : Cursors.Default;
		}

		/// <summary>
		/// Waits ms milliseconds in steps of 50 ms while the message loop keeps running.
		/// </summary>
		public static void FriendlySleep(int ms) {
			DateTime until = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < until) {
				Application.DoEvents();
				Thread.Sleep(Math.Max(0, Math.Min(50, (int)(until - DateTime.Now).TotalMilliseconds)));
			}
		}

		/// <summary>
		/// The texts of the node and its parents from the root, separated by '\'.
		/// </summary>
		public static string GetFullPath(TreeNode node) {
			return node == null ? "" : node.FullPath;
		}

		public delegate void ModuleInfoUpdateHandler(PWModule mod);

		/// <summary>
		/// Raised when a module's data changed (from the core's object updates), so open lists
		/// and popups show it.
		/// </summary>
		public static event ModuleInfoUpdateHandler onModuleInfoUpdate;

		/// <summary>
		/// The key of the module's icon in imglist, with its switch state on it; the icon is made
		/// when the list lacks it.
		/// </summary>
		public static string GetModuleImage(PWModule mod, ImageList imglist) {
			if (imglist == null) {
				return mod.ImageName;
			}
			bool locked = mod.Appliance != null && mod.Appliance.DoNotSwitchOff;
			return Valnelix.Images.Util.MakeStatusIcon(imglist, mod.ImageName, mod.SwitchStatus, locked);
		}

		/// <summary>
		/// The text of the module's column col of a list; null for a column that isn't the
		/// module's.
		/// </summary>
		public static string SetModuleColumn(string col, PWModule mod) {
			switch (col) {
			case "name":
				return mod.Name;
			case "address":
				return mod.ShortMACAddress;
			case "type":
				return mod.TypeNameTitle;
			case "appliance":
				return mod.Appliance == null ? "" : mod.Appliance.Name;
			case "firmware":
				return mod.FirmwareDate;
			case "lastcontact":
				return mod.LastSeenDate <= Constant.VALNELIX_MINDATE ? "" : PWFormat.ISODateTimeString(mod.LastSeenDate);
			case "room":
				return mod.Room == null ? "" : mod.Room.Name;
			case "network":
				return mod.Network == null ? "" : mod.Network.Name;
			case "logaddress":
				return mod.LogAddress.ToString();
			default:
				return null;
			}
		}

		/// <summary>
		/// The row of mod in lv (its Tag is the module), or null.
		/// </summary>
		public static ListViewItem GetItem(ListView lv, PWModule mod) {
			foreach (ListViewItem lvi in lv.Items) {
				if (lvi.Tag == mod) {
					return lvi;
				}
			}
			return null;
		}

		public static PWModule GetModule(ListViewItem lvi) {
			return lvi == null ? null : lvi.Tag as PWModule;
		}

		/// <summary>
		/// Adds a row for mod, or refreshes the row it has. Each column's sub-item is named after
		/// the column, so callers reach their own columns by name; columns that aren't the
		/// module's start empty.
		/// </summary>
		public static ListViewItem AddModuleItem(ListView lv, PWModule mod) {
			if (mod == null) {
				return null;
			}
			ListViewItem lvi = GetItem(lv, mod);
			if (lvi != null) {
				return RefreshModuleItem(lv, mod);
			}
			lvi = new ListViewItem();
			lvi.Tag = mod;
			lvi.Name = mod.Id.ToString();
			lvi.ImageKey = GetModuleImage(mod, lv.View == View.Tile || lv.View == View.LargeIcon ? lv.LargeImageList : lv.SmallImageList);
			foreach (ColumnHeader ch in lv.Columns) {
				string txt = SetModuleColumn(ch.Name, mod) ?? "";
				if (ch.Index == 0) {
					lvi.Text = txt;
					lvi.SubItems[0].Name = ch.Name;
				} else {
					lvi.SubItems.Add(txt).Name = ch.Name;
				}
			}
			lv.Items.Add(lvi);
			return lvi;
		}

		/// <summary>
		/// Refreshes the module's columns of its row; null when mod has no row.
		/// </summary>
		public static ListViewItem RefreshModuleItem(ListView lv, PWModule mod) {
			ListViewItem lvi = GetItem(lv, mod);
			if (lvi == null) {
				return null;
			}
			string img = GetModuleImage(mod, lv.View == View.Tile || lv.View == View.LargeIcon ? lv.LargeImageList : lv.SmallImageList);
			if (lvi.ImageKey != img) {
				lvi.ImageKey = img;
			}
			foreach (ColumnHeader ch in lv.Columns) {
				string txt = SetModuleColumn(ch.Name, mod);
				if (txt != null && ch.Index < lvi.SubItems.Count && lvi.SubItems[ch.Index].Text != txt) {
					lvi.SubItems[ch.Index].Text = txt;
				}
			}
			return lvi;
		}
	}
}
