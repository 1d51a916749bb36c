using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ResourceFrm = Valnelix.Images.ResourceFrm;

namespace Valnelix.Tests.Images
{
	[Collection("Images")]
	public class ResourceFrmTests
	{
		[Theory]
		[InlineData("icons_48", "type_1", 48)]
		[InlineData("icons_t_48", "type_1001.png", 48)]
		[InlineData("icons_10", "circle_green_10.png", 10)]
		[InlineData("icons_state_16", "schedules.png", 16)]
		public void GivesAnIconByKeyFromEachList(string list, string key, int size)
		{
			using (ResourceFrm frm = new ResourceFrm())
			{
				// GetField with no binding flags finds only public instance fields, so each list
				// must stay a public field.
				ImageList il = (ImageList)typeof(ResourceFrm).GetField(list).GetValue(frm);
				// Key forms differ between lists: icons_48 holds "type_1" with no extension, while
				// the others hold names ending in ".png".
				Assert.True(il.Images.ContainsKey(key));
				Assert.Equal(new Size(size, size), il.Images[key].Size);
				Assert.NotNull(frm.Icon);
			}
		}

		[Fact]
		public void KeysMatchWithoutCaseAndTheFirstOfARepeatedKeyWins()
		{
			using (ResourceFrm frm = new ResourceFrm())
			{
				// ImageList key lookup ignores case.
				Assert.Equal(10, frm.icons_48.Images.IndexOfKey("SCHEDULES.PNG"));
				// With a key repeated in the list, IndexOfKey gives the first index.
				Assert.Equal(102, frm.icons_t_48.Images.IndexOfKey("type_1009"));
				// Only case is ignored; an added extension makes a different key.
				Assert.False(frm.icons_48.Images.ContainsKey("type_1.png"));
			}
		}
	}
}
