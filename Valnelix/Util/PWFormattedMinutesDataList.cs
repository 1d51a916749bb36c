using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
	/// <summary>
	/// Occupation of a selection per period, with its statistics and the texts of the chart.
	/// </summary>
	public class PWFormattedMinutesDataList : PWFormattedDataList
	{
		public List<PWFormattedMinutesData> list;
		public double avgvalue;
		public string xoccupationlbl;

		public PWFormattedMinutesDataList(PWEnum.LogDataType dtp, int size)
			: base(dtp)
		{
			this.list = new List<PWFormattedMinutesData>(size);
		}
	}
}
