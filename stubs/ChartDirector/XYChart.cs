// Stand-in for ChartDirector (chart renderer): a chart of layers over an x axis of slots and value axes.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
	public class XYChart : BaseChart
	{
		internal RectangleF plot;
		private int _plotBg = -1, _plotAltBg = -1, _plotEdge = -1, _gridColor = -1;
		private Axis _x = new Axis(Axis.X), _y = new Axis(Axis.Y), _y2 = new Axis(Axis.Y2);
		private List<Layer> _layers = new List<Layer>();
		internal bool swapped;
		internal int categories = 1;

		public XYChart(int width, int height)
			: base(width, height)
		{
			plot = new RectangleF(width * 0.1f, height * 0.1f, width * 0.8f, height * 0.8f);
		}

		public void setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor, int edgeColor, int hGridColor)
		{
			plot = new RectangleF(x, y, Math.Max(1, width), Math.Max(1, height));
			_plotBg = bgColor;
			_plotAltBg = altBgColor;
			_plotEdge = edgeColor;
			_gridColor = hGridColor;
		}

		public Axis xAxis() { return _x; }
		public Axis yAxis() { return _y; }
		public Axis yAxis2() { return _y2; }

		/// <summary>Turns the chart: the x slots run down the left side, the values along the bottom.</summary>
		public void swapXY(bool b)
		{
			swapped = b;
		}

		public LineLayer addLineLayer()
		{
			return Add(new LineLayer());
		}

		public LineLayer addLineLayer2()
		{
			return Add(new LineLayer());
		}

		public BarLayer addBarLayer2()
		{
			return addBarLayer2(Chart.Side, 0);
		}

		/// <summary>dataCombineMethod: Chart.Stack or Chart.Overlay within each data group; depth is not drawn.</summary>
		public BarLayer addBarLayer2(int dataCombineMethod, int depth)
		{
			return Add(new BarLayer(dataCombineMethod));
		}

		private T Add<T>(T layer) where T : Layer
		{
			_layers.Add(layer);
			return layer;
		}

		/// <summary>Pixel along the x axis of a position counted in slots (0 = start of the first).</summary>
		internal float CatPixel(double c)
		{
			return swapped
				? plot.Top + (float)(c / categories * plot.Height)
				: plot.Left + (float)(c / categories * plot.Width);
		}

		internal float ValPixel(Axis a, double v)
		{
			double f = (v - a.min) / (a.max - a.min);
			f = Math.Max(-1, Math.Min(2, f));
			return swapped ? plot.Left + (float)(f * plot.Width) : plot.Bottom - (float)(f * plot.Height);
		}

		/// <summary>Rectangle between two x pixels and two values.</summary>
		internal RectangleF BarRect(float p0, float p1, Axis a, double v0, double v1)
		{
			float a0 = ValPixel(a, v0), a1 = ValPixel(a, v1);
			float lo = Math.Min(a0, a1), hi = Math.Max(a0, a1);
			return swapped
				? new RectangleF(lo, Math.Min(p0, p1), hi - lo, Math.Abs(p1 - p0))
				: new RectangleF(Math.Min(p0, p1), lo, Math.Abs(p1 - p0), hi - lo);
		}

		internal override void Draw(Graphics g)
		{
			categories = _x.labels == null ? 0 : _x.labels.Length;
			double lo = double.MaxValue, hi = double.MinValue, lo2 = double.MaxValue, hi2 = double.MinValue;
			bool hasY2 = _y2.scaleSet;
			foreach (Layer l in _layers)
			{
				categories = Math.Max(categories, l.Length);
				if (l.useYAxis2)
				{
					hasY2 = true;
					l.Range(ref lo2, ref hi2);
				}
				else
					l.Range(ref lo, ref hi);
			}
			categories = Math.Max(1, categories);
			float length = swapped ? plot.Width : plot.Height;
			_y.AutoScale(lo > hi ? 0 : lo, lo > hi ? 0 : hi, length);
			_y2.AutoScale(lo2 > hi2 ? 0 : lo2, lo2 > hi2 ? 0 : hi2, length);

			if (Chart.IsVisible(_plotBg))
				using (Brush b = new SolidBrush(Chart.ToColor(_plotBg))) g.FillRectangle(b, plot);
			List<double> ticks = _y.Ticks(length);
			for (int i = 0; i < ticks.Count; i++)
			{
				float tp = ValPixel(_y, ticks[i]);
				if (i % 2 == 1 && Chart.IsVisible(_plotAltBg))
				{
					float prev = ValPixel(_y, ticks[i - 1]);
					using (Brush b = new SolidBrush(Chart.ToColor(_plotAltBg)))
						g.FillRectangle(b, swapped ? new RectangleF(prev, plot.Top, tp - prev, plot.Height) : new RectangleF(plot.Left, tp, plot.Width, prev - tp));
				}
				if (Chart.IsVisible(_gridColor))
					using (Pen p = new Pen(Chart.ToColor(_gridColor)))
					{
						if (swapped) g.DrawLine(p, tp, plot.Top, tp, plot.Bottom);
						else g.DrawLine(p, plot.Left, tp, plot.Right, tp);
					}
			}

			var state = g.Save();
			g.SetClip(plot);
			foreach (Layer l in _layers)
				l.Draw(g, this, l.useYAxis2 ? _y2 : _y);
			g.Restore(state);

			if (Chart.IsVisible(_plotEdge))
				using (Pen p = new Pen(Chart.ToColor(_plotEdge))) g.DrawRectangle(p, plot.X, plot.Y, plot.Width, plot.Height);
			_x.Draw(g, this);
			_y.Draw(g, this);
			if (hasY2 && !swapped) _y2.Draw(g, this);

			if (legend != null)
			{
				List<Layer.DataSet> sets = new List<Layer.DataSet>();
				foreach (Layer l in _layers) sets.AddRange(l.dataSets);
				legend.Draw(g, sets, width, height);
			}
		}
	}
}
