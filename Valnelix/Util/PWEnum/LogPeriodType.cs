namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// Resolution of logged data; the value is the period in minutes.
	/// </summary>
	public enum LogPeriodType
	{
		None = 0,
		ValnelixMinute = 1,
		Five = 5,
		FiveMinutes = Five,
		Quarter = 15,
		FifteenMinutes = Quarter,
		HalfHour = 30,
		Hour = 60,
		Period60 = Hour,
		Day = 1440,
		Week = 10080,
		Month = 44640,
		Year = 527040,
	}
}
