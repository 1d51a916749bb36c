// Stand-in for ChartDirector (chart renderer): a text with its font, colour, margin and angle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

namespace ChartDirector
{
	public class TextBox
	{
		internal string text;
		internal string font = "Arial";
		internal double size = 8;
		internal int color = 0x000000;
		internal double angle;
		internal int margin;

		internal TextBox(string text, string font, double size)
		{
			this.text = text;
			if (font != null) this.font = font;
			this.size = size;
		}

		public void setMargin(int m)
		{
			margin = m;
		}

		public void setFontStyle(string font)
		{
			this.font = font;
		}

		public void setFontSize(double size)
		{
			this.size = size;
		}

		private static Dictionary<string, Font> _fonts = new Dictionary<string, Font>();

		/// <summary>
		/// Font names are a family with optional "Bold"/"Italic" words, e.g. "Tahoma Bold"; a
		/// family the system lacks falls back to its default sans font.
		/// </summary>
		internal static Font GetFont(string name, double size)
		{
			string key = name + "|" + size;
			lock (_fonts)
			{
				Font f;
				if (!_fonts.TryGetValue(key, out f))
				{
					FontStyle style = FontStyle.Regular;
					List<string> family = new List<string>();
					foreach (string w in (name ?? "Arial").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (w.Equals("bold", StringComparison.OrdinalIgnoreCase)) style |= FontStyle.Bold;
						else if (w.Equals("italic", StringComparison.OrdinalIgnoreCase)) style |= FontStyle.Italic;
						else family.Add(w);
					}
					f = _fonts[key] = new Font(family.Count == 0 ? "Arial" : string.Join(" ", family), (float)Math.Max(1, size), style, GraphicsUnit.Point);
				}
				return f;
			}
		}

		/// <summary>Drops the markup tags (e.g. &lt;*sub*&gt;) from a text; their contents stay.</summary>
		internal static string Plain(string text)
		{
			return text == null ? "" : Regex.Replace(text, @"<\*[^>]*\*>", "");
		}

		internal SizeF Measure(Graphics g, string s)
		{
			return g.MeasureString(Plain(s), GetFont(font, size));
		}

		/// <summary>
		/// Draws s turned by angle degrees counter-clockwise around (x, y); ax and ay (0, 0.5, 1)
		/// say which point of the text box sits at (x, y).
		/// </summary>
		internal void Draw(Graphics g, string s, float x, float y, float ax, float ay, double angle, int color)
		{
			s = Plain(s);
			if (s.Length == 0 || !Chart.IsVisible(color)) return;
			Font f = GetFont(font, size);
			SizeF sz = g.MeasureString(s, f);
			var state = g.Save();
			g.TranslateTransform(x, y);
			if (angle != 0) g.RotateTransform((float)-angle);
			using (Brush b = new SolidBrush(Chart.ToColor(color)))
				g.DrawString(s, f, b, -ax * sz.Width, -ay * sz.Height);
			g.Restore(state);
		}
	}
}
