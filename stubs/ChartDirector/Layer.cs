// Stand-in for ChartDirector (chart renderer): a layer of data sets drawn against one value axis.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
	public abstract class Layer
	{
		internal class DataSet
		{
			public double[] data;
			public int color;
			public string name;
			public int group;
		}

		internal List<DataSet> dataSets = new List<DataSet>();
		internal bool useYAxis2;
		private int _group = -1;
		internal bool grouped;

		/// <summary>Adds a series; a name shows it in the legend. Values of 1.7e308 are not drawn.</summary>
		public void addDataSet(double[] data, int color, string name)
		{
			DataSet ds = new DataSet();
			ds.data = data ?? new double[0];
			ds.color = color;
			ds.name = name;
			ds.group = _group;
			dataSets.Add(ds);
		}

		/// <summary>The data sets added after this call form a new group.</summary>
		public void addDataGroup()
		{
			grouped = true;
			_group++;
		}

		public void setUseYAxis2()
		{
			useYAxis2 = true;
		}

		internal int Length
		{
			get
			{
				int n = 0;
				foreach (DataSet ds in dataSets) n = Math.Max(n, ds.data.Length);
				return n;
			}
		}

		/// <summary>Widens lo and hi to the values this layer draws.</summary>
		internal virtual void Range(ref double lo, ref double hi)
		{
			foreach (DataSet ds in dataSets)
				foreach (double v in ds.data)
					if (Chart.IsValue(v))
					{
						lo = Math.Min(lo, v);
						hi = Math.Max(hi, v);
					}
		}

		internal abstract void Draw(Graphics g, XYChart c, Axis a);
	}
}
