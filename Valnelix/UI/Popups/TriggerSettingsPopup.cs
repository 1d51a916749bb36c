using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a switch trigger (a button of a switch or the detector of a scan): its name
	/// and the module it belongs to, with its event script.
	/// </summary>
	public class TriggerSettingsPopup : SettingsPopup
	{
		private PWTrigger _trigger;
		private PWTextBox tbName;
		private PWTextBox tbModule;

		public TriggerSettingsPopup(PWTrigger trigger)
		{
			_trigger = trigger;
			Text = _lbTitle.Text = "{Switch settings}";
			Label lbName = new Label();
			lbName.AutoSize = true;
			lbName.Location = new Point(6, 4);
			lbName.Text = "{Name}";
			tbName = new PWTextBox();
			tbName.Location = new Point(9, 19);
			tbName.Name = "tbName";
			tbName.Size = new Size(200, 21);
			Label lbModule = new Label();
			lbModule.AutoSize = true;
			lbModule.Location = new Point(216, 4);
			lbModule.Text = "{Module}";
			tbModule = new PWTextBox();
			tbModule.Location = new Point(219, 19);
			tbModule.Name = "tbModule";
			tbModule.ReadOnly = true;
			tbModule.Size = new Size(154, 21);
			pnSettingsMain.Controls.Add(lbName);
			pnSettingsMain.Controls.Add(tbName);
			pnSettingsMain.Controls.Add(lbModule);
			pnSettingsMain.Controls.Add(tbModule);
			GetTabOrder().AddToTabOrder(tbName, btSave, btCancel);
		}

		protected override void FillForm()
		{
			// The base form is filled before the event script and the fields are set.
			base.FillForm();
			SetEventScript(_trigger);
			tbName.Text = _trigger.Name;
			// A trigger without a switch module shows an empty module field.
			tbModule.Text = _trigger.SwitchModule == null ? "" : _trigger.SwitchModule.Name;
		}

		protected override bool Save()
		{
			// The name is checked before base.Save, so an empty name saves nothing at all.
			if(tbName.Text.Trim().Length == 0)
			{
				PWMessageBox.Show(this, "{Name is empty.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// When the base save fails, the trigger keeps its old name and is not stored.
			if(!base.Save())
				return false;
			_trigger.Name = tbName.Text.Trim();
			_trigger.Store();
			return true;
		}
	}
}
