using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
	/// <summary>
	/// Base of the formatted data lists that the charts and reports draw.
	/// </summary>
	public class PWFormattedDataList
	{
		public PWEnum.LogDataType datatype;
		public PWEnum.LogPeriodType resolution;
		public PWEnum.LogViewType viewtype;
		public DateTime firstdate;
		public DateTime lastdate;
		public string title;
		public List<string> legend = new List<string>();
		public double minvalue;
		public double maxvalue;
		public string ylbl;			// value axis title
		public string valueformat;	// value axis label format

		public PWFormattedDataList(PWEnum.LogDataType dtp)
			: this(PWEnum.LogPeriodType.None, PWEnum.LogViewType.Undefined, dtp)
		{
		}

		public PWFormattedDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp, PWEnum.LogDataType dtp)
		{
			resolution = inter;
			viewtype = vtp;
			datatype = dtp;
		}
	}
}
