using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a room: name, type and the appliances in it.
	/// </summary>
	public class RoomSettingsPopup : ObjectSettingsPopup
	{
		private PWRoom _room;

		public RoomSettingsPopup(PWRoom room)
			: base(room, PWRoom.TypeList)
		{
			_room = room;
			Text = _lbTitle.Text = "{Room settings}";
		}

		protected override void FillForm()
		{
			FillForm(_room.Name, _room.Type, _room.Appliances);
		}

		protected override bool Save()
		{
			if(!CheckName())
				return false;
			_room.Name = tbName.Text.Trim();
			if(cbType.SelectedValue != null)
				_room.Type = cbType.SelectedValue.ToString();
			_room.Store();
			return true;
		}
	}
}
