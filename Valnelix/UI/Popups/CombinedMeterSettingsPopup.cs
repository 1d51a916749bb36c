using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
	/// <summary>
	/// Settings of a combined meter (type 1009), a meter whose figures come from the modules it
	/// combines; shown as a P1 meter.
	/// </summary>
	public class CombinedMeterSettingsPopup : P1MeterSettingsPopup
	{
		public CombinedMeterSettingsPopup(PWModule mod)
			: base(mod)
		{
			Text = _lbTitle.Text = "{Combined meter settings}";
		}
	}
}
