using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using Valnelix.Util;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a named object with a type (a room or a group): its name, its type and the
	/// appliances it holds. Alt+Enter on an appliance opens the appliance's settings.
	/// </summary>
	public class ObjectSettingsPopup : SettingsPopup
	{
		protected PWTextBox tbName;
		protected PWComboBox cbType;
		protected PWObjectListView lvAppliances;
		private Label lbName;
		private Label lbType;
		private Label lbAppliances;
		private PWClassObject _target;

		protected ObjectSettingsPopup(PWClassObject obj, IDictionary<string, PWType> types)
		{
			// _target is dereferenced in FillForm and CheckName, so it must not be null.
			_target = obj;
			lbName = new Label();
			lbName.AutoSize = true;
			lbName.Location = new Point(6, 4);
			lbName.Text = "{Name}";
			tbName = new PWTextBox();
			tbName.Location = new Point(9, 19);
			tbName.Name = "tbName";
			tbName.Size = new Size(200, 21);
			lbType = new Label();
			lbType.AutoSize = true;
			lbType.Location = new Point(216, 4);
			lbType.Text = "{Type}";
			cbType = new PWComboBox();
			cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			cbType.Location = new Point(219, 19);
			cbType.Name = "cbType";
			cbType.Size = new Size(154, 21);
			lbAppliances = new Label();
			lbAppliances.AutoSize = true;
			lbAppliances.Location = new Point(6, 46);
			lbAppliances.Text = "{Appliances}";
			lvAppliances = new PWObjectListView();
			lvAppliances.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lvAppliances.Location = new Point(9, 61);
			lvAppliances.Name = "lvAppliances";
			// The list starts at y 61 and leaves 5 px below it. With a 300 px panel it is 234 px
			// high, and the anchors keep it in step when the panel is resized.
			lvAppliances.Size = new Size(364, pnSettingsMain.Height - 66);
			lvAppliances.View = View.Details;
			lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvAppliances.Columns.Add("name", _T("{Appliance}"), 150);
			lvAppliances.Columns.Add("type", _T("{Type}"), 100);
			lvAppliances.Columns.Add("module", _T("{Meter}"), 90);
			lvAppliances.KeyUp += new KeyEventHandler(lvAppliances_KeyUp);
			pnSettingsMain.Controls.Add(lbName);
			pnSettingsMain.Controls.Add(tbName);
			pnSettingsMain.Controls.Add(lbType);
			pnSettingsMain.Controls.Add(cbType);
			pnSettingsMain.Controls.Add(lbAppliances);
			pnSettingsMain.Controls.Add(lvAppliances);

			List<PWItem> items = new List<PWItem>();
			// The combo values are type keys, so the type passed to FillForm must be one of these
			// keys to be selected.
			foreach(PWType tp in types.Values)
				items.Add(new PWItem(tp.Key, tp.Title));
			cbType.Data = items;

			GetTabOrder().AddToTabOrder(tbName, cbType, lvAppliances, btSave, btCancel);
		}

		protected void FillForm(string name, string type, IList<PWAppliance> appliances)
		{
			base.FillForm();
			SetEventScript(_target);
			tbName.Text = name;
			cbType.SelectedValue = type;
			// The list is cleared first so that filling the form again does not add the appliances
			// twice.
			lvAppliances.Items.Clear();
			foreach(PWAppliance appl in appliances)
				PWObjectListView.AddApplianceItem(lvAppliances, appl, null);
		}

		/// <summary>
		/// False, after saying why, when the name is empty or another object has it.
		/// </summary>
		protected bool CheckName()
		{
			string name = tbName.Text.Trim();
			// The lookup uses the target's runtime type, so only objects of the same kind can
			// clash on a name.
			PWClassObject other = name.Length == 0 ? null : PWClassObject.GetByName(_target.GetType(), name);
			if(other == null || (other.Id > 0 && other.Id != _target.Id))
			{
				PWMessageBox.Show(this, name.Length == 0 ? "{Name is empty.}" : _F("{Name '{0}' is already used.}", name), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// Once the name check passes, the result is that of the base Save.
			return base.Save();
		}

		private void lvAppliances_KeyUp(object sender, KeyEventArgs e)
		{
			// KeyData must equal Alt+Enter exactly; the same keys with Ctrl or Shift added do
			// nothing.
			if(e.KeyData == (Keys.Enter | Keys.Alt))
				lvAppliances.ShowSettingsDialog(null);
		}
	}
}
