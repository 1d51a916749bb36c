using System.Windows.Forms;

namespace Valnelix.UI {
	/// <summary>
	/// Columns of a list added by key, text, width and alignment, without an image.
	/// </summary>
	public static class ColumnHeaderCollectionExtensions {
		public static ColumnHeader Add(this ListView.ColumnHeaderCollection columns, string key, string text, int width, HorizontalAlignment textAlign) {
			return columns.Add(key, text, width, textAlign, -1);
		}
	}
}
