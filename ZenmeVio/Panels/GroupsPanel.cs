using System.Collections;

using Valnelix.Dal;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Groups: the groups by name.
	/// </summary>
	public class GroupsPanel : ObjectsPanel
	{
		public GroupsPanel()
		{
			Title = "{Groups}";
		}

		protected override IEnumerable GetObjects()
		{
			return PWGroup.List;
		}

		protected override void LoadObjects()
		{
			lvObjects.LoadGroups(PWGroup.List);
		}

		protected override PWClassObject CreateObject()
		{
			// Id 0 gives a new group that is not yet stored.
			return PWGroup.Get(0);
		}
	}
}
