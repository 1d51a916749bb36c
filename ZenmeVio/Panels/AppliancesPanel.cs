using System.Collections;

using Valnelix.Dal;

namespace ZenmeVio.Panels
{
	/// <summary>
	/// Settings / Appliances: the appliances by name.
	/// </summary>
	public class AppliancesPanel : ObjectsPanel
	{
		public AppliancesPanel()
		{
			Title = "{Appliances}";
		}

		protected override IEnumerable GetObjects()
		{
			// The same list as shown in the list view.
			return PWAppliance.List;
		}

		protected override void LoadObjects()
		{
			lvObjects.LoadAppliances(PWAppliance.List);
		}

		protected override PWClassObject CreateObject()
		{
			// Id 0 gives a new appliance that is not yet stored.
			return PWAppliance.Get(0);
		}
	}
}
