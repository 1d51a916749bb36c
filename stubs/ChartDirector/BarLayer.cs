// Stand-in for ChartDirector (chart renderer): bars per x slot, groups side by side, stacked or overlaid.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
	public class BarLayer : Layer
	{
		private int _method;
		private int _barWidth;

		internal BarLayer(int dataCombineMethod)
		{
			_method = dataCombineMethod;
		}

		/// <summary>Width in pixels of all bars of one slot together.</summary>
		public void setBarWidth(int w)
		{
			_barWidth = w;
		}

		/// <summary>
		/// Without addDataGroup, Side gives each data set its own group and Stack/Overlay put
		/// them all in one.
		/// </summary>
		private List<List<DataSet>> Groups()
		{
			List<List<DataSet>> groups = new List<List<DataSet>>();
			Dictionary<int, List<DataSet>> byGroup = new Dictionary<int, List<DataSet>>();
			foreach (DataSet ds in dataSets)
			{
				int key = grouped ? ds.group : (_method == Chart.Side ? groups.Count : 0);
				List<DataSet> l;
				if (!byGroup.TryGetValue(key, out l))
				{
					groups.Add(l = byGroup[key] = new List<DataSet>());
				}
				l.Add(ds);
			}
			return groups;
		}

		internal override void Range(ref double lo, ref double hi)
		{
			base.Range(ref lo, ref hi);
			if (_method != Chart.Stack) return;
			foreach (List<DataSet> grp in Groups())
				for (int i = 0; i < Length; i++)
				{
					double pos = 0, neg = 0;
					foreach (DataSet ds in grp)
						if (i < ds.data.Length && Chart.IsValue(ds.data[i]))
						{
							if (ds.data[i] >= 0) pos += ds.data[i];
							else neg += ds.data[i];
						}
					hi = Math.Max(hi, pos);
					lo = Math.Min(lo, neg);
				}
		}

		internal override void Draw(Graphics g, XYChart c, Axis a)
		{
			List<List<DataSet>> groups = Groups();
			if (groups.Count == 0) return;
			float slot = Math.Abs(c.CatPixel(1) - c.CatPixel(0));
			float total = _barWidth > 0 ? Math.Min(_barWidth, slot) : slot * 0.8f;
			float gw = total / groups.Count;
			for (int i = 0; i < c.categories; i++)
			{
				float start = c.CatPixel(i + 0.5) - total / 2;
				for (int gi = 0; gi < groups.Count; gi++)
				{
					float p0 = start + gi * gw;
					double pos = 0, neg = 0;
					foreach (DataSet ds in groups[gi])
					{
						if (i >= ds.data.Length || !Chart.IsValue(ds.data[i])) continue;
						double v = ds.data[i], b, t;
						if (_method == Chart.Stack)
						{
							if (v >= 0) { b = pos; pos += v; t = pos; }
							else { b = neg; neg += v; t = neg; }
						}
						else
						{
							b = 0;
							t = v;
						}
						if (!Chart.IsVisible(ds.color) || b == t) continue;
						using (Brush br = new SolidBrush(Chart.ToColor(ds.color)))
							g.FillRectangle(br, c.BarRect(p0, p0 + Math.Max(1, gw), a, b, t));
					}
				}
			}
		}
	}
}
