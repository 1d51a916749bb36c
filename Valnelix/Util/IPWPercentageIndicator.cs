namespace Valnelix.Util
{
	/// <summary>
	/// Something that shows the progress of a job in percent.
	/// </summary>
	public interface IPWPercentageIndicator
	{
		int GetPercentage();
		void SetPercentage(int pct);
	}
}
