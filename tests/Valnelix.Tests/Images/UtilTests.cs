using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valnelix.Images;
using Valnelix.Settings;
using Valnelix.Util.PWEnum;
using Xunit;
using ImagesUtil = Valnelix.Images.Util;

namespace Valnelix.Tests.Images
{
	[Collection("Images")]
	public class UtilTests
	{
		[Fact]
		public void ComposesAModuleIconWithAStatusOverlayOfTheListSize()
		{
			ImageList list = ImagesUtil.GetImageList(IconSize.Small20);
			// The returned key is the base name, the state suffix and "_locked" when locked. The
			// composed image is added both to the given list and to the cached list of its size.
			string key = ImagesUtil.MakeStatusIcon(list, "type_1", SwitchState.Online, true);
			Assert.Equal("type_1_on_locked", key);
			// GetImageList(IconSize.Small20) and _GetImageList(20) must give the same cached list,
			// or the overlay would be missing from one of them.
			Assert.Equal(new Size(20, 20), ImagesUtil._GetImageList(20).Images[key].Size);
			Assert.Equal(new Size(20, 20), list.Images[key].Size);
			// The extension form that the update wizard calls, on a list of another size.
			ImageList large = ImagesUtil.GetImageList(32);
			// The key carries no "_locked" part when the lock flag is false.
			Assert.Equal("type_0_off", large.MakeStatusIcon("type_0", SwitchState.Offline, false));
			Assert.Equal(new Size(32, 32), ImagesUtil._GetImageList(32).Images["type_0_off"].Size);
		}

		[Fact]
		public void StateInTheNameIsReplacedAndUnknownNamesAddNothing()
		{
			ImageList list = ImagesUtil.GetImageList(20);
			// A state suffix already in the name is replaced, not appended to.
			Assert.Equal("type_2_off", ImagesUtil.MakeStatusIcon(list, "type_2_unknown", SwitchState.Offline, false));
			// An unknown base name comes back unchanged and nothing is added to the list.
			Assert.Equal("nosuchicon", ImagesUtil.MakeStatusIcon(list, "nosuchicon", SwitchState.Online, false));
			Assert.False(list.Images.ContainsKey("nosuchicon"));
		}

		[Fact]
		public void SystemImageIsWrittenForTheWebServer()
		{
			// The argument is "size/name". The image is written to the temp folder as
			// "size_name.png" and that path is returned.
			string path = ImagesUtil.GetSystemImage("16/type_1_on_locked");
			try
			{
				Assert.Equal(Path.Combine(Path.GetTempPath(), "16_type_1_on_locked.png"), path);
				using (Image img = Image.FromFile(path))
				{
					Assert.Equal(new Size(16, 16), img.Size);
				}
			}
			finally
			{
				// The file is deleted even when an assertion fails, so no temp files are left
				// behind.
				File.Delete(path);
			}
			// Without a size part, or with a size it has no list for, the result is the string
			// "error", not an exception.
			Assert.Equal("error", ImagesUtil.GetSystemImage("type_1_on"));
			Assert.Equal("error", ImagesUtil.GetSystemImage("64/type_1_on"));
		}

		[Fact]
		public void SharedResourceClassesLoadEveryEntry()
		{
			Assembly lib = typeof(ImagesUtil).Assembly;
			foreach (string cls in new[] { "Valnelix.Images.Images", "Valnelix.UI.Calberix" })
			{
				// Generated resource classes expose their entries as static non-public properties.
				// Calling each getter proves the data is embedded and loads.
				foreach (PropertyInfo p in lib.GetType(cls).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
				{
					if (p.PropertyType == typeof(Bitmap) || p.PropertyType == typeof(Icon))
					{
						Assert.True(p.GetValue(null) != null, cls + "." + p.Name);
					}
				}
			}
		}

		[Fact]
		public void TranslationTableGivesTextsWithoutTheirBraces()
		{
			// The table is tab-separated with "Code" and the language in the header row. Each text
			// appears braced as its key and unbraced as its value.
			string[] lines = PWSettings.TranslationData.Split('\n');
			Assert.Equal("Code\ten", lines[0]);
			Assert.Contains("{Backup & Restore}\tBackup & Restore", lines);
			Assert.Equal(PWSettings.TranslationData, ImagesUtil.TranslationData);
		}
	}
}
