using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Util;

namespace Valnelix.UI {
	/// <summary>
	/// Shared helpers of the user interface: the font every control starts from, the start and end
	/// of the UI in a program, the wait cursor and a sleep that keeps the windows painting.
	/// </summary>
	public static partial class Util {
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
		/// Called once by a program before its first window: texts in braces are translated from
		/// then on and the core's object updates reach the lists. With an owner the shared icon
		/// lists are made on the UI thread; with null (a program that shows no icons) they are
		/// left until first use.
		/// </summary>
		public static void Init(Control owner) {
			if (owner != null) {
				ResourceFrm.Init();
			}
			PWTranslator.TranslateText -= new PWTranslator.TranslateTextHandler(Translate);
			PWTranslator.TranslateText += new PWTranslator.TranslateTextHandler(Translate);
			PWCore.onObjectUpdate -= new PWClassObject.ObjectUpdateHandler(PWCore_onObjectUpdate);
			PWCore.onObjectUpdate += new PWClassObject.ObjectUpdateHandler(PWCore_onObjectUpdate);
		}

		/// <summary>
		/// The texts of the windows come from the program's translation table.
		/// </summary>
		private static string Translate(string owner, string code) {
			return PWTranslate.T(code);
		}

		/// <summary>
		/// Called when the program ends: stops translating and passing on the core's updates and
		/// puts the cursor back.
		/// </summary>
		public static void Exit() {
			PWTranslator.TranslateText -= new PWTranslator.TranslateTextHandler(Translate);
			PWCore.onObjectUpdate -= new PWClassObject.ObjectUpdateHandler(PWCore_onObjectUpdate);
			SetWaitCursor(false);
		}

		/// <summary>
		/// Passes a changed object of the core on to the event of its kind.
		/// </summary>
		private static void PWCore_onObjectUpdate(PWClassObject obj) {
			if (obj is PWModule) {
				if (onModuleInfoUpdate != null) {
					onModuleInfoUpdate(obj as PWModule);
				}
			} else if (obj is PWAppliance) {
				if (onApplianceInfoUpdate != null) {
					onApplianceInfoUpdate(obj as PWAppliance);
				}
			} else if (obj is PWGroup) {
				if (onGroupInfoUpdate != null) {
					onGroupInfoUpdate(obj as PWGroup);
				}
			} else if (obj is PWTrigger) {
				if (onTriggerInfoUpdate != null) {
					onTriggerInfoUpdate(obj as PWTrigger);
				}
			} else if (obj is PWSchedule) {
				if (onScheduleInfoUpdate != null) {
					onScheduleInfoUpdate(obj as PWSchedule);
				}
			} else if (obj is PWNetwork) {
				if (onNetworkInfoUpdate != null) {
					onNetworkInfoUpdate(obj as PWNetwork);
				}
			} else if (obj is PWGateway) {
				if (onGatewayInfoUpdate != null) {
					onGatewayInfoUpdate(obj as PWGateway);
				}
			}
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
		public delegate void ApplianceInfoUpdateHandler(PWAppliance appl);
		public delegate void GroupInfoUpdateHandler(PWGroup group);
		public delegate void TriggerInfoUpdateHandler(PWTrigger trigger);
		public delegate void ScheduleInfoUpdateHandler(PWSchedule sched);
		public delegate void NetworkInfoUpdateHandler(PWNetwork netw);
		public delegate void GatewayInfoUpdateHandler(PWGateway gway);

		/// <summary>
		/// Raised when an object's data changed (from the core's object updates), so open lists
		/// and popups show it.
		/// </summary>
		public static event ModuleInfoUpdateHandler onModuleInfoUpdate;
		public static event ApplianceInfoUpdateHandler onApplianceInfoUpdate;
		public static event GroupInfoUpdateHandler onGroupInfoUpdate;
		public static event TriggerInfoUpdateHandler onTriggerInfoUpdate;
		public static event ScheduleInfoUpdateHandler onScheduleInfoUpdate;
		public static event NetworkInfoUpdateHandler onNetworkInfoUpdate;
		public static event GatewayInfoUpdateHandler onGatewayInfoUpdate;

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

		private static string GetIcon(PWClassObject obj, ImageList imglist) {
			if (imglist == null) {
				return obj.ImageName;
			}
			return Valnelix.Images.Util.MakeIcon(imglist, obj.ImageName);
		}

		/// <summary>
		/// The appliance's type icon with its switch state; a lock when it may not be switched
		/// off.
		/// </summary>
		public static string GetApplianceImage(PWAppliance appl, ImageList imglist) {
			PWType tp;
			string name = PWAppliance.TypeList.TryGetValue(appl.Type ?? "", out tp) && !String.IsNullOrEmpty(tp.ImageName) ? tp.ImageName : appl.ImageName;
			if (imglist == null) {
				return name;
			}
			return Valnelix.Images.Util.MakeStatusIcon(imglist, name, appl.SwitchStatus, appl.DoNotSwitchOff);
		}

		public static string GetTriggerImage(PWTrigger trigger, ImageList imglist) {
			return trigger.SwitchModule != null ? GetModuleImage(trigger.SwitchModule, imglist) : GetIcon(trigger, imglist);
		}

		public static string GetGroupImage(PWGroup grp, ImageList imglist) {
			return GetIcon(grp, imglist);
		}

		public static string GetScheduleImage(PWSchedule sched, ImageList imglist) {
			return GetIcon(sched, imglist);
		}

		public static string GetNetworkImage(PWNetwork netw, ImageList imglist) {
			return GetIcon(netw, imglist);
		}

		public static string GetGatewayImage(PWGateway gway, ImageList imglist) {
			return GetIcon(gway, imglist);
		}

		private static string Watt(double w) {
			return String.Format("{0:0} W", w);
		}

		private static string KWh(double kwh) {
			return String.Format("{0:0.000} kWh", kwh);
		}

		private static string DateTimeText(DateTime d) {
			return d <= Constant.VALNELIX_MINDATE ? "" : PWFormat.ISODateTimeString(d);
		}

		/// <summary>
		/// The text of the appliance's column col; null for a column that isn't the appliance's.
		/// </summary>
		public static string SetApplianceColumn(string col, PWAppliance appl, PWModule mod, PWRoom room) {
			switch (col) {
			case "name":
				return appl.Name;
			case "type":
				PWType tp;
				return PWAppliance.TypeList.TryGetValue(appl.Type ?? "", out tp) ? tp.Title : appl.Type;
			case "module":
				return mod == null ? "" : mod.ShortMACAddress;
			case "usage":
				return appl.IsProducer ? "" : Watt(appl.CurrentUsage);
			case "production":
				return appl.IsProducer ? Watt(-appl.CurrentUsage) : "";
			case "usagetoday":
				return KWh(appl.TotalUsageToday);
			case "total":
				return KWh(appl.TotalUsage);
			case "totalsince":
				return DateTimeText(appl.TotalResetDate);
			case "lastcontact":
				return DateTimeText(appl.LastSeenDate);
			case "room":
				return room == null ? "" : room.Name;
			case "network":
				return mod == null || mod.Network == null ? "" : mod.Network.Name;
			case "logaddress":
				return mod == null ? "" : mod.LogAddress.ToString();
			case "assignedby":
				// Its own schedule, or the group that gives it one.
				PWScheduleItem item = appl.ActiveSchedule;
				if (item.Id == 0 || appl.ScheduleItem.Id > 0) {
					return item.Id == 0 ? "" : appl.Name;
				}
				foreach (PWGroup g in appl.Groups) {
					if (g.ScheduleItem.Id == item.Id) {
						return g.Name;
					}
				}
				return "";
			default:
				return null;
			}
		}

		public static string SetTriggerColumn(string col, PWTrigger trigger) {
			switch (col) {
			case "name":
				return trigger.Name;
			case "module":
				return trigger.SwitchModule == null ? "" : trigger.SwitchModule.Name;
			default:
				return null;
			}
		}

		public static string SetGroupColumn(string col, PWGroup grp) {
			switch (col) {
			case "name":
				return grp.Name;
			case "type":
				return PWTranslator._T("{" + grp.Type + "}");
			case "appliances":
				return grp.Appliances.Count.ToString();
			case "modules":
				int n = 0;
				foreach (PWAppliance appl in grp.Appliances) {
					if (appl.Module != null) {
						n++;
					}
				}
				return n.ToString();
			default:
				return null;
			}
		}

		public static string SetScheduleColumn(string col, PWSchedule sched) {
			switch (col) {
			case "name":
				return sched.Name;
			case "appliances":
				return sched.AssignedAppliances.Count.ToString();
			default:
				return null;
			}
		}

		/// <summary>
		/// An inactive network is shown grey.
		/// </summary>
		public static string SetNetworkColumn(string col, PWNetwork netw, ref Color c) {
			c = netw.Active ? Color.Black : Color.Gray;
			switch (col) {
			case "name":
				return netw.Name;
			case "type":
				return netw.Type;
			case "address":
				return netw.MACAddress;
			case "port":
				return netw.PortName;
			case "modules":
				return netw.Modules.Count.ToString();
			default:
				return null;
			}
		}

		public static string SetGatewayColumn(string col, PWGateway gway, ref Color c) {
			c = gway.Active ? Color.Black : Color.Gray;
			switch (col) {
			case "name":
				return gway.Name;
			case "type":
				return gway.Type;
			case "address":
				return gway.Host;
			case "modules":
				return gway.Modules.Count.ToString();
			default:
				return null;
			}
		}

		/// <summary>
		/// True when name is not empty and no other object of type t has it; otherwise says why
		/// and gives false.
		/// </summary>
		private static bool CheckName(Type t, int id, string name) {
			if (String.IsNullOrEmpty(name) || name.Trim().Length == 0) {
				PWMessageBox.Show(null, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			PWClassObject other = PWClassObject.GetByName(t, name);
			if (other.Id > 0 && other.Id != id) {
				PWMessageBox.Show(null, PWTranslator._F("{Name '{0}' is already used.}", name), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		public static bool CheckApplianceName(int id, string name) {
			return CheckName(typeof(PWAppliance), id, name);
		}

		public static bool CheckNetworkName(int id, string name) {
			return CheckName(typeof(PWNetwork), id, name);
		}

		public static bool CheckScheduleName(int id, string name) {
			return CheckName(typeof(PWSchedule), id, name);
		}

		/// <summary>
		/// Deletes the modules from the database after the user agrees.
		/// </summary>
		public static void DeleteModules(List<PWModule> mods) {
			if (mods.Count == 0) {
				return;
			}
			if (PWMessageBox.Show(null, PWTranslator._F("{Delete {0} module(s)?}", mods.Count), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
				return;
			}
			foreach (PWModule mod in mods) {
				mod.Delete();
				if (onModuleInfoUpdate != null) {
					onModuleInfoUpdate(mod);
				}
			}
		}
	}
}
