// Stand-in for ChartDirector (chart renderer): what every chart has (size, background, title, legend).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace ChartDirector
{
	public abstract class BaseChart
	{
		internal int width, height;
		internal int background = 0xFFFFFF;
		internal int border = Chart.Transparent;
		internal int transparentColor = -1;
		internal string[] weekDayNames;
		internal string[] monthNames;
		internal TextBox title;
		internal LegendBox legend;

		protected BaseChart(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void setWeekDayNames(string[] names)
		{
			weekDayNames = names;
		}

		public void setMonthNames(string[] names)
		{
			monthNames = names;
		}

		/// <summary>Pixels of this colour are left transparent in the output image.</summary>
		public void setTransparentColor(int color)
		{
			transparentColor = color;
		}

		public void setBackground(int color)
		{
			background = color;
		}

		public void setBorder(int color)
		{
			border = color;
		}

		/// <summary>A title centred at the top; its margin is the space above it.</summary>
		public TextBox addTitle(string text, string font, double fontSize)
		{
			return title = new TextBox(text, font, fontSize);
		}

		/// <summary>A legend of the named data sets whose top left corner is at (x, y).</summary>
		public LegendBox addLegend(int x, int y, bool vertical)
		{
			return legend = new LegendBox(x, y, vertical);
		}

		/// <summary>Draws the chart into a new image of the chart's size.</summary>
		public DrawArea makeChart()
		{
			Bitmap bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Chart.ToColor(background));
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.TextRenderingHint = TextRenderingHint.AntiAlias;
				Draw(g);
				if (title != null)
					title.Draw(g, title.text, width / 2f, title.margin, 0.5f, 0, 0, title.color);
				if (Chart.IsVisible(border))
					using (Pen p = new Pen(Chart.ToColor(border)))
						g.DrawRectangle(p, 0, 0, width - 1, height - 1);
			}
			return new DrawArea(bmp, transparentColor);
		}

		/// <summary>The chart as an image, for showing it on screen.</summary>
		public Image makeImage()
		{
			return makeChart().bitmap;
		}

		internal abstract void Draw(Graphics g);
	}
}
