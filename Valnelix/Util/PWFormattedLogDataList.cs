using System;
using System.Collections.Generic;

namespace Valnelix.Util
{
	/// <summary>
	/// Energy log data of a selection per period, with the totals and the legend texts of its chart.
	/// </summary>
	public class PWFormattedLogDataList : PWFormattedDataList
	{
		public List<PWFormattedLogData> list;
		public string sourcename;
		public bool isproduction;
		public bool isgrouped;
		public double totalusage;
		public double totalpeakusage;
		public double totalproduction;
		public double totalpeakproduction;
		public double totalcosts;
		public double totalpeakcosts;
		public double totalrevenue;
		public double totalpeakrevenue;
		public double totalemission;
		public double totalpeakemission;
		public string xusagelbl;
		public string xusagepeaklbl;
		public string xusageoffpeaklbl;
		public string xusagetotallbl;
		public string xproductionlbl;
		public string xproductionpeaklbl;
		public string xproductionoffpeaklbl;
		public string xproductiontotallbl;

		/// <summary>
		/// The size only sets the list's starting capacity; the list starts empty with either
		/// constructor, and the totals start at zero and the labels at null until they are filled
		/// in.
		/// </summary>
		public PWFormattedLogDataList(PWEnum.LogDataType dtp, int size)
			: base(dtp)
		{
			this.list = new List<PWFormattedLogData>(size);
		}

		public PWFormattedLogDataList(PWEnum.LogPeriodType inter, PWEnum.LogViewType vtp,
			PWEnum.LogDataType dtp) : base(inter, vtp, dtp)
		{
			this.list = new List<PWFormattedLogData>();
		}
	}
}
