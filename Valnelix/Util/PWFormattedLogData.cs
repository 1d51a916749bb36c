using System;

namespace Valnelix.Util
{
	/// <summary>
	/// One period of logged energy: usage and production with their costs, revenue and CO2, each
	/// split in off-peak and peak hours.
	/// </summary>
	public class PWFormattedLogData
	{
		public PWEnum.LogDataType datatype;
		public DateTime date;
		public int index;	// minute in the hour, or year*100 + week for weeks
		public double usage;
		public double peakusage;
		public double production;
		public double peakproduction;
		public double costs;
		public double peakcosts;
		public double revenue;
		public double peakrevenue;
		public double co2emission;
		public double peakco2emission;

		public PWFormattedLogData(PWEnum.LogDataType dtp)
		{
			datatype = dtp;
			index = -1;
		}
	}
}
