using System;

namespace Valnelix.Util
{
	/// <summary>
	/// A key with the title that lists and combo boxes show; sorts by title.
	/// </summary>
	public class PWItem : IComparable
	{
		public object Key { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// The key under the name the combo boxes bind and select by.
		/// </summary>
		public object DataValue { get { return Key; } set { Key = value; } }

		public PWItem(object key, string title)
		{
			Key = key;
			Title = title;
		}

		public override string ToString()
		{
			return Title;
		}

		public int CompareTo(object obj)
		{
			PWItem other = obj as PWItem;
			return other == null ? 1 : string.Compare(Title, other.Title, StringComparison.CurrentCulture);
		}
	}
}
