using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valnelix.UI {
	/// <summary>
	/// The context menus of the lists and trees. A menu holds an item per ContextMenuItem, named
	/// "mi" + the member's name (miNew, miDelete, ...); SetContextMenu chooses which items a
	/// control's menu offers, EnableItems which of them can be clicked now.
	/// </summary>
	public class PWMenu {
		[Flags]
		public enum ContextMenuItem {
			None = 0,
			New = 1,
			Custom_1 = 2,
			Custom_2 = 4,
			Custom_3 = 8,
			Edit = 16,
			Copy = 32,
			Paste = 64,
			Delete = 128,
			Duplicate = 256,
			Enable = 512,
			Disable = 1024,
			Properties = 2048,
			COMPARISON = 4096,
			CALIBRATE = 8192,
			CHARTLINECOLOR = 16384,
			ALL_APPLIANCE = Properties | COMPARISON
		}

		private const string TITLE = "miTitle";

		private static ToolStripItem GetItem(ContextMenuStrip cm, ContextMenuItem itm) {
			ToolStripItem[] found = cm.Items.Find("mi" + itm.ToString(), false);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// Gives ctrl the menu cm with only the items in itms; opening and clicked are hooked once.
		/// </summary>
		public static void SetContextMenu(ContextMenuStrip cm, Control ctrl, CancelEventHandler opening, ToolStripItemClickedEventHandler clicked, ContextMenuItem itms) {
			ctrl.ContextMenuStrip = cm;
			cm.Opening -= opening;
			cm.Opening += opening;
			cm.ItemClicked -= clicked;
			cm.ItemClicked += clicked;
			foreach (ContextMenuItem itm in Enum.GetValues(typeof(ContextMenuItem))) {
				ToolStripItem mi = GetItem(cm, itm);
				if (mi != null) {
					mi.Visible = (itms & itm) != 0;
					mi.Text = PWTranslator._T(ctrl, mi.Text);
				}
			}
		}

		/// <summary>
		/// Shows a custom item (Custom_1..3) with its text and shortcut.
		/// </summary>
		public static void SetCustomItem(ContextMenuStrip cm, ContextMenuItem itm, string title, Keys shortcut) {
			if (cm == null) {
				return;
			}
			ToolStripMenuItem mi = GetItem(cm, itm) as ToolStripMenuItem;
			if (mi != null) {
				mi.Text = PWTranslator._T(title);
				mi.ShortcutKeys = shortcut;
				mi.Visible = true;
			}
		}

		/// <summary>
		/// The bold first line of the control's menu, naming what it acts on.
		/// </summary>
		public static void SetTitle(Control ctrl, string title) {
			ContextMenuStrip cm = ctrl.ContextMenuStrip;
			if (cm == null) {
				return;
			}
			ToolStripItem[] found = cm.Items.Find(TITLE, false);
			ToolStripLabel lb;
			if (found.Length > 0) {
				lb = (ToolStripLabel)found[0];
			} else {
				lb = new ToolStripLabel();
				lb.Name = TITLE;
				lb.Font = new System.Drawing.Font(Util.FontName, 8.25f, System.Drawing.FontStyle.Bold);
				cm.Items.Insert(0, lb);
			}
			lb.Text = PWTranslator._T(ctrl, title);
		}

		/// <summary>
		/// Enables the items in itms and disables the others of the control's menu.
		/// </summary>
		public static void EnableItems(Control ctrl, ContextMenuItem itms) {
			ContextMenuStrip cm = ctrl.ContextMenuStrip;
			if (cm == null) {
				return;
			}
			foreach (ContextMenuItem itm in Enum.GetValues(typeof(ContextMenuItem))) {
				ToolStripItem mi = GetItem(cm, itm);
				if (mi != null) {
					mi.Enabled = (itms & itm) != 0;
				}
			}
		}

		public static ContextMenuItem GetEnabledItems(Control ctrl) {
			ContextMenuItem itms = ContextMenuItem.None;
			ContextMenuStrip cm = ctrl.ContextMenuStrip;
			if (cm == null) {
				return itms;
			}
			foreach (ContextMenuItem itm in Enum.GetValues(typeof(ContextMenuItem))) {
				ToolStripItem mi = GetItem(cm, itm);
				if (mi != null && mi.Enabled) {
					itms |= itm;
				}
			}
			return itms;
		}

		public static void SetItemCheckState(Control ctrl, ContextMenuItem itm, CheckState state) {
			ContextMenuStrip cm = ctrl.ContextMenuStrip;
			ToolStripMenuItem mi = cm == null ? null : GetItem(cm, itm) as ToolStripMenuItem;
			if (mi != null) {
				mi.CheckState = state;
			}
		}
	}
}
