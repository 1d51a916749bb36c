using System;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a stretch: its name.
	/// </summary>
	public class StretchSettingsPopup : PWPopupFrm
	{
		private PWStretch _stretch;
		private PWTextBox tbName;

		private StretchSettingsPopup(PWStretch stretch)
		{
			_stretch = stretch;
			Text = "{Stretch settings}";
			Label lb = new Label();
			lb.AutoSize = true;
			lb.Location = new Point(6, 9);
			lb.Text = "{Name}";
			tbName = new PWTextBox();
			tbName.Name = "tbName";
			tbName.Location = new Point(121, 6);
			tbName.Size = new Size(252, 21);
			tbName.Text = stretch.Name;
			PWTextButton btSave = new PWTextButton();
			btSave.Name = "btSave";
			btSave.Title = "{Save}";
			btSave.Location = new Point(181, 40);
			btSave.Click += new EventHandler(btSave_Click);
			PWTextButton btCancel = new PWTextButton();
			btCancel.Name = "btCancel";
			btCancel.Title = "{Cancel}";
			btCancel.Location = new Point(283, 40);
			// Closes without touching the stretch.
			btCancel.Click += delegate { Close(); };
			pnMain.Controls.Add(lb);
			pnMain.Controls.Add(tbName);
			pnMain.Controls.Add(btSave);
			pnMain.Controls.Add(btCancel);
			ClientSize = new Size(382, 110);
			StartPosition = FormStartPosition.CenterParent;
			GetTabOrder().AddToTabOrder(tbName, btSave, btCancel);
		}

		public static void Show(Control parent, PWStretch stretch)
		{
			using(StretchSettingsPopup dlg = new StretchSettingsPopup(stretch))
			{
				// The dialog is owned by the parent's form; a null parent gives a dialog with no
				// owner.
				dlg.ShowDialog(parent == null ? null : parent.FindForm());
			}
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// A name of only spaces is rejected and the dialog stays open.
			if(tbName.Text.Trim().Length == 0)
			{
				PWMessageBox.Show(this, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The trimmed name is set and stored only after the check passes, and only then does
			// DialogResult become OK.
			_stretch.Name = tbName.Text.Trim();
			_stretch.Store();
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
