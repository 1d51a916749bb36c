using System;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace NorlaVan
{
    /// <summary>
    /// PWListView.AddItem as the rows of this program use it, until the UI library (012) has its
    /// own (an instance method then takes the place of this one): a row keyed and titled by text.
    /// </summary>
    internal static class PWListViewExtensions
    {
        public static ListViewItem AddItem(this PWListView lv, PWClassObject obj, string type, string text, string imageKey)
        {
            ListViewItem item = lv.Items.Add(text, text, imageKey);
            item.Tag = obj;
            return item;
        }
    }
}
