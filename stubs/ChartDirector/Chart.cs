// Stand-in for ChartDirector (chart renderer): the constants and the licence call PWGraph uses.
using System.Drawing;

namespace ChartDirector
{
	/// <summary>
	/// Colours are 0xAARRGGBB ints where the high byte is transparency (0 = opaque, 0xFF = fully
	/// transparent), so -1 and Transparent draw nothing.
	/// </summary>
	public static class Chart
	{
		public const int Transparent = unchecked((int)0xFF000000);
		public const int QuadraticFilter = 1;
		internal const int Side = 0;
		public const int Stack = 1;
		public const int Overlay = 2;

		/// <summary>The stand-in needs no licence; the code is ignored and given back.</summary>
		public static string setLicenseCode(string code)
		{
			return code;
		}

		internal static bool IsVisible(int color)
		{
			return ((color >> 24) & 0xFF) != 0xFF;
		}

		internal static Color ToColor(int color)
		{
			return Color.FromArgb(255 - ((color >> 24) & 0xFF), (color >> 16) & 0xFF, (color >> 8) & 0xFF, color & 0xFF);
		}

		/// <summary>NaN, infinities and the no-value mark 1.7e308 are not drawn.</summary>
		internal static bool IsValue(double v)
		{
			return !double.IsNaN(v) && !double.IsInfinity(v) && v < 1e300;
		}
	}
}
