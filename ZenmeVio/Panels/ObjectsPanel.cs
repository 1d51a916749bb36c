/*
 * Lists the objects of one kind that a subclass supplies through GetObjects and CreateObject, and
 * keeps the name box and buttons in step with the selected row. Each change (new, delete, save, or
 * a settings popup that saved) goes to storage first and then reloads the whole list through
 * LoadList. LoadList reselects the given object, or else the first row, and refreshes the editing
 * controls. Init reloads but keeps the current selection, and it sets up the column, menu and tab
 * order only the first time. Names stay unique per type: CheckName checks them on save, and
 * btNew_Click numbers them.
 */
using System;
using System.Collections;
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
	/// Base of the settings panels that list objects of one kind by name (appliances, rooms,
	/// groups): select one to rename it, add a new one, delete one; double-click, Alt+Enter or
	/// the list's menu opens the object's settings popup.
	/// </summary>
	public abstract class ObjectsPanel : PWSubPanel
	{
		protected PWObjectListView lvObjects;
		protected Label lbName;
		protected PWTextBox tbName;
		protected PWTextButton btNew;
		protected PWTextButton btDelete;
		protected PWTextButton btSave;

		protected ObjectsPanel()
		{
			this.lvObjects = new PWObjectListView();
			this.lbName = new Label();
			this.tbName = new PWTextBox();
			this.btNew = new PWTextButton();
			this.btDelete = new PWTextButton();
			this.btSave = new PWTextButton();
			this.pnBottom.SuspendLayout();
			this.SuspendLayout();
			this.lvObjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.lvObjects.FullRowSelect = true;
			this.lvObjects.HideSelection = false;
			this.lvObjects.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			this.lvObjects.Location = new Point(10, 10);
			this.lvObjects.MultiSelect = false;
			this.lvObjects.Name = "lvObjects";
			this.lvObjects.Size = new Size(250, 480);
			this.lvObjects.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			this.lvObjects.TabIndex = 0;
			this.lvObjects.View = View.Details;
			this.lvObjects.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvObjects_OnMenuOpen);
			this.lvObjects.KeyUp += new KeyEventHandler(lvObjects_KeyUp);
			this.lvObjects.SelectedIndexChanged += new EventHandler(lvObjects_SelectedIndexChanged);
			this.lbName.AutoSize = true;
			this.lbName.BackColor = Color.Transparent;
			this.lbName.Location = new Point(275, 13);
			this.lbName.Name = "lbName";
			this.lbName.Text = "{Name}";
			this.tbName.Location = new Point(340, 10);
			this.tbName.Name = "tbName";
			this.tbName.Size = new Size(250, 20);
			this.tbName.TabIndex = 1;
			this.btNew.Location = new Point(10, 30);
			this.btNew.Name = "btNew";
			this.btNew.Size = new Size(90, 23);
			this.btNew.Title = "{New}";
			this.btNew.Click += new EventHandler(btNew_Click);
			this.btDelete.Location = new Point(110, 30);
			this.btDelete.Name = "btDelete";
			this.btDelete.Size = new Size(90, 23);
			this.btDelete.Title = "{Delete}";
			this.btDelete.Click += new EventHandler(btDelete_Click);
			this.btSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btSave.Location = new Point(545, 30);
			this.btSave.Name = "btSave";
			this.btSave.Size = new Size(90, 23);
			this.btSave.Title = "{Save}";
			this.btSave.Click += new EventHandler(btSave_Click);
			this.pnBottom.Controls.Add(this.btNew);
			this.pnBottom.Controls.Add(this.btDelete);
			this.pnBottom.Controls.Add(this.btSave);
			this.Controls.Add(this.lvObjects);
			this.Controls.Add(this.lbName);
			this.Controls.Add(this.tbName);
			this.Size = new Size(946, 655);
			this.pnBottom.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
			// The event is static, so every panel instance hears popups saved from anywhere; the
			// handler below reloads only a visible panel.
			SettingsPopup.OnAfterShowSettings += new SettingsPopup.AfterShowSettingsHandler(SettingsPopup_OnAfterShowSettings);
		}

		/// <summary>
		/// The objects listed, in the order shown.
		/// </summary>
		protected abstract IEnumerable GetObjects();

		/// <summary>
		/// A new object of the kind, not stored yet.
		/// </summary>
		protected abstract PWClassObject CreateObject();

		/// <summary>
		/// Fills the list; a kind the list view has no loader for gets a row by name.
		/// </summary>
		protected virtual void LoadObjects()
		{
			lvObjects.ClearItems();
			foreach (PWClassObject obj in GetObjects())
			{
				lvObjects.AddItem(obj, "object", obj.Name, obj.ImageName);
			}
		}

		/// <summary>
		/// With MultiSelect off, at most one row is selected; null means no selection, which
		/// disables editing in lvObjects_SelectedIndexChanged.
		/// </summary>
		protected PWClassObject Selected
		{
			get { return lvObjects.SelectedItems.Count > 0 ? PWObjectListView.GetObject(lvObjects.SelectedItems[0]) : null; }
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			if (firsttime)
			{
				lvObjects.Columns.Add("name", _T("{Name}"), 225);
				lvObjects.SetContextMenu(PWMenu.ContextMenuItem.New | PWMenu.ContextMenuItem.Edit | PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Properties);
				GetTabOrder().AddToTabOrder(lvObjects, tbName, btNew, btDelete, btSave);
			}
			// Passing the current selection keeps it across reloads; with nothing selected yet,
			// LoadList falls back to the first row.
			LoadList(Selected);
		}

		protected void LoadList(PWClassObject select)
		{
			LoadObjects();
			ListViewItem lvi = lvObjects.GetItem(select);
			// When select has no row (null, or just deleted), the first row is chosen; an empty
			// list leaves nothing selected.
			if (lvi == null && lvObjects.Items.Count > 0)
			{
				lvi = lvObjects.Items[0];
			}
			if (lvi != null)
			{
				lvi.Selected = lvi.Focused = true;
				lvi.EnsureVisible();
			}
			// Called directly so the name box and buttons are refreshed even when the list ends up
			// empty and no selection event fires.
			lvObjects_SelectedIndexChanged(lvObjects, EventArgs.Empty);
		}

		/// <summary>
		/// A popup that saved may have renamed the object or changed what the list shows.
		/// </summary>
		private void SettingsPopup_OnAfterShowSettings(PWClassObject obj, bool saved)
		{
			if (saved && Visible)
			{
				LoadList(Selected);
			}
		}

		private void lvObjects_OnMenuOpen(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e)
		{
			PWMenu.SetTitle(lvObjects, Title);
			// Without a selected object, the menu only offers New.
			PWMenu.EnableItems(lvObjects, Selected == null ? PWMenu.ContextMenuItem.New : PWMenu.ContextMenuItem.New | PWMenu.ContextMenuItem.Edit | PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Properties);
		}

		/// <summary>
		/// The keys of the list's menu: Ctrl+N new, F2 rename, Delete, Alt+Enter properties.
		/// </summary>
		private void lvObjects_KeyUp(object sender, KeyEventArgs e)
		{
			// KeyData includes the modifiers, so Ctrl+N matches only without Shift or Alt;
			// unlisted keys return before Handled is set.
			switch (e.KeyData)
			{
				case Keys.Control | Keys.N:
					btNew_Click(sender, e);
					break;
				case Keys.F2:
					tbName.Focus();
					break;
				case Keys.Delete:
					btDelete_Click(sender, e);
					break;
				case Keys.Alt | Keys.Enter:
					lvObjects.ShowSettingsDialog(null);
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		protected virtual void lvObjects_SelectedIndexChanged(object sender, EventArgs e)
		{
			tbName.Text = Selected == null ? "" : Selected.Name;
			// With no selection, the name box, Delete and Save are disabled; New always stays
			// usable.
			tbName.Enabled = btDelete.Enabled = btSave.Enabled = Selected != null;
		}

		/// <summary>
		/// False, with a message, when the name is empty or another object of the kind has it.
		/// </summary>
		protected bool CheckName(Type type, int id, string name)
		{
			// Whitespace-only names are rejected, but Save stores the text untrimmed.
			if (name.Trim().Length == 0)
			{
				PWMessageBox.Show(this, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			PWClassObject other = PWClassObject.GetByName(type, name);
			// A match with a positive Id other than id is a clash; the object's own id passes, so
			// saving an unchanged name works.
			if (other.Id > 0 && other.Id != id)
			{
				PWMessageBox.Show(this, _F("{Name '{0}' is already used.}", name), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

		private void btNew_Click(object sender, EventArgs e)
		{
			PWClassObject obj = CreateObject();
			string name = _T("{New}") + " " + _T(Title);
			int n = 1;
			// Tries the plain name, then adds 2, 3 and so on. Example: if the translated texts
			// give "New Room" and both "New Room" and "New Room 2" exist, n stops at 3 and the
			// name is "New Room 3".
			while (PWClassObject.GetByName(obj.GetType(), n == 1 ? name : name + " " + n).Id > 0)
			{
				n++;
			}
			obj.Name = n == 1 ? name : name + " " + n;
			// Stored before reloading so the object has a row that LoadList can select; focus then
			// moves to the name box for renaming.
			obj.Store();
			LoadList(obj);
			tbName.Focus();
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			PWClassObject obj = Selected;
			if (obj == null || PWMessageBox.Show(this, _F("{Delete '{0}'?}", obj.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			obj.Delete();
			// Null lets LoadList fall back to the first remaining row.
			LoadList(null);
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Stores the name (and what a panel adds) of the selected object.
		/// </summary>
		protected virtual bool Save()
		{
			PWClassObject obj = Selected;
			// Nothing is stored when no row is selected or the name fails CheckName; overrides can
			// use the false result to skip their own storing.
			if (obj == null || !CheckName(obj.GetType(), obj.Id, tbName.Text))
			{
				return false;
			}
			obj.Name = tbName.Text;
			obj.Store();
			// The reload shows the new name in the list and keeps the object selected.
			LoadList(obj);
			return true;
		}
	}
}
