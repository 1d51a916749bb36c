using System;
using System.Windows.Forms;
using Valnelix.UI.Special;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// List view that sorts on the column the user clicks, with per-column value types.
    /// </summary>
    public class PWListView : ListView
    {
        public PWListView()
        {
            DoubleBuffered = true;
            ListViewItemSorter = new ListViewItemComparer();
        }

        /// <summary>
        /// The type of the objects the rows stand for; null for plain rows.
        /// </summary>
        public Type ItemType { get; set; }

        /// <summary>
        /// Adds a row keyed and titled by text, standing for obj.
        /// </summary>
        public ListViewItem AddItem(Valnelix.Dal.PWClassObject obj, string type, string text, string imageKey)
        {
            ListViewItem item = Items.Add(text, text, imageKey);
            item.Tag = obj;
            return item;
        }

        private int _sortColumn;
        /// <summary>
        /// The column the rows are sorted on.
        /// </summary>
        public int SortColumn
        {
            get { return _sortColumn; }
            set
            {
                if (value != _sortColumn)
                    (ListViewItemSorter as ListViewItemComparer).SetSortColumn(value);
                _sortColumn = value;
            }
        }

        /// <summary>
        /// Sorts column as values of tp (e.g. typeof(byte) for bus addresses) instead of text.
        /// </summary>
        public void SetColumnType(int column, Type tp)
        {
            (ListViewItemSorter as ListViewItemComparer).ColumnTypes[column] = tp;
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            _sortColumn = e.Column;
            (ListViewItemSorter as ListViewItemComparer).SetSortColumn(e.Column);
            Sort();
        }
    }
}
