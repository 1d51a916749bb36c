using System;

namespace Valnelix.Util
{
	/// <summary>
	/// One period of climate readings: temperature and humidity, NaN where nothing was read.
	/// </summary>
	public class PWFormattedEnvironmentData
	{
		public PWEnum.LogDataType datatype;
		public DateTime logdate;
		public int index;	// year*100 + week for weeks
		public double temperature;
		public double humidity;

		public PWFormattedEnvironmentData(PWEnum.LogDataType dtp)
		{
			datatype = dtp;
			index = -1;
		}

		public PWFormattedEnvironmentData(PWEnum.LogDataType dtp, DateTime date)
			: this(dtp)
		{
			logdate = date;
		}

		public PWFormattedEnvironmentData(PWEnum.LogDataType dtp, int week)
			: this(dtp)
		{
			index = week;
		}
	}
}
