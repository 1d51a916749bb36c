// Stand-in for ChartDirector (chart renderer): an axis with its scale, ticks, labels and title.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ChartDirector
{
	public class Axis
	{
		internal const int X = 0, Y = 1, Y2 = 2;
		internal int kind;
		internal bool scaleSet;
		internal double min, max, major;
		internal string[] scaleLabels;
		internal string[] labels;
		internal int labelStep = 1;
		internal double labelOffset, tickOffset;
		internal TextBox labelStyle = new TextBox(null, "Arial", 8);
		internal TextBox title;
		internal string labelFormat;

		internal Axis(int kind)
		{
			this.kind = kind;
		}

		public void setLinearScale(double lowerLimit, double upperLimit)
		{
			setLinearScale(lowerLimit, upperLimit, 0, 0);
		}

		/// <summary>majorTickInc 0 lets the axis choose its tick step; minor ticks are not drawn.</summary>
		public void setLinearScale(double lowerLimit, double upperLimit, double majorTickInc, double minorTickInc)
		{
			scaleSet = true;
			min = lowerLimit;
			max = upperLimit;
			major = majorTickInc;
			scaleLabels = null;
		}

		/// <summary>The labels are spread evenly from the lower to the upper limit.</summary>
		public void setLinearScale(double lowerLimit, double upperLimit, string[] labels)
		{
			setLinearScale(lowerLimit, upperLimit, 0, 0);
			scaleLabels = labels;
		}

		public TextBox setLabelStyle(string font, double fontSize, int fontColor)
		{
			return setLabelStyle(font, fontSize, fontColor, 0);
		}

		/// <summary>angle turns the labels counter-clockwise, e.g. 90 reads bottom to top.</summary>
		public TextBox setLabelStyle(string font, double fontSize, int fontColor, double angle)
		{
			labelStyle.font = font;
			labelStyle.size = fontSize;
			labelStyle.color = fontColor;
			labelStyle.angle = angle;
			return labelStyle;
		}

		public TextBox setTitle(string text)
		{
			return title = new TextBox(text, "Arial Bold", 8);
		}

		/// <summary>"{value|P,.}": P decimals, then the thousands and the decimal separator.</summary>
		public void setLabelFormat(string format)
		{
			labelFormat = format;
		}

		/// <summary>One label per x slot; a null or empty label leaves its slot bare.</summary>
		public void setLabels(string[] text)
		{
			labels = text;
		}

		/// <summary>Only every step-th label (from the first) is shown.</summary>
		public void setLabelStep(int step)
		{
			labelStep = Math.Max(1, step);
		}

		/// <summary>Moves the labels by this part of a slot, e.g. -0.5 to the slot start.</summary>
		public void setLabelOffset(double offset)
		{
			labelOffset = offset;
		}

		public void setTickOffset(double offset)
		{
			tickOffset = offset;
		}

		internal string Format(double v)
		{
			Match m = labelFormat == null ? Match.Empty : Regex.Match(labelFormat, @"\{value\|(\d+)(.?)(.?)\}");
			if (!m.Success)
				return Math.Round(v, 10).ToString("G", CultureInfo.InvariantCulture);
			string group = m.Groups[2].Value, dec = m.Groups[3].Value;
			string s = v.ToString((group.Length > 0 ? "N" : "F") + m.Groups[1].Value, CultureInfo.InvariantCulture);
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
			{
				if (ch == ',') sb.Append(group);
				else if (ch == '.') sb.Append(dec.Length > 0 ? dec : ".");
				else sb.Append(ch);
			}
			return sb.ToString();
		}

		private static double NiceStep(double range, int count)
		{
			double raw = range / Math.Max(1, count);
			double p = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			double f = raw / p;
			return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * p;
		}

		/// <summary>Sets the scale to the data range (with 0) when the caller set none that is usable.</summary>
		internal void AutoScale(double lo, double hi, float length)
		{
			if (scaleSet && Chart.IsValue(min) && Chart.IsValue(max) && max > min) return;
			scaleSet = false;
			scaleLabels = null;
			major = 0;
			lo = Math.Min(lo, 0);
			hi = Math.Max(hi, 0);
			if (hi <= lo) hi = lo + 1;
			double step = NiceStep(hi - lo, (int)(length / 40));
			min = Math.Floor(lo / step) * step;
			max = Math.Ceiling(hi / step) * step;
		}

		internal List<double> Ticks(float length)
		{
			List<double> ticks = new List<double>();
			if (scaleLabels != null)
			{
				for (int i = 0; i < scaleLabels.Length; i++)
					ticks.Add(scaleLabels.Length == 1 ? min : min + i * (max - min) / (scaleLabels.Length - 1));
				return ticks;
			}
			double step = major > 0 ? major : NiceStep(max - min, (int)(length / 40));
			if ((max - min) / step > 1000) step = NiceStep(max - min, 10);
			for (double t = Math.Ceiling(min / step - 1e-9) * step; t <= max + step * 1e-9; t += step)
				ticks.Add(Math.Abs(t) < step * 1e-9 ? 0 : t);
			return ticks;
		}

		/// <summary>Draws the axis line, ticks, labels and title beside the plot area.</summary>
		internal void Draw(Graphics g, XYChart c)
		{
			RectangleF p = c.plot;
			Color lc = Chart.ToColor(Chart.IsVisible(labelStyle.color) ? labelStyle.color : 0);
			// where the axis runs: bottom, left or right of the plot area
			bool vertical = (kind == X) == c.swapped;
			bool right = kind == Y2;
			float edge = vertical ? (right ? p.Right : p.Left) : p.Bottom;
			float dir = right || !vertical ? 1 : -1;
			float extent = 0;
			using (Pen pen = new Pen(lc))
			{
				if (vertical) g.DrawLine(pen, edge, p.Top, edge, p.Bottom);
				else g.DrawLine(pen, p.Left, edge, p.Right, edge);

				List<KeyValuePair<float, string>> marks = new List<KeyValuePair<float, string>>();
				if (kind == X)
				{
					for (int i = 0; i < c.categories; i += labelStep)
					{
						float tp = c.CatPixel(i + 0.5 + tickOffset);
						if (vertical) g.DrawLine(pen, edge, tp, edge + 3 * dir, tp);
						else g.DrawLine(pen, tp, edge, tp, edge + 3);
						if (labels != null && i < labels.Length)
							marks.Add(new KeyValuePair<float, string>(c.CatPixel(i + 0.5 + labelOffset), labels[i]));
					}
				}
				else
				{
					List<double> ticks = Ticks(vertical ? p.Height : p.Width);
					for (int i = 0; i < ticks.Count; i++)
					{
						float tp = c.ValPixel(this, ticks[i]);
						if (vertical) g.DrawLine(pen, edge, tp, edge + 3 * dir, tp);
						else g.DrawLine(pen, tp, edge, tp, edge + 3);
						marks.Add(new KeyValuePair<float, string>(tp, scaleLabels != null ? scaleLabels[i] : Format(ticks[i])));
					}
				}
				foreach (KeyValuePair<float, string> mk in marks)
				{
					if (string.IsNullOrEmpty(mk.Value)) continue;
					SizeF sz = labelStyle.Measure(g, mk.Value);
					bool turned = labelStyle.angle != 0;
					if (vertical)
					{
						extent = Math.Max(extent, turned ? sz.Height : sz.Width);
						labelStyle.Draw(g, mk.Value, edge + 5 * dir, mk.Key, right ? 0 : 1, 0.5f, labelStyle.angle, labelStyle.color);
					}
					else
					{
						extent = Math.Max(extent, turned ? sz.Width : sz.Height);
						if (turned) labelStyle.Draw(g, mk.Value, mk.Key, edge + 5, 1, 0.5f, labelStyle.angle, labelStyle.color);
						else
						{
							// kept inside the image at both ends of the axis
							float left = Math.Max(0, Math.Min(c.width - sz.Width, mk.Key - sz.Width / 2));
							labelStyle.Draw(g, mk.Value, left, edge + 5, 0, 0, 0, labelStyle.color);
						}
					}
				}
			}
			if (title == null) return;
			float at = edge + (7 + extent) * dir;
			if (vertical)
				title.Draw(g, title.text, at, p.Top + p.Height / 2, 0.5f, right ? 0 : 1, 90, title.color);
			else
				title.Draw(g, title.text, p.Left + p.Width / 2, at, 0.5f, 0, 0, title.color);
		}
	}
}
