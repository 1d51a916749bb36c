using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.UI.Controls {
	/// <summary>
	/// Vergelijkt PWObjecten zodat ze gesorteerd kunnen worden op type en object
	/// Bovendien worden objecten met een cijfer in de naam op nummer
	/// gesorteerd in plaats van op alfabet
	/// </summary>
	public class TreeViewObjectComparer : ObjectComparer, IComparer<TreeNode> {
		public Boolean DoNotSortRoot { get; set; }

		public override int Compare(Object x, Object y) {
			// The casts mean that only TreeNode arguments are accepted.
			return Compare((TreeNode)x, (TreeNode)y);
		}

		public Int32 Compare(TreeNode x, TreeNode y) {
			// With DoNotSortRoot set, top-level nodes keep order by their Name key instead of by
			// their tagged object.
			if (DoNotSortRoot && x.Level == 0 && y.Level == 0) {
				return x.Name.CompareTo(y.Name);
			}
			if (x.Tag is PWClassObject && y.Tag is PWClassObject) {
				return ObjectComparer.Compare(x.Tag as PWClassObject, y.Tag as PWClassObject, false);
			} else {
				// Nodes without a PWClassObject tag on both sides are compared by their display
				// text.
				return base.Compare(x.Text, y.Text);
			}
		}
	}
}
