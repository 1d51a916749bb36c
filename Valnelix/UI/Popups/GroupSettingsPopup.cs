using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a group: name, type (switching, report, application) and its appliances.
	/// </summary>
	public class GroupSettingsPopup : ObjectSettingsPopup
	{
		private PWGroup _group;

		public GroupSettingsPopup(PWGroup group)
			: base(group, PWGroup.TypeList)
		{
			_group = group;
			Text = _lbTitle.Text = "{Group settings}";
		}

		protected override void FillForm()
		{
			FillForm(_group.Name, _group.Type, _group.Appliances);
		}

		protected override bool Save()
		{
			if(!CheckName())
				return false;
			_group.Name = tbName.Text.Trim();
			if(cbType.SelectedValue != null)
				_group.Type = cbType.SelectedValue.ToString();
			_group.Store();
			return true;
		}
	}
}
