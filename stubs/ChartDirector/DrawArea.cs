// Stand-in for ChartDirector (chart renderer): the drawn image, to stamp text on, scale and save.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ChartDirector
{
	public class DrawArea
	{
		internal Bitmap bitmap;
		private int _transparentColor;

		internal DrawArea(Bitmap bitmap, int transparentColor)
		{
			this.bitmap = bitmap;
			_transparentColor = transparentColor;
		}

		/// <summary>Draws str with its top left corner at (x, y).</summary>
		public void text(string str, string font, double fontSize, int x, int y, int color)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				new TextBox(null, font, fontSize).Draw(g, str, x, y, 0, 0, 0, color);
			}
		}

		/// <summary>Scales the image to width x height; the filter is always a smooth (bicubic) one.</summary>
		public void resize(int width, int height, int filter)
		{
			if (width == bitmap.Width && height == bitmap.Height) return;
			KeyOut();
			Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(scaled))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.DrawImage(bitmap, new Rectangle(0, 0, width, height));
			}
			bitmap.Dispose();
			bitmap = scaled;
		}

		/// <summary>Makes the pixels of the transparent colour transparent (before scaling blurs them).</summary>
		private void KeyOut()
		{
			if (_transparentColor == -1) return;
			int key = Chart.ToColor(_transparentColor).ToArgb();
			Rectangle all = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			BitmapData bd = bitmap.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] px = new int[bitmap.Width * bitmap.Height];
			Marshal.Copy(bd.Scan0, px, 0, px.Length);
			for (int i = 0; i < px.Length; i++)
				if (px[i] == key) px[i] = 0;
			Marshal.Copy(px, 0, bd.Scan0, px.Length);
			bitmap.UnlockBits(bd);
		}

		/// <summary>Writes the image; the file type follows the extension (PNG when unknown).</summary>
		public bool outImage(string path)
		{
			KeyOut();
			ImageFormat format;
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".jpg": case ".jpeg": format = ImageFormat.Jpeg; break;
				case ".gif": format = ImageFormat.Gif; break;
				case ".bmp": format = ImageFormat.Bmp; break;
				default: format = ImageFormat.Png; break;
			}
			bitmap.Save(path, format);
			return true;
		}
	}
}
