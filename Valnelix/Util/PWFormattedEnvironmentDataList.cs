using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
	/// <summary>
	/// Climate readings of a selection per period, with their statistics and the texts of the
	/// chart.
	/// </summary>
	public class PWFormattedEnvironmentDataList : PWFormattedDataList
	{
		public List<PWFormattedEnvironmentData> list;
		public int datacount;
		/// <summary>Minutes per period, which is the resolution the chart labels by.</summary>
		public int interval
		{
			get { return (int)resolution; }
			set { resolution = (PWEnum.LogPeriodType)value; }
		}
		public double mintemperature;
		public double maxtemperature;
		public double averagetemperature;
		public double minhumidity;
		public double maxhumidity;
		public double averagehumidity;
		public string xtemperaturelbl;
		public string xhumiditylbl;
		public string ylbl2;	// second value axis title

		public PWFormattedEnvironmentDataList(PWEnum.LogDataType dtp, int size)
			: base(dtp)
		{
			// Start values are the opposite extremes, so the first reading sets each of them.
			mintemperature = minhumidity = minvalue = double.MaxValue;
			maxtemperature = maxhumidity = maxvalue = double.MinValue;
			this.list = new List<PWFormattedEnvironmentData>(size);
		}
	}
}
