using System.Collections;

using Valnelix.Dal;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Rooms: the rooms by name.
	/// </summary>
	public class RoomsPanel : ObjectsPanel
	{
		public RoomsPanel()
		{
			Title = "{Rooms}";
		}

		protected override IEnumerable GetObjects()
		{
			return PWRoom.List;
		}

		protected override PWClassObject CreateObject()
		{
			return PWRoom.Get(0);
		}
	}
}
