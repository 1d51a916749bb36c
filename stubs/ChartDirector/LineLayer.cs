// Stand-in for ChartDirector (chart renderer): lines through the middle of each x slot.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
	public class LineLayer : Layer
	{
		private int _lineWidth = 1;

		public void setLineWidth(int w)
		{
			_lineWidth = w;
		}

		/// <summary>A missing value breaks the line; a lone point shows as a dot.</summary>
		internal override void Draw(Graphics g, XYChart c, Axis a)
		{
			foreach (DataSet ds in dataSets)
			{
				if (!Chart.IsVisible(ds.color)) continue;
				using (Pen p = new Pen(Chart.ToColor(ds.color), _lineWidth))
				{
					List<PointF> pts = new List<PointF>();
					for (int i = 0; i <= ds.data.Length; i++)
					{
						if (i < ds.data.Length && Chart.IsValue(ds.data[i]))
						{
							float cp = c.CatPixel(i + 0.5);
							float vp = c.ValPixel(a, ds.data[i]);
							pts.Add(c.swapped ? new PointF(vp, cp) : new PointF(cp, vp));
							continue;
						}
						if (pts.Count > 1)
							g.DrawLines(p, pts.ToArray());
						else if (pts.Count == 1)
							using (Brush b = new SolidBrush(p.Color))
								g.FillEllipse(b, pts[0].X - _lineWidth, pts[0].Y - _lineWidth, 2 * _lineWidth, 2 * _lineWidth);
						pts.Clear();
					}
				}
			}
		}
	}
}
