/*
 * Shows domain objects such as appliances, modules, triggers, groups, schedules, networks,
 * stretches and gateways as rows of a WinForms ListView, and keeps those rows in step with change
 * notifications from Util. For each kind there is a static Add method that builds a row with one
 * named sub-item per column, using the matching Util Set*Column helper, and a Refresh method that
 * updates that row in place. A dictionary maps each shown object to its row. Incoming change
 * events are filtered against ObjectType and the filter callbacks, then queued; they are applied
 * at once for rows that are new or on screen, while a one-second timer and FlushUpdates drain
 * whatever stays queued. Load methods reconcile the rows against a given collection with sorting
 * suspended, and drag-and-drop, the context menu and settings popups are routed out to
 * caller-supplied events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.Images;


namespace Valnelix.UI.Special {
    /// <summary>
    /// Each row carries its object in Tag. The static Add and Refresh methods take the owning list
    /// either as a parameter or from lvi.ListView, so they work on any row of this class.
    /// </summary>
    public class PWObjectListView: ListView, IBubbleEvent, ITabOrder {
        /// <summary>
        /// Created by the first GetTabOrder call and returned unchanged by every later call.
        /// </summary>
        private TabOrder _tabOrder;
        /// <summary>
        /// Column names that are rewritten during an appliance status update. The static
        /// constructor fills this list, and it runs before any Refresh method can read it.
        /// </summary>
        private static List<string> _fastApplianceCols;
        /// <summary>
        /// Column names that are rewritten during a module status update. It is filled by the
        /// static constructor, like the appliance list.
        /// </summary>
        private static List<string> _fastModuleCols;
        #region static methods
        /// <summary>
        /// Returns null for a null item, or for an item that is no longer in a list (for example
        /// after RemoveItem called lvi.Remove()). Otherwise it returns the Tag cast to
        /// PWClassObject, which is null when the Tag holds anything else.
        /// </summary>
        public static PWClassObject GetObject(ListViewItem lvi) {
            if (lvi == null || lvi.ListView == null) {
                return null;
            }
            return lvi.Tag as PWClassObject;
        }
        #endregion
        /// <summary>
        /// The TabOrder is built lazily against this control, so every caller shares one instance
        /// per list.
        /// </summary>
        public TabOrder GetTabOrder() {
            if (_tabOrder == null) {
                _tabOrder = new TabOrder(this);
            }
            return _tabOrder;
        }
        /// <summary>
        /// The handler is registered with BubbleEvent against this control, not attached to the
        /// control's own KeyDown event.
        /// </summary>
        public void AddTopKeyDownHandler(KeyEventHandler handler) {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }
        public void Bubble_KeyDown(KeyEventArgs e) {
        }
        public void AddTopKeyUpHandler(KeyEventHandler handler) {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }
        public void Bubble_KeyUp(KeyEventArgs e) {
        }
        public void AddTopKeyPressHandler(KeyPressEventHandler handler) {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }
        public void Bubble_KeyPress(KeyPressEventArgs e) {
        }
        
        /// <summary>
        /// True when the item's bounds overlap the client rectangle (0, 0, Width, Height) at all.
        /// Example: in a list 300 high, an item at y = -40 with height 20 ends at -20, so Intersect
        /// leaves an empty rectangle (width 0, height 0) and the item counts as hidden. Any
        /// exception while reading Bounds also counts as hidden.
        /// </summary>
        public bool IsVisible(ListViewItem lvi) {
            try {
                Rectangle r = lvi.Bounds;
                r.Intersect(new Rectangle(0, 0, Width, Height));
                return r.Width > 0 || r.Height > 0;
            } catch { }
            return false;
        }
        #region properties
        public int SortColumn { get; set; }
        public bool ReversedOrder { get; set; }
        /// <summary>
        /// The kind of object whose update notifications are applied. Util_onObjectInfoUpdate
        /// compares it with the object's exact runtime type, and a null value there makes every
        /// incoming object be ignored. The Load methods set it.
        /// </summary>
        public Type ObjectType { get; set; }
        /// <summary>
        /// When true, double-click, ShowSettingsDialog and context-menu item clicks all return
        /// without doing anything.
        /// </summary>
        public bool NotSelectable { get; set; }
        #endregion
        #region static methods
        /// <summary>
        /// Adds the row for an appliance, or refreshes it when it already exists. The cases are
        /// checked in order: Id 0 returns null; an existing row, passed in or found with GetItem,
        /// goes to RefreshApplianceItem; a deleted appliance with no row returns null; anything
        /// else gets a new row.
        /// </summary>
        public static ListViewItem AddApplianceItem(PWObjectListView lv, PWAppliance appl, ListViewItem lvi) {
            if (appl.Id == 0) {
                return null;
            }
            // GetItem returns null for a deleted object. A deleted appliance without a passed-in
            // row therefore reaches the IsDeleted branch below instead of the Refresh method.
            if (lvi == null) {
                lvi = lv.GetItem(appl);
            }
            if (lvi != null) {
                return RefreshApplianceItem(appl, lvi);
            } else if (appl.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            // The image key is picked against the large image list in Tile view and the small
            // image list in every other view.
            string img = Util.GetApplianceImage(appl, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            // AddItem creates the row with the name as both key and text and records it in _items,
            // so later GetItem calls find this row.
            lvi = lv.AddItem(appl, "appliance", appl.Name, img);
            // The module and room are read once here and passed to every column call, rather than
            // read again for each column.
            PWModule mod = appl.Module;
            PWRoom r = appl.Room;
            // Sub-items are appended in column order and named after their column, so
            // RefreshApplianceItem can find each one by name with ContainsKey. Column 0 is skipped
            // because the item's own Text fills it.
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                // Like the other Add methods, AddApplianceItem puts "" into a column whose text is
                // null, so the sub-items always line up with the columns.
                string txt = Util.SetApplianceColumn(ch.Name, appl, mod, r);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            // OnItemUpdated receives the finished row and its object. Its bool result is not used
            // here.
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, appl);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given appliance object
        /// </summary>
        /// <param name="appl"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshApplianceItem(PWAppliance appl, ListViewItem lvi) {
            // The owning list is taken from the row itself. A row that does not belong to a
            // PWObjectListView returns null before the appliance is examined.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (lv == null) {
                return null;
            }
            // A null or unsaved appliance (Id 0) leaves the row as it is and returns it. A deleted
            // appliance has its row removed through RemoveItem, which also drops it from _items
            // and the update queue.
            if (appl == null || appl.Id == 0 || lvi == null) {
                return lvi;
            } else if (appl.IsDeleted) {
                lv.RemoveItem(lvi, appl);
                return null;
            }
            lvi.Text = appl.Name;
            string img = Util.GetApplianceImage(appl, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            // The image key is assigned only when it differs, which avoids a redundant change on
            // every refresh.
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            PWModule mod = appl.Module;
            PWRoom r = appl.Room;
            // During a status update only columns listed in _fastApplianceCols are recomputed.
            // Example: with columns for name, usage and one not in that list, a status update
            // rewrites only usage; name is column 0 and the other column keeps its old text.
            bool statusupd = appl.IsStatusUpdate;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string nm = ch.Name;
                if (statusupd && !_fastApplianceCols.Contains(nm)) {
                    continue;
                }
                // A column with no matching named sub-item, for example one added after the row
                // was built, is skipped.
                if (!lvi.SubItems.ContainsKey(nm)) {
                    continue;
                }
                string txt = Util.SetApplianceColumn(nm, appl, mod, r);
                // A null text keeps the old cell value. The comparison avoids writing text that
                // would not change.
                if (txt != null && lvi.SubItems[nm].Text != txt) {
                    lvi.SubItems[nm].Text = txt;
                }
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, appl);
            }
            return lvi;
        }

        /// <summary>
        /// Same add-or-refresh sequence as AddApplianceItem, with a null check on mod and
        /// Util.SetModuleColumn filling the cells. A null result from the column helper becomes ""
        /// so the sub-items stay aligned with the columns.
        /// </summary>
        public static ListViewItem AddModuleItem(PWObjectListView lv, PWModule mod, ListViewItem lvi) {
            if (mod == null || mod.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(mod);
            }
            if (lvi != null) {
                return RefreshModuleItem(mod, lvi);
            } else if (mod.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetModuleImage(mod, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(mod, "module", mod.Name, img);
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetModuleColumn(ch.Name, mod);
                if (txt==null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            // A module pending leave is drawn light grey. This is set only when the row is
            // created; RefreshModuleItem does not change ForeColor.
            if (mod.IsPendingLeave) {
                lvi.ForeColor = Color.LightGray;
            }
            // Called after the row is complete, so the handler can still restyle it.
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, mod);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given module object
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshModuleItem(PWModule mod, ListViewItem lvi) {
            // Takes the list from the row, as RefreshApplianceItem does, for RemoveItem and the
            // OnItemUpdated call.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            // A null or unsaved module leaves the row untouched. A deleted module's row is removed
            // and null is returned, which tells AddItem to run its own RemoveItem as well; that
            // one finds nothing left.
            if (mod == null || mod.Id == 0 || lvi == null) {
                return lvi;
            } else if (mod.IsDeleted) {
                lv.RemoveItem(lvi, mod);
                return null;
            }
            lvi.Text = mod.Name;
            // The image list is chosen from the row's own list with the same Tile rule that
            // AddModuleItem uses.
            string img = Util.GetModuleImage(mod, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string nm = ch.Name;
                // For a full update every column is rewritten. For a status update only columns
                // that are in _fastModuleCols are rewritten. A column that has no named sub-item
                // is skipped in either case.
                if (lvi.SubItems.ContainsKey(nm) && (!mod.IsStatusUpdate || _fastModuleCols.Contains(nm))) {
                    string txt = Util.SetModuleColumn(nm, mod);
                    // A null text keeps the old cell. The comparison avoids writing unchanged
                    // text.
                    if (txt != null && lvi.SubItems[nm].Text != txt) {
                        lvi.SubItems[nm].Text = txt;
                    }
                }
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, mod);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for switch triggers, following the same order of checks as AddModuleItem
        /// and using Util.SetTriggerColumn for the cells.
        /// </summary>
        public static ListViewItem AddSwitchTriggerItem(PWObjectListView lv, PWTrigger trigger, ListViewItem lvi) {
            if (trigger == null || trigger.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(trigger);
            }
            if (lvi != null) {
                return RefreshSwitchTriggerItem(trigger, lvi);
            } else if (trigger.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetTriggerImage(trigger, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            // The trigger's name is both the item key and its visible text. The object becomes the
            // Tag and the key in _items.
            lvi = lv.AddItem(trigger, "trigger", trigger.Name, img);
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetTriggerColumn(ch.Name, trigger);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, trigger);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given switch trigger object
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshSwitchTriggerItem(PWTrigger trigger, ListViewItem lvi) {
            // Refresh for triggers. Unlike the appliance and module versions, there is no
            // status-update column filter, so every named column is recomputed.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (trigger == null || trigger.Id == 0 || lvi == null) {
                return lvi;
            } else if (trigger.IsDeleted) {
                lv.RemoveItem(lvi, trigger);
                return null;
            }
            lvi.Text = trigger.Name;
            string img = Util.GetTriggerImage(trigger, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                // A non-null text is written without comparing it to the old cell text first; a
                // null text leaves the cell unchanged.
                string txt = Util.SetTriggerColumn(ch.Name, trigger);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, trigger);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for groups, using Util.SetGroupColumn for the cells. Returns null for a
        /// null group, an unsaved group, or a deleted group that has no row.
        /// </summary>
        public static ListViewItem AddGroupItem(PWObjectListView lv, PWGroup grp, ListViewItem lvi) {
            if (grp == null || grp.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(grp);
            }
            if (lvi != null) {
                return RefreshGroupItem(grp, lvi);
            } else if (grp.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetGroupImage(grp, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(grp, "group", grp.Name, img);
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetGroupColumn(ch.Name, grp);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, grp);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given group object
        /// </summary>
        /// <param name="grp"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshGroupItem(PWGroup grp, ListViewItem lvi) {
            // Refresh for groups. Every column that has a named sub-item is recomputed on each
            // call.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (grp == null || grp.Id == 0 || lvi == null) {
                return lvi;
            } else if (grp.IsDeleted) {
                lv.RemoveItem(lvi, grp);
                return null;
            }
            lvi.Text = grp.Name;
            string img = Util.GetGroupImage(grp, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                // Null keeps the old cell; any other text overwrites it even when it is the same.
                string txt = Util.SetGroupColumn(ch.Name, grp);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, grp);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for schedules, using Util.SetScheduleColumn. New rows get one named
        /// sub-item per column after column 0.
        /// </summary>
        public static ListViewItem AddScheduleItem(PWObjectListView lv, PWSchedule sched, ListViewItem lvi) {
            if (sched == null || sched.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(sched);
            }
            if (lvi != null) {
                return RefreshScheduleItem(sched, lvi);
            } else if (sched.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetScheduleImage(sched, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(sched, "schedule", sched.Name, img);
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetScheduleColumn(ch.Name, sched);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, sched);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given schedule object
        /// </summary>
        /// <param name="sched"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshScheduleItem(PWSchedule sched, ListViewItem lvi) {
            // Refresh for schedules. It recomputes every named column with no status-update
            // filter.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (sched == null || sched.Id == 0 || lvi == null) {
                return lvi;
            } else if (sched.IsDeleted) {
                lv.RemoveItem(lvi, sched);
                return null;
            }
            lvi.Text = sched.Name;
            string img = Util.GetScheduleImage(sched, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                string txt = Util.SetScheduleColumn(ch.Name, sched);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, sched);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for networks. It also sets the row colour through the column helper.
        /// </summary>
        public static ListViewItem AddNetworkItem(PWObjectListView lv, PWNetwork netw, ListViewItem lvi) {
            if (netw == null || netw.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(netw);
            }
            if (lvi != null) {
                return RefreshNetworkItem(netw, lvi);
            } else if (netw.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetNetworkImage(netw, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(netw, "network", netw.Name, img);
            // c starts black and is passed by ref to every column call, so the value c holds after
            // the last column becomes the row's ForeColor. Example: if one column call sets c to
            // red and no later call changes it, the row is drawn red.
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetNetworkColumn(ch.Name, netw, ref c);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, netw);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given network object
        /// </summary>
        /// <param name="netw"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshNetworkItem(PWNetwork netw, ListViewItem lvi) {
            // Refresh for networks. The colour is derived again from black on each call.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (netw == null || netw.Id == 0 || lvi == null) {
                return lvi;
            } else if (netw.IsDeleted) {
                lv.RemoveItem(lvi, netw);
                return null;
            }
            lvi.Text = netw.Name;
            string img = Util.GetNetworkImage(netw, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            // Only columns with a named sub-item reach SetNetworkColumn, so only those can change
            // c. If none of them changes it, the row goes back to black.
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                string txt = Util.SetNetworkColumn(ch.Name, netw, ref c);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, netw);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for stretches, with the same ref colour scheme as networks, using
        /// Util.SetStretchColumn.
        /// </summary>
        public static ListViewItem AddStretchItem(PWObjectListView lv, PWStretch strch, ListViewItem lvi) {
            if (strch == null || strch.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(strch);
            }
            if (lvi != null) {
                return RefreshStretchItem(strch, lvi);
            } else if (strch.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetStretchImage(strch, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(strch, "stretch", strch.Name, img);
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetStretchColumn(ch.Name, strch, ref c);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, strch);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given stretch object
        /// </summary>
        /// <param name="strch"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshStretchItem(PWStretch strch, ListViewItem lvi) {
            // Refresh for stretches. Each call recomputes the cells and the row colour, starting
            // again from black.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (strch == null || strch.Id == 0 || lvi == null) {
                return lvi;
            } else if (strch.IsDeleted) {
                lv.RemoveItem(lvi, strch);
                return null;
            }
            lvi.Text = strch.Name;
            string img = Util.GetStretchImage(strch, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            // c collects the colour from the column calls, as it does for networks, and becomes
            // ForeColor after the loop.
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                string txt = Util.SetStretchColumn(ch.Name, strch, ref c);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, strch);
            }
            return lvi;
        }

        /// <summary>
        /// Add-or-refresh for gateways, with the ref colour scheme and Util.SetGatewayColumn for
        /// the cells.
        /// </summary>
        public static ListViewItem AddGatewayItem(PWObjectListView lv, PWGateway gway, ListViewItem lvi) {
            if (gway == null || gway.Id == 0) {
                return null;
            }
            if (lvi == null) {
                lvi = lv.GetItem(gway);
            }
            if (lvi != null) {
                return RefreshGatewayItem(gway, lvi);
            } else if (gway.IsDeleted) {
                return null;
            }
            int col_cnt = lv.Columns.Count;
            string img = Util.GetGatewayImage(gway, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);
            lvi = lv.AddItem(gway, "stretch", gway.Name, img);
            // The colour after the last column call becomes the row's ForeColor, so for a given
            // gateway the column order of the list decides which call has the last word.
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                string txt = Util.SetGatewayColumn(ch.Name, gway, ref c);
                if (txt == null) {
                    txt = "";
                }
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(txt);
                sub.Name = ch.Name;
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, gway);
            }
            return lvi;
        }
        /// <summary>
        /// Refresh the ListViewItem for a given gateway object
        /// </summary>
        /// <param name="gway"></param>
        /// <param name="lvi"></param>
        /// <returns>the refreshed ListViewItem, or null when the object was deleted</returns>
        public static ListViewItem RefreshGatewayItem(PWGateway gway, ListViewItem lvi) {
            // Refresh for gateways. It recomputes the cells and colour for every column that has a
            // named sub-item.
            PWObjectListView lv = lvi.ListView as PWObjectListView;
            if (gway == null || gway.Id == 0 || lvi == null) {
                return lvi;
            } else if (gway.IsDeleted) {
                lv.RemoveItem(lvi, gway);
                return null;
            }
            lvi.Text = gway.Name;
            string img = Util.GetGatewayImage(gway, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
            if (lvi.ImageKey != img) {
                lvi.ImageKey = img;
            }
            Color c = Color.Black;
            foreach (ColumnHeader ch in lvi.ListView.Columns) {
                if (ch.Index == 0) {
                    continue;
                }
                if (!lvi.SubItems.ContainsKey(ch.Name)) {
                    continue;
                }
                string txt = Util.SetGatewayColumn(ch.Name, gway, ref c);
                if (txt != null) {
                    lvi.SubItems[ch.Name].Text = txt;
                }
            }
            lvi.ForeColor = c;
            if (lv.OnItemUpdated != null) {
                lv.OnItemUpdated(lvi, gway);
            }
            return lvi;
        }
        #endregion
        #region Events
        /// <summary>
        /// Returning false cancels the drag in OnItemDrag before Dragging.Start runs.
        /// </summary>
        public event DragConditionItemOnListHandler OnCheckDragItem;
        /// <summary>
        /// Called in OnDragOver once for each dragged item. The drop is allowed only if every call
        /// returns true.
        /// </summary>
        public event DropConditionItemOnListHandler OnCheckDropItem;
        /// <summary>
        /// Called in OnDragOver when a tree node is being dragged. It takes precedence over the
        /// item check.
        /// </summary>
        public event DropConditionNodeOnListHandler OnCheckDropNode;
        /// <summary>
        /// Called in OnDragDrop once for each dragged item, with the item under the cursor as
        /// target.
        /// </summary>
        public event DropItemOnListHandler OnDropItem;
        /// <summary>
        /// Called in OnDragDrop when a tree node is dropped. When both a node and items are
        /// present, both drop handlers run.
        /// </summary>
        public event DropNodeOnListHandler OnDropNode;
        /// <summary>
        /// With no subscriber the context menu is cancelled before it opens. The handler receives
        /// the first selected row and may set Cancel itself.
        /// </summary>
        public event MenuOpeningHandler OnMenuOpen;
        /// <summary>
        /// Returning false removes the object's row. This applies both in AddItem(obj) and for
        /// incoming updates that match ObjectType.
        /// </summary>
        public event ObjectFilterHandler OnFilterObject;
        /// <summary>
        /// Receives updates for objects whose runtime type differs from ObjectType. Its result is
        /// ignored, and those objects are never queued.
        /// </summary>
        public event ObjectFilterHandler OnFilterOtherObject;
        /// <summary>
        /// Called after every row is built or refreshed by the static Add and Refresh methods.
        /// </summary>
        public event ItemUpdatedHandler OnItemUpdated;

        public delegate bool DragConditionItemOnListHandler(ItemDragEventArgs e);
        public delegate bool DropConditionItemOnListHandler(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e);
        public delegate bool DropConditionNodeOnListHandler(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e);
        public delegate void DropItemOnListHandler(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e);
        public delegate void DropNodeOnListHandler(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e);
        public delegate bool ItemUpdatedHandler(ListViewItem lvi, PWClassObject obj);
        public delegate void MenuOpeningHandler(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e);
        public delegate bool ObjectFilterHandler(PWObjectListView lv, PWClassObject obj);
        #endregion
        #region members
        /// <summary>
        /// Maps each shown object to its row. GetItem and RemoveItem read and change it, and the
        /// Get and Load methods lock it while they read or rebuild.
        /// </summary>
        private Dictionary<PWClassObject, ListViewItem> _items = new Dictionary<PWClassObject, ListViewItem>();
        /// <summary>
        /// Objects with pending changes that have not yet reached their rows. They stay here while
        /// their row is off screen, until a timer tick or FlushUpdates applies them.
        /// </summary>
        private List<PWClassObject> _updatedobjs = new List<PWClassObject>();
        /// <summary>
        /// Fires every 1000 ms to retry queued updates. It is not started in InitializeComponent;
        /// it first runs after an update or FlushUpdates restarts it.
        /// </summary>
        private System.Windows.Forms.Timer tmUpdater;
        private System.Windows.Forms.ContextMenuStrip cmPanels;
        private System.Windows.Forms.ToolStripMenuItem miNew;
        private System.Windows.Forms.ToolStripMenuItem miCustom_1;
        private System.Windows.Forms.ToolStripMenuItem miCustom_2;
        private System.Windows.Forms.ToolStripMenuItem miCustom_3;
        private System.Windows.Forms.ToolStripMenuItem miEdit;
        private System.Windows.Forms.ToolStripMenuItem miCopy;
        private System.Windows.Forms.ToolStripMenuItem miPaste;
        private System.Windows.Forms.ToolStripMenuItem miDelete;
        private System.Windows.Forms.ToolStripMenuItem miDuplicate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miEnable;
        private System.Windows.Forms.ToolStripMenuItem miDisable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem miProperties;
        #endregion
        /// <summary>
        /// The control subscribes to Util's static update events here and unsubscribes in Dispose.
        /// Util_onObjectInfoUpdate returns early once the control is detached or disposed.
        /// </summary>
        public PWObjectListView()
            : base() {
            // Painting in one buffered pass cuts flicker while many rows are refreshed.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            InitializeComponent();
            this.AllowColumnReorder = true;
            // Util's events are static, so each subscription keeps a reference to this control
            // until Dispose removes it.
            Util.onGroupInfoUpdate += Util_onGroupInfoUpdate;
            Util.onApplianceInfoUpdate += Util_onApplianceInfoUpdate;
            Util.onModuleInfoUpdate += Util_onModuleInfoUpdate;
            Util.onTriggerInfoUpdate += Util_onTriggerInfoUpdate;
            Util.onScheduleInfoUpdate += Util_onScheduleInfoUpdate;
            Util.onNetworkInfoUpdate += Util_onNetworkInfoUpdate;
            Util.onStretchInfoUpdate += Util_onStretchInfoUpdate;
            Util.onGatewayInfoUpdate += Util_onGatewayInfoUpdate;
            SortColumn = 0;
            // SetColumnType, SetColumnTypes and Clear cast ListViewItemSorter to
            // ListViewItemComparer, so replacing the sorter with another type breaks those calls.
            ListViewItemSorter = new ListViewItemComparer();
            this.KeyPress += new KeyPressEventHandler(PWObjectListView_KeyPress);
            this.GotFocus += new EventHandler(PWObjectListView_GotFocus);
        }
        protected override void Dispose(bool disposing) {
            if (disposing) {
                Util.onGroupInfoUpdate -= Util_onGroupInfoUpdate;
                Util.onApplianceInfoUpdate -= Util_onApplianceInfoUpdate;
                Util.onModuleInfoUpdate -= Util_onModuleInfoUpdate;
                Util.onTriggerInfoUpdate -= Util_onTriggerInfoUpdate;
                Util.onScheduleInfoUpdate -= Util_onScheduleInfoUpdate;
                Util.onNetworkInfoUpdate -= Util_onNetworkInfoUpdate;
                Util.onStretchInfoUpdate -= Util_onStretchInfoUpdate;
                Util.onGatewayInfoUpdate -= Util_onGatewayInfoUpdate;
                // Stopping the timer keeps tmUpdater_Tick from draining the queue after the
                // control is disposed.
                if (tmUpdater != null) {
                    tmUpdater.Stop();
                }
            }
            base.Dispose(disposing);
        }
        public void SetColumnTypes(Type[] tps) {
            // Sets the comparer's type for column i from tps[i], for each i from 0 to tps.Length -
            // 1. Columns beyond the array keep whatever type they had.
            for (int i = 0; i < tps.Length; ++i) {
                (ListViewItemSorter as ListViewItemComparer).ColumnTypes[i] = tps[i];
            }
        }
        /// <summary>
        /// Sets the comparison type of a single column on the ListViewItemComparer sorter.
        /// </summary>
        public void SetColumnType(int column, Type tp) {
            (ListViewItemSorter as ListViewItemComparer).ColumnTypes[column] = tp;
        }
        private void PWClassObject_OnCacheCleared() {
            if (Items.Count > 0) {
                ClearItems();
            }
        }

        /// <summary>
        /// Passed to the gateway popup and the generic settings popup in ShowSettingsDialog; the
        /// stretch popup does not take it.
        /// </summary>
        public bool ReadOnlyPopups { get; set; }
        /// <summary>
        /// While true, incoming updates are queued but not applied, so a row being renamed is not
        /// overwritten mid-edit.
        /// </summary>
        public bool IsEditingLabel {
            get;
            protected set;
        }
        
        protected override void InitLayout() {
            base.InitLayout();
            // Raises the font to Util.Font when the current one is smaller. A larger font is kept.
            if (this.Font.Size < Util.Font.Size) {
                this.Font = Util.Font;
            }
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // BubbleEvent gets the key first. A true result marks it handled, and the base
            // ListView never sees it.
            if (BubbleEvent.ProcessCmdKey(this, ref msg, keyData)) {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        protected override void OnNotifyMessage(Message m) {
            if (m.Msg != 0x14)
                base.OnNotifyMessage(m);
        }
        /// <summary>
        /// Builds "name=width|" for each column in column order. Example: columns "name" 120 wide
        /// and "usage" 80 wide give "name=120|usage=80|". The constructor argument is only an
        /// initial capacity.
        /// </summary>
        public string GetSettings() {
            StringBuilder sb = new StringBuilder(Columns.Count);
            foreach (ColumnHeader ch in Columns) {
                sb.AppendFormat("{0}={1}|", ch.Name, ch.Width);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Stores this list as the shared TabOrder.FocusedControl every time it gains focus.
        /// </summary>
        void PWObjectListView_GotFocus(object sender, EventArgs e) {
            TabOrder.FocusedControl = this;
        }

        void PWObjectListView_KeyPress(object sender, KeyPressEventArgs e) {
            // Routes KeyPress through BubbleEvent so handlers registered with
            // AddTopKeyPressHandler see it.
            BubbleEvent.Event_KeyPress(this, e);
        }
        /// <summary>
        /// Holds a sorter that SupendSorting detached because it was not a ListViewItemComparer,
        /// until ResumeSorting puts it back.
        /// </summary>
        private IComparer _suspendedsorter;
        
        /// <summary>
        /// A ListViewItemComparer stays attached and is only flagged Suspended. Any other sorter,
        /// null included, is detached and stored. Calls must pair with ResumeSorting, which undoes
        /// whichever form was used.
        /// </summary>
        public void SupendSorting() {
            ListViewItemComparer ic = ListViewItemSorter as ListViewItemComparer;
            if (ic != null) {
                ic.Suspended = true;
                return;
            }
            _suspendedsorter = ListViewItemSorter;
            this.ListViewItemSorter = null;
        }
        /// <summary>
        /// Clears the comparer's Suspended flag, or reattaches the stored sorter and forgets it.
        /// </summary>
        public void ResumeSorting() {
            ListViewItemComparer ic = ListViewItemSorter as ListViewItemComparer;
            if (ic != null) {
                ic.Suspended = false;
                return;
            }
            ListViewItemSorter = _suspendedsorter;
            _suspendedsorter = null;
        }
        protected override void OnColumnClick(ColumnClickEventArgs e) {
            // The comparer is captured before FlushUpdates, and queued updates are applied before
            // sorting so the sort sees current cell text.
            ListViewItemComparer lvic = ListViewItemSorter as ListViewItemComparer;
            FlushUpdates();
            if (lvic != null) {
                // SetSortColumn receives the clicked column index; how repeated clicks on one
                // column are handled lies with the comparer.
                lvic.SetSortColumn(e.Column);
            }
            Sort();
        }
        #region drag and drop
        protected override void OnItemDrag(ItemDragEventArgs e) {
            base.OnItemDrag(e);
            // Only a left-button drag starts a drag, and only after OnCheckDragItem, when
            // subscribed, agrees.
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                if (OnCheckDragItem != null) {
                    if (!OnCheckDragItem(e)) {
                        return;
                    }
                }
                Dragging.Start((ListViewItem)e.Item);
            }

        }
        /// <summary>
        /// The row highlighted as a drop target on the previous DragOver, so it can be unselected
        /// when the cursor moves.
        /// </summary>
        private ListViewItem prevtargetitem;
        protected override void OnDragOver(DragEventArgs e) {
            base.OnDragOver(e);
            ListViewItem targetitem = Dragging.GetTargetItem(this, e);
            TreeNode draggednode = Dragging.GetDraggedNode(e);
            ListViewItem draggeditem = Dragging.GetDraggedItem(e);
            bool proceed = false;
            // A dragged tree node is checked first. Items are checked only when no node check
            // applies, and the first refusal among them stops the loop.
            if (draggednode != null && OnCheckDropNode != null) {
                proceed = OnCheckDropNode(targetitem, draggednode, e);
            } else if (draggeditem != null && OnCheckDropItem != null) {
                proceed = true;
                foreach (ListViewItem itm in Dragging.GetDraggedItems(e)) {
                    if (!OnCheckDropItem(targetitem, itm, e)) {
                        proceed = false;
                        break;
                    }
                }
            }
            // The previous target is unselected only while it is still in Items. A row removed
            // meanwhile is left as the remembered target.
            if (prevtargetitem != null) {
                if (Items.Contains(prevtargetitem)) {
                    prevtargetitem.Selected = false;
                    prevtargetitem = null;
                }
            }
            // When the drop is allowed, the row under the cursor is selected as a highlight and
            // remembered. With no row under the cursor, nothing is highlighted, but the effect is
            // still set.
            if (proceed) {
                if (targetitem != null) {
                    targetitem.Selected = true;
                    prevtargetitem = targetitem;
                }
                // Copy when bit 4 of KeyState is set, which WinForms documents as the Shift key;
                // Move otherwise.
                e.Effect = (e.KeyState & 4) == 4 ? DragDropEffects.Copy : DragDropEffects.Move;
            } else {
                e.Effect = DragDropEffects.None;
            }
        }
        protected override void OnDragDrop(DragEventArgs e) {
            ListViewItem targetitem = Dragging.GetTargetItem(this, e);
            TreeNode draggednode = Dragging.GetDraggedNode(e);
            ListViewItem draggeditem = Dragging.GetDraggedItem(e);
            // Unlike OnDragOver, the node and item handlers are not exclusive; both run when both
            // kinds of data are present.
            if (draggednode != null && OnDropNode != null) {
                OnDropNode(targetitem, draggednode, e);
            }
            if (draggeditem != null && OnDropItem != null) {
                foreach (ListViewItem itm in Dragging.GetDraggedItems(e)) {
                    OnDropItem(targetitem, itm, e);
                }
            }
            // Clears the drop-target highlight left by the last OnDragOver.
            if (prevtargetitem != null) {
                if (Items.Contains(prevtargetitem)) {
                    prevtargetitem.Selected = false;
                    prevtargetitem = null;
                }
            }
        }
        #endregion
        protected override void OnDoubleClick(EventArgs e) {
            // NotSelectable also skips the base call, so no DoubleClick event is raised.
            if (NotSelectable) {
                return;
            }
            base.OnDoubleClick(e);
            // Null makes ShowSettingsDialog use the first selected row.
            ShowSettingsDialog(null);
        }
        /// <summary>
        /// Returns false when the list is NotSelectable, no row is given or selected, or the row's
        /// Tag is not a PWClassObject. Stretches and gateways get their own popups and always
        /// return true; every other object returns the generic popup's result.
        /// </summary>
        public bool ShowSettingsDialog(ListViewItem lvi) {
            if (NotSelectable) {
                return false;
            }
            if (lvi == null) {
                lvi = SelectedItems.Count > 0 ? SelectedItems[0] : null;
            }
            if (lvi == null) {
                return false;
            }
            PWClassObject obj = lvi.Tag as PWClassObject;
            GetItem(obj);
            if (obj == null) {
                return false;
            }
            if (obj is PWStretch) {
                StretchSettingsPopup.Show(this.Parent, (obj as PWStretch));
            } else if (obj is PWGateway) {
                StretchLiteSettingsPopup.Show(this.Parent, (obj as PWGateway),ReadOnlyPopups);
            } else {
                if (!SettingsPopup.ShowSettings(this.Parent, obj,ReadOnlyPopups)) {
                    return false;
                }
            }
            return true;
        }

        
        #region addremoveitem
        /// <summary>
        /// Creates a new row and records it in _items. It neither filters nor checks for an
        /// existing row; the per-type Add methods look up the existing row before calling it.
        /// </summary>
        public ListViewItem AddItem(PWClassObject obj, string type, string name, string img) {
            ListViewItem res;
            switch (this.View) {
                case System.Windows.Forms.View.LargeIcon:
                case System.Windows.Forms.View.Tile:
                    // MakeIcon is given the list and the image key before the row refers to that
                    // key.
                    Valnelix.Images.Util.MakeIcon(this.LargeImageList, img);
                    break;
                default:
                    Valnelix.Images.Util.MakeIcon(this.LargeImageList, img);
                    break;
            }
            // The name serves as both the item key and its text, and img is the image key.
            res = this.Items.Add(name, name, img);
            res.Tag = obj;
            if (obj != null) {
                // The indexer replaces any earlier row recorded for the same object, so the map
                // always points at the newest row.
                _items[obj] = res;
            }
            return res;
        }
        /// <summary>
        /// Either argument may be null. A missing row is looked up from the object, and a missing
        /// object is taken from the row's Tag. If neither leads to a row, nothing happens.
        /// </summary>
        public void RemoveItem(ListViewItem lvi, PWClassObject obj) {
            lock (_items) {
                if (lvi == null) {
                    if (obj == null || !_items.TryGetValue(obj, out lvi)) {
                        return;
                    }
                } else if (obj == null) {
                    obj = lvi.Tag as PWClassObject;
                }
                // Removing the row comes first, and then the object leaves both the map and the
                // update queue, so a pending update cannot recreate it.
                lvi.Remove();
                if (obj != null) {
                    _items.Remove(obj);
                    _updatedobjs.Remove(obj);
                }
            }
        }
        /// <summary>
        /// Returns null for a null or deleted object. A deleted object's map entry stays until
        /// RemoveItem is called for it.
        /// </summary>
        public ListViewItem GetItem(PWClassObject obj) {
            ListViewItem lvi;
            if (obj == null || obj.IsDeleted) {
                return null;
            }
            lock (_items) {
                if (_items.TryGetValue(obj, out lvi)) {
                    // A row whose ListView is null was taken out of the control without going
                    // through RemoveItem, so its stale entry is dropped here. Monitor locks are
                    // re-entrant, so the nested lock in RemoveItem does not block on this thread.
                    if (lvi.ListView == null) {
                        RemoveItem(lvi, obj);
                        return null;
                    }
                    return lvi;
                }
            }
            return null;
        }
        /// <summary>
        /// Each typed Util event handler forwards to the shared Util_onObjectInfoUpdate.
        /// </summary>
        void Util_onTriggerInfoUpdate(PWTrigger swi) {
            Util_onObjectInfoUpdate(swi);
        }
        void Util_onApplianceInfoUpdate(PWAppliance appl) {
            Util_onObjectInfoUpdate(appl);
        }
        void Util_onModuleInfoUpdate(PWModule mod) {
            Util_onObjectInfoUpdate(mod);
        }
        void Util_onGroupInfoUpdate(PWGroup group) {
            Util_onObjectInfoUpdate(group);
        }
        void Util_onNetworkInfoUpdate(PWNetwork netw) {
            Util_onObjectInfoUpdate(netw);
        }
        void Util_onStretchInfoUpdate(PWStretch strch) {
            Util_onObjectInfoUpdate(strch);
        }
        void Util_onGatewayInfoUpdate(PWGateway gway) {
            Util_onObjectInfoUpdate(gway);
        }
        void Util_onScheduleInfoUpdate(PWSchedule sched) {
            Util_onObjectInfoUpdate(sched);
        }
        /// <summary>
        /// Handles one update, or, with null, only drains the queue. The object is first filtered,
        /// then queued, and then every queued object whose row is new or visible is applied.
        /// </summary>
        void Util_onObjectInfoUpdate(PWClassObject obj) {
            // Stopping the timer keeps a tick from running the same drain in the middle of this
            // call; the finally block restarts it.
            tmUpdater.Stop();
            if (this.Parent == null || this.IsDisposed) {
                return;
            }
            #region filter
            try {
                PWClassObject updobj;
                ListViewItem lvi;
                lock (_updatedobjs) {
                    if (obj != null) {
                        PWClassObject po = obj;
                        // Deleted or invalidated objects lose their row before any type check, so
                        // this works whatever ObjectType is.
                        if (po.IsDeleted || po.Invalidated) {
                            RemoveItem(null, po);
                            return;
                        }
                        if (ObjectType == null) {
                            return;
                        }
                        // The comparison uses the exact runtime type. Example: once two Load
                        // methods have set ObjectType to typeof(PWClassObject), an appliance's
                        // runtime type no longer matches, and its updates go to
                        // OnFilterOtherObject instead of the queue.
                        if (ObjectType != po.GetType()) {
                            if (OnFilterOtherObject != null) {
                                OnFilterOtherObject(this, po);
                            }
                            return;
                        }
                        if (OnFilterObject != null) {
                            if (!OnFilterObject(this, obj)) {
                                RemoveItem(null, obj);
                                return;
                            }
                        }
                        // An object stays queued only once, however many notifications arrive
                        // before it is applied.
                        if (!_updatedobjs.Contains(obj)) {
                            _updatedobjs.Add(obj);
                        }
                    }
                    // Everything stays queued while a label is being edited. The finally block
                    // restarts the timer, so the next tick retries.
                    if (IsEditingLabel) {
                        return;//do not update this view when in edit mode
                    }
                    // The loop runs over a copy because applied entries are removed from
                    // _updatedobjs inside it. Example: with three queued modules and one row
                    // scrolled out of view, two are applied and one waits for a later tick or
                    // FlushUpdates.
                    foreach (PWClassObject upd in new List<PWClassObject>(_updatedobjs)) {
                        updobj = upd;
                        lvi = GetItem(updobj);
                        if (lvi == null || IsVisible(lvi)) {
                            // AddItem(obj, lvi) dispatches to the per-type Add method, which
                            // refreshes an existing row. When that yields null, the row is
                            // removed.
                            AddItem(updobj, lvi);
                            _updatedobjs.Remove(updobj);
                        }
                    }
                }
            } finally {
                tmUpdater.Start();
            }
            #endregion
        }
        #endregion
        #region Timer
        /// <summary>
        /// Applies every queued object whether or not its row is visible, then empties the queue.
        /// Unlike the tick path, it does not wait while IsEditingLabel is set.
        /// </summary>
        public void FlushUpdates() {
            tmUpdater.Stop();
            try {
                lock (_updatedobjs) {
                    foreach (PWClassObject updobj in new List<PWClassObject>(_updatedobjs)) {
                        // The row is passed as null so each per-type Add method looks it up
                        // itself.
                        AddItem(updobj, null);
                    }
                    _updatedobjs.Clear();
                }
            } finally {
                tmUpdater.Start();
            }
        }
        private void tmUpdater_Tick(object sender, EventArgs e) {
            // A hidden list skips the tick, so queued changes wait until it is visible again or
            // FlushUpdates runs.
            if (!Visible) {
                return;
            }
            // A null object skips the filter step and only drains the queue.
            Util_onObjectInfoUpdate(null);
        }
        #endregion
        #region get
        /// <summary>
        /// Returns a new list built from the dictionary keys, so callers can add or remove rows
        /// while iterating it. Its order follows the dictionary's enumeration, not the on-screen
        /// order.
        /// </summary>
        public List<PWAppliance> GetAppliances() {
            List<PWAppliance> res = new List<PWAppliance>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWAppliance) {
                        res.Add(itm as PWAppliance);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Built from SelectedItems in the order the list reports them. Rows whose appliance is
        /// Invalidated are left out; the other GetSelected methods have no such check.
        /// </summary>
        public List<PWAppliance> GetSelectedAppliances() {
            List<PWAppliance> res = new List<PWAppliance>(SelectedItems.Count);
            lock (_items) {
                foreach (ListViewItem lvi in SelectedItems) {
                    PWAppliance itm = lvi.Tag as PWAppliance;
                    if (itm != null && !itm.Invalidated) {
                        res.Add(itm);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every module in the map, filtered with an is check.
        /// </summary>
        public List<PWModule> GetModules() {
            List<PWModule> res = new List<PWModule>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWModule) {
                        res.Add(itm as PWModule);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Modules behind the selected rows. Rows whose Tag is another type are skipped.
        /// </summary>
        public List<PWModule> GetSelectedModules() {
            List<PWModule> res = new List<PWModule>(SelectedItems.Count);
            lock (_items) {
                foreach (ListViewItem lvi in SelectedItems) {
                    PWModule itm = lvi.Tag as PWModule;
                    if (itm != null) {
                        res.Add(itm);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Gateways behind the selected rows, in selection order.
        /// </summary>
        public List<PWGateway> GetSelectedGateways() {
            List<PWGateway> res = new List<PWGateway>(SelectedItems.Count);
            lock (_items) {
                foreach (ListViewItem lvi in SelectedItems) {
                    PWGateway itm = lvi.Tag as PWGateway;
                    if (itm != null) {
                        res.Add(itm);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every network key, in dictionary order.
        /// </summary>
        public List<PWNetwork> GetNetworks() {
            List<PWNetwork> res = new List<PWNetwork>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWNetwork) {
                        res.Add(itm as PWNetwork);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every stretch key in the map.
        /// </summary>
        public List<PWStretch> GetStretches() {
            List<PWStretch> res = new List<PWStretch>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWStretch) {
                        res.Add(itm as PWStretch);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every gateway key in the map.
        /// </summary>
        public List<PWGateway> GetGateways() {
            List<PWGateway> res = new List<PWGateway>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWGateway) {
                        res.Add(itm as PWGateway);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every trigger key in the map.
        /// </summary>
        public List<PWTrigger> GetSwitchTriggers() {
            List<PWTrigger> res = new List<PWTrigger>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWTrigger) {
                        res.Add(itm as PWTrigger);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every schedule key in the map.
        /// </summary>
        public List<PWSchedule> GetSchedules() {
            List<PWSchedule> res = new List<PWSchedule>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWSchedule) {
                        res.Add(itm as PWSchedule);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of every group key in the map.
        /// </summary>
        public List<PWGroup> GetGroups() {
            List<PWGroup> res = new List<PWGroup>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWGroup) {
                        res.Add(itm as PWGroup);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Groups behind the selected rows; the list starts without a capacity hint.
        /// </summary>
        public List<PWGroup> GetSelectedGroups() {
            List<PWGroup> res = new List<PWGroup>();
            lock (_items) {
                foreach (ListViewItem lvi in SelectedItems) {
                    PWGroup itm = lvi.Tag as PWGroup;
                    if (itm != null) {
                        res.Add(itm);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Snapshot of the map keys that are rooms.
        /// </summary>
        public List<PWRoom> GetRooms() {
            List<PWRoom> res = new List<PWRoom>();
            lock (_items) {
                foreach (var itm in _items.Keys) {
                    if (itm is PWRoom) {
                        res.Add(itm as PWRoom);
                    }
                }
            }
            return res;
        }
        #endregion
        public ListViewItem AddItem(PWClassObject obj) {
            // An object passes only when OnFilterObject is absent or returns true, and it is not
            // deleted. Any object that fails loses its existing row.
            if ((OnFilterObject == null || OnFilterObject(this, obj)) && !obj.IsDeleted) {
                return AddItem(obj, null);
            }
            RemoveItem(null, obj);
            return null;
        }
        /// <summary>
        /// Dispatches on the runtime type with is checks in a fixed order, and the first match
        /// wins. An unknown type, or any null result from an Add method (Id 0, deleted), leads to
        /// RemoveItem so no stale row is kept.
        /// </summary>
        public ListViewItem AddItem(PWClassObject obj, ListViewItem lvi) {
            if (obj is PWAppliance) {
                lvi = AddApplianceItem(this, obj as PWAppliance, lvi);
            } else if (obj is PWModule) {
                lvi = AddModuleItem(this, obj as PWModule, lvi);
            } else if (obj is PWTrigger) {
                lvi = AddSwitchTriggerItem(this, obj as PWTrigger, lvi);
            } else if (obj is PWGroup) {
                lvi = AddGroupItem(this, obj as PWGroup, lvi);
            } else if (obj is PWSchedule) {
                lvi = AddScheduleItem(this, obj as PWSchedule, lvi);
            } else if (obj is PWNetwork) {
                lvi = AddNetworkItem(this, obj as PWNetwork, lvi);
            } else if (obj is PWStretch) {
                lvi = AddStretchItem(this, obj as PWStretch, lvi);
            } else if (obj is PWGateway) {
                lvi = AddGatewayItem(this, obj as PWGateway, lvi);
            } else {
                lvi = null;
            }
            if (lvi == null) {
                RemoveItem(null, obj);
            }
            return lvi;
        }
        #region loaders
        /// <summary>
        /// Reconciles the rows against list. Redraw is held with BeginUpdate and sorting is
        /// suspended, so the additions do not each trigger a repaint or re-sort.
        /// </summary>
        public void LoadAppliances(IList<PWAppliance> list) {
            this.BeginUpdate();
            SupendSorting();
            // ObjectType becomes PWAppliance when it was null, and PWClassObject when it held
            // another type. Example: LoadModules followed by LoadAppliances leaves ObjectType as
            // PWClassObject.
            if (ObjectType != typeof(PWAppliance)) {
                ObjectType = ObjectType == null ? typeof(PWAppliance) : typeof(PWClassObject);
            }
            lock (_items) {
                // Appliance rows whose object is not in list are removed first; rows of other
                // kinds are untouched. list.Contains uses the objects' equality.
                List<PWAppliance> dl = GetAppliances();
                foreach (PWAppliance a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                // Each object goes through AddItem(obj), which applies OnFilterObject, skips
                // deleted objects and refreshes an existing row instead of adding a duplicate.
                foreach (PWAppliance a in list) {
                    AddItem(a);
                }
            }
            EndUpdate();
            ResumeSorting();
        }

        /// <summary>
        /// Same reconcile as LoadAppliances, for modules, with ObjectType merged by the same rule.
        /// </summary>
        public void LoadModules(IList<PWModule> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWModule)) {
                ObjectType = ObjectType == null ? typeof(PWModule) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWModule> dl = GetModules();
                foreach (PWModule a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWModule a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for networks. Network rows not in list are removed, and the rest are
        /// added or refreshed.
        /// </summary>
        public void LoadNetworks(IList<PWNetwork> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWNetwork)) {
                ObjectType = ObjectType == null ? typeof(PWNetwork) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWNetwork> dl = GetNetworks();
                foreach (PWNetwork a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWNetwork a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for stretches.
        /// </summary>
        public void LoadStretches(IList<PWStretch> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWStretch)) {
                ObjectType = ObjectType == null ? typeof(PWStretch) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWStretch> dl = GetStretches();
                foreach (PWStretch a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWStretch a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for gateways.
        /// </summary>
        public void LoadGateways(IList<PWGateway> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWGateway)) {
                ObjectType = ObjectType == null ? typeof(PWGateway) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWGateway> dl = GetGateways();
                foreach (PWGateway a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWGateway a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for switch triggers.
        /// </summary>
        public void LoadSwitchTriggers(IList<PWTrigger> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWTrigger)) {
                ObjectType = ObjectType == null ? typeof(PWTrigger) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWTrigger> dl = GetSwitchTriggers();
                foreach (PWTrigger a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWTrigger a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for schedules.
        /// </summary>
        public void LoadSchedules(IList<PWSchedule> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWSchedule)) {
                ObjectType = ObjectType == null ? typeof(PWSchedule) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWSchedule> dl = GetSchedules();
                foreach (PWSchedule a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWSchedule a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Same reconcile for groups.
        /// </summary>
        public void LoadGroups(IList<PWGroup> list) {
            this.BeginUpdate();
            SupendSorting();
            if (ObjectType != typeof(PWGroup)) {
                ObjectType = ObjectType == null ? typeof(PWGroup) : typeof(PWClassObject);
            }
            lock (_items) {
                List<PWGroup> dl = GetGroups();
                foreach (PWGroup a in dl) {
                    if (!list.Contains(a)) {
                        RemoveItem(null, a);
                    }
                }
                foreach (PWGroup a in list) {
                    AddItem(a);
                }
            }
            ResumeSorting();
            this.EndUpdate();
        }
        /// <summary>
        /// Removes the rows, the object map and the queue, then the comparer's column types, and
        /// through base.Clear the columns as well.
        /// </summary>
        public void Clear() {
            BeginUpdate();
            ClearItems();
            (ListViewItemSorter as ListViewItemComparer).ColumnTypes.Clear();
            base.Clear();
            EndUpdate();
        }
        /// <summary>
        /// Empties the rows, the object map and the update queue together, so GetItem cannot return
        /// a row from before the clear. The columns are kept.
        /// </summary>
        public void ClearItems() {
            BeginUpdate();
            Items.Clear();
            _items.Clear();
            _updatedobjs.Clear();
            EndUpdate();
        }
        #endregion
        #region Designer onderdelen
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Creates the update timer and the context menu in the components container. The menu is
        /// not attached here; SetContextMenu hands cmPanels to PWMenu together with this control's
        /// Opening and ItemClicked handlers.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tmUpdater = new System.Windows.Forms.Timer(this.components);
            this.cmPanels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.miPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.miDuplicate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miEnable = new System.Windows.Forms.ToolStripMenuItem();
            this.miDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.miCustom_1 = new System.Windows.Forms.ToolStripMenuItem();
            this.miCustom_2 = new System.Windows.Forms.ToolStripMenuItem();
            this.miCustom_3 = new System.Windows.Forms.ToolStripMenuItem();
            this.cmPanels.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmUpdater
            // 
            this.tmUpdater.Interval = 1000;
            this.tmUpdater.Tick += new System.EventHandler(this.tmUpdater_Tick);
            // 
            // cmPanels
            // 
            this.cmPanels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNew,
            this.miCustom_1,
            this.miCustom_2,
            this.miCustom_3,
            this.miEdit,
            this.miCopy,
            this.miPaste,
            this.miDelete,
            this.miDuplicate,
            this.toolStripSeparator1,
            this.miEnable,
            this.miDisable,
            this.toolStripSeparator2,
            this.miProperties});
            this.cmPanels.Name = "cmPanels";
            this.cmPanels.Size = new System.Drawing.Size(234, 192);
            this.cmPanels.Opening += new System.ComponentModel.CancelEventHandler(this.cmPanels_Opening);
            // 
            // miNew
            // 
            this.miNew.Name = "miNew";
            this.miNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.miNew.Size = new System.Drawing.Size(201, 22);
            this.miNew.Text = "{New}";
            // 
            // miEdit
            // 
            this.miEdit.Name = "miEdit";
            this.miEdit.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miEdit.Size = new System.Drawing.Size(201, 22);
            this.miEdit.Text = "{Edit}";
            // 
            // miCustom_1
            // 
            this.miCustom_1.Name = "miCustom_1";
            this.miCustom_1.Size = new System.Drawing.Size(233, 22);
            this.miCustom_1.Text = "{Custom 1}";
            // 
            // miCustom_2
            // 
            this.miCustom_2.Name = "miCustom_2";
            this.miCustom_2.Size = new System.Drawing.Size(233, 22);
            this.miCustom_2.Text = "{Custom 2}";
            // 
            // miCustom_3
            // 
            this.miCustom_3.Name = "miCustom_3";
            this.miCustom_3.Size = new System.Drawing.Size(233, 22);
            this.miCustom_3.Text = "{Custom 3}";
            // 
            // miCopy
            // 
            this.miCopy.Name = "miCopy";
            this.miCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.miCopy.Size = new System.Drawing.Size(201, 22);
            this.miCopy.Text = "{Copy}";
            // 
            // miPaste
            // 
            this.miPaste.Name = "miPaste";
            this.miPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.miPaste.Size = new System.Drawing.Size(201, 22);
            this.miPaste.Text = "{Paste}";
            // 
            // miDelete
            // 
            this.miDelete.Name = "miDelete";
            this.miDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete ;
            this.miDelete.Size = new System.Drawing.Size(201, 22);
            this.miDelete.Text = "{Delete}";
            // 
            // miDuplicate
            // 
            this.miDuplicate.Name = "miDuplicate";
            this.miDuplicate.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control) 
            | System.Windows.Forms.Keys.D)));
            this.miDuplicate.Size = new System.Drawing.Size(201, 22);
            this.miDuplicate.Text = "{Duplicate}";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(198, 6);
            // 
            // miEnable
            // 
            System.Windows.Forms.Keys key = System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
            this.miEnable.Name = "miEnable";
            this.miEnable.ShortcutKeys = key;
            this.miEnable.Size = new System.Drawing.Size(201, 22);
            this.miEnable.Text = "{Enable}";
            // 
            // miDisable
            // 
            this.miDisable.Name = "miDisable";
            this.miDisable.ShortcutKeys = System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
            this.miDisable.Size = new System.Drawing.Size(201, 22);
            this.miDisable.Text = "{Disable}";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(198, 6);
            // 
            // miProperties
            // 
            this.miProperties.Name = "miProperties";
            this.miProperties.ShortcutKeys = System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Alt;
            this.miProperties.Size = new System.Drawing.Size(201, 22);
            this.miProperties.Text = "{Properties}";
            // 
            // PWObjectListView
            // 
            this.cmPanels.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #region contextmenu
        /// <summary>
        /// Fills the column lists used by RefreshApplianceItem and RefreshModuleItem during status
        /// updates. A column name missing from a list is not refreshed by a status update.
        /// </summary>
        static PWObjectListView() {
            string[] a = new string[] { "usage", "production", "usagetoday", 
                "lastcontact", "total", "totalsince", "missingcnt", 
                "logaddress", "logcomplete", "update" };
            _fastApplianceCols = new List<string>(a);
            string[] m = new string[] { "value", "usage", "lastcontact", "logaddress", "update" };
            _fastModuleCols = new List<string>(m);
        }
        /// <summary>
        /// PWMenu sets up cmPanels for this list from itms and wires cmPanels_Opening and
        /// cmPanels_ItemClicked.
        /// </summary>
        public void SetContextMenu(PWMenu.ContextMenuItem itms) {
            PWMenu.SetContextMenu(cmPanels, this, cmPanels_Opening, cmPanels_ItemClicked, itms);
        }
        /// <summary>
        /// Changes one custom item's title and shortcut on the control's ContextMenuStrip.
        /// </summary>
        public void SetContextMenuItem(PWMenu.ContextMenuItem itm, string title, Keys shortcut) {
            PWMenu.SetCustomItem(ContextMenuStrip, itm, title, shortcut);
        }
        private void cmPanels_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            // Without an OnMenuOpen subscriber, the menu never opens.
            if (OnMenuOpen == null) {
                e.Cancel = true;
                return;
            }
            // Passes the first selected row, or null when nothing is selected, so the handler can
            // adapt or cancel the menu.
            ListViewItem lvi = this.SelectedItems.Count > 0 ? this.SelectedItems[0] : null;
            OnMenuOpen(lvi, e);
        }
        private void cmPanels_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // Clicks are ignored when the list is NotSelectable or the item cannot be selected,
            // which also covers separators.
            if (NotSelectable || !e.ClickedItem.CanSelect) {
                return;
            }
            // The click is turned into a key-up carrying the item's shortcut keys, so a menu
            // choice and its shortcut take the same path. An item with no shortcut produces
            // Keys.None.
            this.OnKeyUp(new KeyEventArgs(((ToolStripMenuItem)e.ClickedItem).ShortcutKeys));
        }
        #endregion
    }
}
