namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// State of a module or appliance as shown by its status icon.
	/// </summary>
	public enum SwitchState
	{
		None = 0,
		Unknown,
		N_A,
		Off,
		SwitchedOff = Off,
		On,
		SwitchedOn = On,
		Online,
		Awake,
		Offline,
		OfflineInCircle,
		Dead,
		Failure,
		Disabled,
		Ignored,
		Removed,
		Pressed,
		DetectedSED,
		SettingsPending,
	}
}
