namespace Valnelix.Util
{
	/// <summary>
	/// Value of the "Stop" entry of a program in the process register.
	/// </summary>
	public enum PWStop
	{
		None = 0,
		ThisInstance = 1,
	}
}
