using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Valnelix.UI.Special {
	/// <summary>
	/// Sorts list view rows on one column. A column with a type in ColumnTypes compares its texts
	/// as that type (numbers, dates; a hex text "0x0a" as a number); other columns compare as text
	/// with ObjectComparer's number-aware order. Sorting the same column again reverses it.
	/// </summary>
	public class ListViewItemComparer : IComparer {
		private int _column = 0;
		private SortOrder _order = SortOrder.Ascending;

		public IDictionary<int, Type> ColumnTypes = new Dictionary<int, Type>();

		/// <summary>
		/// While true every row compares equal, so adding many rows doesn't sort each time.
		/// </summary>
		public bool Suspended { get; set; }

		public void SetSortColumn(int column) {
			if (column == _column) {
				_order = _order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			} else {
				_column = column;
				_order = SortOrder.Ascending;
			}
		}

		private static string GetText(object item, int column) {
			ListViewItem lvi = item as ListViewItem;
			if (lvi == null || column >= lvi.SubItems.Count) {
				return "";
			}
			return lvi.SubItems[column].Text ?? "";
		}

		private static IComparable Parse(string text, Type tp) {
			try {
				if (tp == typeof(DateTime)) {
					return DateTime.Parse(text);
				}
				if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
					return (double)long.Parse(text.Substring(2), NumberStyles.HexNumber);
				}
				return Convert.ToDouble(text, CultureInfo.CurrentCulture);
			} catch {
				return null;
			}
		}

		public int Compare(object x, object y) {
			if (Suspended) {
				return 0;
			}
			string tx = GetText(x, _column);
			string ty = GetText(y, _column);
			int result;
			Type tp;
			if (ColumnTypes.TryGetValue(_column, out tp) && tp != null && tp != typeof(string)) {
				IComparable vx = Parse(tx, tp);
				IComparable vy = Parse(ty, tp);
				// Texts that aren't values sort before the values.
				if (vx == null || vy == null) {
					result = (vx == null ? 0 : 1) - (vy == null ? 0 : 1);
				} else {
					result = vx.CompareTo(vy);
				}
			} else {
				result = ObjectComparer.CompareLabels(tx, ty);
			}
			return _order == SortOrder.Descending ? -result : result;
		}
	}
}
