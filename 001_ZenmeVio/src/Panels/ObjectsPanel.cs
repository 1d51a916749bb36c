using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Base of the settings panels that list objects of one kind by name (appliances, rooms,
	/// groups): select one to rename it, add a new one, delete one.
	/// </summary>
	public abstract class ObjectsPanel : PWSubPanel
	{
		protected ListBox lbObjects;
		protected Label lbName;
		protected PWTextBox tbName;
		protected PWTextButton btNew;
		protected PWTextButton btDelete;
		protected PWTextButton btSave;

		protected ObjectsPanel()
		{
			this.lbObjects = new ListBox();
			this.lbName = new Label();
			this.tbName = new PWTextBox();
			this.btNew = new PWTextButton();
			this.btDelete = new PWTextButton();
			this.btSave = new PWTextButton();
			this.pnBottom.SuspendLayout();
			this.SuspendLayout();
			this.lbObjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.lbObjects.DisplayMember = "Name";
			this.lbObjects.IntegralHeight = false;
			this.lbObjects.Location = new Point(10, 10);
			this.lbObjects.Name = "lbObjects";
			this.lbObjects.Size = new Size(250, 480);
			this.lbObjects.TabIndex = 0;
			this.lbObjects.SelectedIndexChanged += new EventHandler(lbObjects_SelectedIndexChanged);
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
			this.Controls.Add(this.lbObjects);
			this.Controls.Add(this.lbName);
			this.Controls.Add(this.tbName);
			this.Size = new Size(946, 655);
			this.pnBottom.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The objects listed, in the order shown.
		/// </summary>
		protected abstract IEnumerable GetObjects();

		/// <summary>
		/// A new object of the kind, not stored yet.
		/// </summary>
		protected abstract PWClassObject CreateObject();

		protected PWClassObject Selected
		{
			get { return lbObjects.SelectedItem as PWClassObject; }
		}

		public override void Init(bool firsttime)
		{
			base.Init(firsttime);
			if (firsttime)
			{
				GetTabOrder().AddToTabOrder(lbObjects, tbName, btNew, btDelete, btSave);
			}
			LoadList(Selected);
		}

		protected void LoadList(PWClassObject select)
		{
			lbObjects.Items.Clear();
			foreach (object obj in GetObjects())
			{
				lbObjects.Items.Add(obj);
			}
			if (select != null && lbObjects.Items.Contains(select))
			{
				lbObjects.SelectedItem = select;
			}
			else if (lbObjects.Items.Count > 0)
			{
				lbObjects.SelectedIndex = 0;
			}
			lbObjects_SelectedIndexChanged(lbObjects, EventArgs.Empty);
		}

		protected virtual void lbObjects_SelectedIndexChanged(object sender, EventArgs e)
		{
			tbName.Text = Selected == null ? "" : Selected.Name;
			tbName.Enabled = btDelete.Enabled = btSave.Enabled = Selected != null;
		}

		/// <summary>
		/// False, with a message, when the name is empty or another object of the kind has it.
		/// </summary>
		protected bool CheckName(Type type, int id, string name)
		{
			if (name.Trim().Length == 0)
			{
				PWMessageBox.Show(this, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			PWClassObject other = PWClassObject.GetByName(type, name);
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
			while (PWClassObject.GetByName(obj.GetType(), n == 1 ? name : name + " " + n).Id > 0)
			{
				n++;
			}
			obj.Name = n == 1 ? name : name + " " + n;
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
			if (obj == null || !CheckName(obj.GetType(), obj.Id, tbName.Text))
			{
				return false;
			}
			obj.Name = tbName.Text;
			obj.Store();
			LoadList(obj);
			return true;
		}
	}
}
