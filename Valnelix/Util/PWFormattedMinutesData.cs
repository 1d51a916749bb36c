using System;

namespace Valnelix.Util
{
	/// <summary>
	/// One period of occupation: the minutes with movement and their share of the period.
	/// </summary>
	public class PWFormattedMinutesData
	{
		public PWEnum.LogDataType datatype;
		public DateTime logdate;
		public int index;	// year*100 + week for weeks
		public int minutes;
		public double occupation;	// percentage

		public PWFormattedMinutesData(PWEnum.LogDataType dtp)
		{
			datatype = dtp;
			index = -1;
		}
	}
}
