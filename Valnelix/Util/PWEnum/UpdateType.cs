namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Result of an update check.
	/// </summary>
	public enum UpdateType
	{
		None = 0,
		NoUpdate = None,
		Software,
		UpdateAvailable = Software,
		Firmware,
		FirmwareAvailable = Firmware,
	}
}
