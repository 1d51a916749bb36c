using System;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a gateway that serves a network over Ethernet: its name (editable unless read
	/// only), type, serial, host, port and last contact.
	/// </summary>
	public class StretchLiteSettingsPopup : PWPopupFrm
	{
		private PWGateway _gateway;
		private PWTextBox tbName;
		private PWTextButton btSave;
		private PWTextButton btCancel;

		private StretchLiteSettingsPopup(PWGateway gateway, bool ro)
		{
			_gateway = gateway;
			Text = "{Gateway settings}";
			int y = 6;
			tbName = AddField("{Name}", gateway.Name, ref y);
			tbName.ReadOnly = ro;
			AddField("{Type}", gateway.Type, ref y).ReadOnly = true;
			AddField("{Serial}", gateway.Serial, ref y).ReadOnly = true;
			AddField("{Host}", gateway.Host, ref y).ReadOnly = true;
			AddField("{Port}", gateway.Port.ToString(), ref y).ReadOnly = true;
			// A negative LastSeenSeconds shows as an empty field instead of a date.
			AddField("{Contact}", gateway.LastSeenSeconds < 0 ? "" : gateway.LastSeenDate.ToString(), ref y).ReadOnly = true;
			btSave = new PWTextButton();
			btSave.Name = "btSave";
			btSave.Title = "{Save}";
			btSave.Location = new Point(181, y + 6);
			// When read only there is no Save, and Cancel reads Ok and closes without storing.
			btSave.Visible = !ro;
			btSave.Click += new EventHandler(btSave_Click);
			btCancel = new PWTextButton();
			btCancel.Name = "btCancel";
			btCancel.Title = ro ? "{Ok}" : "{Cancel}";
			btCancel.Location = new Point(283, y + 6);
			btCancel.Click += new EventHandler(btCancel_Click);
			pnMain.Controls.Add(btSave);
			pnMain.Controls.Add(btCancel);
			// y is now below the last field: six rows from 6 give y 162, buttons at 168 and a
			// height of 242.
			ClientSize = new Size(382, y + 80);
			StartPosition = FormStartPosition.CenterParent;
			GetTabOrder().AddToTabOrder(tbName, btSave, btCancel);
		}

		/// <summary>
		/// Adds a label and a text box on row y and moves y down 26, so rows stack in call order. A
		/// null text shows as empty.
		/// </summary>
		private PWTextBox AddField(string title, string text, ref int y)
		{
			Label lb = new Label();
			lb.AutoSize = true;
			lb.Location = new Point(6, y + 3);
			lb.Text = title;
			PWTextBox tb = new PWTextBox();
			tb.Location = new Point(121, y);
			tb.Size = new Size(252, 21);
			tb.Text = text ?? "";
			pnMain.Controls.Add(lb);
			pnMain.Controls.Add(tb);
			y += 26;
			return tb;
		}

		public static void Show(Control parent, PWGateway gateway, bool ro)
		{
			using(StretchLiteSettingsPopup dlg = new StretchLiteSettingsPopup(gateway, ro))
			{
				// The dialog is owned by the parent's form; a null parent gives a dialog with no
				// owner.
				dlg.ShowDialog(parent == null ? null : parent.FindForm());
			}
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// A blank name keeps the dialog open; the name is stored trimmed.
			if(tbName.Text.Trim().Length == 0)
			{
				PWMessageBox.Show(this, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			_gateway.Name = tbName.Text.Trim();
			_gateway.Store();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
