// Stand-in for ChartDirector (chart renderer): the legend, one coloured box and name per data set.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ChartDirector
{
	public class LegendBox : TextBox
	{
		internal int x, y;
		internal bool vertical;
		internal int background = Chart.Transparent;
		internal int edge = Chart.Transparent;

		internal LegendBox(int x, int y, bool vertical)
			: base(null, "Arial", 8)
		{
			this.x = x;
			this.y = y;
			this.vertical = vertical;
		}

		public void setBackground(int color, int edgeColor)
		{
			background = color;
			edge = edgeColor;
		}

		public void setFontColor(int color)
		{
			this.color = color;
		}

		/// <summary>
		/// Entries flow from (x, y) to the right and wrap at the chart edge (or stack when
		/// vertical); the box is moved up when it would leave the image.
		/// </summary>
		internal void Draw(Graphics g, List<Layer.DataSet> sets, int width, int height)
		{
			List<RectangleF> boxes = new List<RectangleF>();
			List<string> names = new List<string>();
			float cx = x, cy = y, line = 0, right = x;
			foreach (Layer.DataSet ds in sets)
			{
				if (string.IsNullOrEmpty(Plain(ds.name))) continue;
				SizeF sz = Measure(g, ds.name);
				float w = sz.Height + 4 + sz.Width;
				if (cx > x && (vertical || cx + w > width - 4))
				{
					cx = x;
					cy += line + 2;
					line = 0;
				}
				boxes.Add(new RectangleF(cx, cy, w, sz.Height));
				names.Add(ds.name);
				right = Math.Max(right, cx + w);
				line = Math.Max(line, sz.Height);
				cx += w + 12;
			}
			if (boxes.Count == 0) return;
			float shift = Math.Max(0, cy + line + 2 - height);
			RectangleF frame = new RectangleF(x - 2, y - 2 - shift, right - x + 4, cy + line - y + 4);
			if (Chart.IsVisible(background))
				using (Brush b = new SolidBrush(Chart.ToColor(background))) g.FillRectangle(b, frame);
			if (Chart.IsVisible(edge))
				using (Pen p = new Pen(Chart.ToColor(edge))) g.DrawRectangle(p, frame.X, frame.Y, frame.Width, frame.Height);
			int i = 0;
			foreach (Layer.DataSet ds in sets)
			{
				if (string.IsNullOrEmpty(Plain(ds.name))) continue;
				RectangleF r = boxes[i++];
				r.Y -= shift;
				float k = r.Height * 0.7f;
				using (Brush b = new SolidBrush(Chart.ToColor(ds.color)))
					g.FillRectangle(b, r.X, r.Y + (r.Height - k) / 2, k, k);
				Draw(g, ds.name, r.X + r.Height + 4, r.Y, 0, 0, 0, color);
			}
		}
	}
}
